// A plain stand-in for the Unity engine's events, written for these scripts: a list of
// parameterless listeners called in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.RemoveAll(listener => listener == call);

        /// <summary>Calls every listener in order; one that throws is logged and the rest still run.</summary>
        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray())
            {
                try
                {
                    listener();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>An event of the same type with its own copy of the listeners (for Instantiate).</summary>
        internal UnityEvent Copy()
        {
            UnityEvent copy = (UnityEvent)Activator.CreateInstance(GetType(), true);
            copy.listeners = new List<UnityAction>(listeners);
            return copy;
        }
    }
}
