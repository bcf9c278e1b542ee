// A plain stand-in for the Unity engine, written for these scripts: a scene object with its
// components and children.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GameObject : Object
    {
        internal GameObject parentObject;
        internal readonly List<GameObject> children = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool placed;

        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when a tag is set that is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        /// <summary>
        /// An active root object with the listed components (each gets Awake and OnEnable as it is
        /// added); when RectTransform is listed, the object's transform is that RectTransform.
        /// </summary>
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            SetParentObject(null);
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        /// <summary>A bare object outside the scene, without components, for Instantiate.</summary>
        internal GameObject(string name, bool unused)
        {
            this.name = name;
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => !destroyed && activeSelf && (parentObject == null || parentObject.activeInHierarchy);
        internal List<GameObject> Siblings => parentObject == null ? EngineLoop.roots : parentObject.children;

        public void SetActive(bool value)
        {
            // Calling this on a destroyed object returns silently in this stub, unlike Unity,
            // which throws a MissingReferenceException.
            if (destroyed || activeSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            activeSelf = value;
            EngineLoop.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adding a RectTransform replaces the plain Transform (keeping its values).</summary>
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(transform is RectTransform))
            {
                RectTransform rect = new RectTransform { gameObject = this };
                rect.CopyLocalValues(transform);
                components[components.IndexOf(transform)] = rect;
                transform.destroyed = true;
                transform = rect;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return transform;
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (activeInHierarchy && component is Behaviour behaviour)
            {
                EngineLoop.Enable(behaviour);
            }
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is Transform t)
            {
                transform = t;
            }
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();

        /// <summary>This object first, then its children depth-first; inactive objects are skipped.</summary>
        public T GetComponentInChildren<T>() => (T)(object)FindInChildren(typeof(T));

        private Component FindInChildren(Type type)
        {
            if (!activeInHierarchy)
            {
                return null;
            }
            Component found = GetComponent(type);
            for (int i = 0; found == null && i < children.Count; i++)
            {
                found = children[i].FindInChildren(type);
            }
            return found;
        }

        public void SendMessage(string methodName) => EngineLoop.SendMessage(this, methodName, false, null);
        public void SendMessage(string methodName, object value) => EngineLoop.SendMessage(this, methodName, true, value);

        /// <summary>An active object by name anywhere, or by an "a/b" path from a root.</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split('/');
            foreach (GameObject root in EngineLoop.roots)
            {
                GameObject found = root.Find(path, 0, path.Length == 1);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private GameObject Find(string[] path, int index, bool anyDepth)
        {
            if (!activeInHierarchy)
            {
                return null;
            }
            bool match = name == path[index];
            if (match && index == path.Length - 1)
            {
                return this;
            }
            if (!match && !anyDepth)
            {
                return null;
            }
            foreach (GameObject child in children)
            {
                GameObject found = child.Find(path, anyDepth ? index : index + 1, anyDepth);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Moves this object under a new parent (null = a scene root), as the last child.</summary>
        internal void SetParentObject(GameObject parent)
        {
            Detach();
            parentObject = parent;
            placed = true;
            Siblings.Add(this);
        }

        internal void Detach()
        {
            if (placed)
            {
                Siblings.Remove(this);
                parentObject = null;
                placed = false;
            }
        }
    }
}
