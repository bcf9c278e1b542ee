// A plain stand-in for the Unity engine, written for these scripts: the base of every engine
// object, with Instantiate (hierarchy cloning) and Destroy (deferred to the end of the frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>Base of engine objects. A destroyed object compares equal to null and converts to false.</summary>
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; } = "";

        internal static bool IsAlive(Object obj) => !(obj is null) && !obj.destroyed;

        public static implicit operator bool(Object obj) => IsAlive(obj);
        public static bool operator ==(Object a, Object b) => IsAlive(a) || IsAlive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, position);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, position);

        /// <summary>Destroys a GameObject or Component at the end of the current (or next) frame.</summary>
        public static void Destroy(Object obj)
        {
            if (IsAlive(obj))
            {
                EngineLoop.QueueDestroy(obj);
            }
        }
    }

    /// <summary>Copies a GameObject hierarchy with its components and their fields.</summary>
    internal static class Cloner
    {
        private static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        /// <summary>
        /// Clones the hierarchy of a GameObject (or of a Component's object) under the parent, or as a
        /// root, and sends the clone its Awake/OnEnable when it is active.
        /// </summary>
        public static Object Instantiate(Object original, Transform parent, Vector3? position)
        {
            GameObject source = original is Component component ? component.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneTree(source, map, pairs);
            foreach (var pair in pairs)
            {
                foreach (FieldInfo field in FieldsOf(pair.Key.GetType()))
                {
                    field.SetValue(pair.Value, CopyValue(field.GetValue(pair.Key), map));
                }
            }
            root.name = source.name + "(Clone)";
            root.SetParentObject(parent?.gameObject);
            if (position.HasValue)
            {
                root.transform.position = position.Value;
            }
            if (root.activeInHierarchy)
            {
                EngineLoop.Activate(root);
            }
            return original is GameObject ? root : map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject copy = new GameObject(source.name, false) { tag = source.tag, activeSelf = source.activeSelf };
            map[source] = copy;
            foreach (Component component in source.components)
            {
                Component clone = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(clone);
                map[component] = clone;
                pairs.Add(new KeyValuePair<Component, Component>(component, clone));
            }
            foreach (GameObject child in source.children)
            {
                CloneTree(child, map, pairs).SetParentObject(copy);
            }
            return copy;
        }

        /// <summary>
        /// Objects inside the cloned hierarchy become their counterparts; lists and arrays are copied
        /// (their items mapped the same way) and events get their own listener list, so that clones
        /// never share them; anything else is kept as it is.
        /// </summary>
        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            }
            if (value is UnityEvent unityEvent)
            {
                return unityEvent.Copy();
            }
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(CopyValue(copy.GetValue(i), map), i);
                }
                return copy;
            }
            if (value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            return value;
        }

        /// <summary>Every instance field, of any access, from the runtime type down to (not including) Component.</summary>
        private static List<FieldInfo> FieldsOf(Type type)
        {
            if (!fieldCache.TryGetValue(type, out List<FieldInfo> fields))
            {
                fields = new List<FieldInfo>();
                for (Type t = type; t != typeof(Component); t = t.BaseType)
                {
                    fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                }
                fieldCache[type] = fields;
            }
            return fields;
        }
    }
}
