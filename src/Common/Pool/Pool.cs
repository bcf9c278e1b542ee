using System.Collections.Generic;

namespace Common.Pool
{
    /// <summary>
    /// Makes the objects a pool hands out, and shows or hides them as they leave and return.
    /// </summary>
    public interface IObjectCreator<K, V>
    {
        V Create(K key);

        void SetActive(V obj, bool active);
    }

    /// <summary>
    /// Keeps released objects by key. Create hands back a released object of that key before it
    /// asks the creator for a new one.
    /// </summary>
    public class Pool<K, V>
    {
        private IObjectCreator<K, V> creator;
        private Dictionary<K, Stack<V>> released = new Dictionary<K, Stack<V>>();

        public Pool(IObjectCreator<K, V> creator)
        {
            this.creator = creator;
        }

        public V Create(K key)
        {
            Stack<V> stack;
            if (released.TryGetValue(key, out stack) && stack.Count > 0)
            {
                V obj = stack.Pop();
                creator.SetActive(obj, true);
                return obj;
            }
            return creator.Create(key);
        }

        public void Release(K key, V obj)
        {
            Stack<V> stack;
            if (!released.TryGetValue(key, out stack))
            {
                stack = new Stack<V>();
                released[key] = stack;
            }
            creator.SetActive(obj, false);
            stack.Push(obj);
        }
    }
}
