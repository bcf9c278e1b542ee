// Plain stand-in for StrangeIoC's event dispatcher, written from how the scripts call it:
// listeners keyed by event, called in the order they were added.
using System;
using System.Collections.Generic;

namespace strange.extensions.dispatcher.eventdispatcher.api
{
    public interface IEvent
    {
        object type { get; set; }
        object target { get; set; }
        object data { get; set; }
    }

    public delegate void EventCallback(IEvent payload);

    public delegate void EmptyCallback();
}

namespace strange.extensions.dispatcher.eventdispatcher.impl
{
    using strange.extensions.dispatcher.eventdispatcher.api;

    public class TmEvent : IEvent
    {
        public object type { get; set; }
        public object target { get; set; }
        public object data { get; set; }

        public TmEvent()
        {
        }

        public TmEvent(object type, object target, object data)
        {
            this.type = type;
            this.target = target;
            this.data = data;
        }
    }

    public class EventDispatcher
    {
        private Dictionary<object, List<Delegate>> listeners = new Dictionary<object, List<Delegate>>();

        public void AddListener(object evt, EventCallback callback)
        {
            Add(evt, callback);
        }

        public void AddListener(object evt, EmptyCallback callback)
        {
            Add(evt, callback);
        }

        public void Dispatch(object evt)
        {
            Dispatch(evt, null);
        }

        /// <summary>
        /// data that is already an IEvent is handed on as it is; anything else is wrapped in a
        /// TmEvent of this event type.
        /// </summary>
        public void Dispatch(object evt, object data)
        {
            List<Delegate> list;
            if (!listeners.TryGetValue(evt, out list))
            {
                return;
            }
            IEvent payload = data as IEvent ?? new TmEvent(evt, this, data);
            foreach (Delegate callback in list.ToArray())
            {
                if (callback is EventCallback)
                {
                    ((EventCallback)callback)(payload);
                }
                else
                {
                    ((EmptyCallback)callback)();
                }
            }
        }

        private void Add(object evt, Delegate callback)
        {
            List<Delegate> list;
            if (!listeners.TryGetValue(evt, out list))
            {
                list = new List<Delegate>();
                listeners[evt] = list;
            }
            list.Add(callback);
        }
    }
}
