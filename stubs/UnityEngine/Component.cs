// A plain stand-in for the Unity engine, written for these scripts: components, behaviours
// (which can be enabled and disabled) and the scripts' base class.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        // Engine bookkeeping; Instantiate does not copy the fields of this class.
        internal bool awoken;
        internal bool started;
        internal bool live;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject?.transform;

        public override string name
        {
            get => gameObject == null ? base.name : gameObject.name;
            set
            {
                if (gameObject == null)
                {
                    base.name = value;
                }
                else
                {
                    gameObject.name = value;
                }
            }
        }

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);
    }

    /// <summary>A component that can be enabled; only enabled behaviours get OnEnable, Start, Update...</summary>
    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                if (destroyed || gameObject == null || !gameObject.activeInHierarchy)
                {
                    return;
                }
                if (value)
                {
                    EngineLoop.Enable(this);
                }
                else
                {
                    EngineLoop.Disable(this);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }
}
