// A plain stand-in for the Unity engine, written for these scripts: stored ints and strings, kept
// in "PlayerPrefs.json" in the working directory (read on first use, written at every change).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";
        private static readonly object gate = new object();
        private static Store store;

        private class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        public static string GetString(string key) => GetString(key, "");
        public static void SetInt(string key, int value) => Change(s => s.ints[key] = value, key);
        public static void SetString(string key, string value) => Change(s => s.strings[key] = value, key);
        public static void DeleteKey(string key) => Change(s => { }, key);
        public static void DeleteAll() => Change(s => store = new Store(), null);

        public static int GetInt(string key, int defaultValue)
        {
            lock (gate)
            {
                return Data.ints.TryGetValue(key, out int value) ? value : defaultValue;
            }
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (gate)
            {
                return Data.strings.TryGetValue(key, out string value) ? value : defaultValue;
            }
        }

        /// <summary>Removes the key (of either kind), applies the change and writes the file.</summary>
        private static void Change(System.Action<Store> change, string key)
        {
            lock (gate)
            {
                if (key != null)
                {
                    Data.ints.Remove(key);
                    Data.strings.Remove(key);
                }
                change(Data);
                // Unlike Unity, which keeps changes in memory until PlayerPrefs.Save or the
                // application quits, this stub rewrites the whole JSON file on every set or
                // delete.
                File.WriteAllText(FileName, JsonConvert.SerializeObject(store, Formatting.Indented));
            }
        }

        private static Store Data
        {
            get
            {
                if (store == null)
                {
                    store = File.Exists(FileName) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FileName)) : null;
                    store = store ?? new Store();
                }
                return store;
            }
        }
    }
}
