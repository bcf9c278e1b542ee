// Plain stand-in for StrangeIoC's signals, written from how the scripts call them. A listener
// added twice is called twice, and each RemoveListener takes one registration away.
using System;

namespace strange.extensions.signal.impl
{
    public class Signal<T>
    {
        private Action<T> listener;

        public void AddListener(Action<T> callback)
        {
            listener += callback;
        }

        public void RemoveListener(Action<T> callback)
        {
            listener -= callback;
        }

        public void Dispatch(T data)
        {
            if (listener != null)
            {
                listener(data);
            }
        }
    }

    public class Signal<T, U>
    {
        private Action<T, U> listener;

        public void AddListener(Action<T, U> callback)
        {
            listener += callback;
        }

        public void RemoveListener(Action<T, U> callback)
        {
            listener -= callback;
        }

        public void Dispatch(T data1, U data2)
        {
            if (listener != null)
            {
                listener(data1, data2);
            }
        }
    }
}
