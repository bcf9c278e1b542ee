using System.Collections.Generic;
using UnityEngine;

namespace Common.Pool
{
    /// <summary>
    /// Instantiates the prefab registered under a key; a key without a prefab gives null.
    /// </summary>
    public class GameObjectCreator<K> : IObjectCreator<K, GameObject>
    {
        private Dictionary<K, GameObject> prefabs;

        public GameObjectCreator(Dictionary<K, GameObject> prefabs)
        {
            this.prefabs = prefabs;
        }

        public GameObject Create(K key)
        {
            GameObject prefab;
            if (!prefabs.TryGetValue(key, out prefab) || prefab == null)
            {
                return null;
            }
            return Object.Instantiate(prefab);
        }

        public void SetActive(GameObject obj, bool active)
        {
            obj.SetActive(active);
        }
    }
}
