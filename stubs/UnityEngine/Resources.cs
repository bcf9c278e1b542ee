// A plain stand-in for the Unity engine, written for these scripts: assets (sprites, audio clips,
// text files) and Resources.Load, which finds prefabs registered by the host or files in the
// "Resources" folder beside the running program.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class TextAsset : Object
    {
        public TextAsset()
        {
        }

        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; } = "";
    }

    public static class Resources
    {
        private static readonly string[] textExtensions = { ".txt", ".json" };
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>Stand-in only: the host registers its prefab templates (as "PrefabsAssets/&lt;name&gt;").</summary>
        public static void RegisterPrefab(string path, GameObject prefab) => prefabs[path] = prefab;

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        /// <summary>A registered prefab, else a file (any extension, any case; loaded once); null when missing.</summary>
        public static Object Load(string path, Type type)
        {
            if (prefabs.TryGetValue(path, out GameObject prefab))
            {
                return type.IsAssignableFrom(typeof(GameObject)) ? prefab : prefab.GetComponent(type);
            }
            string key = path.ToLowerInvariant() + "|" + type.FullName;
            if (loaded.TryGetValue(key, out Object asset))
            {
                return asset;
            }
            string file = FindFile(path);
            bool text = file != null && Array.IndexOf(textExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0;
            if (file == null)
            {
                return null;
            }
            // An untyped load of a file that is not .txt or .json falls through to null here,
            // whereas Unity returns whatever asset is at the path.
            if (type == typeof(TextAsset) || (type == typeof(Object) && text))
            {
                asset = new TextAsset(File.ReadAllText(file));
            }
            else if (type == typeof(Sprite) || type == typeof(AudioClip))
            {
                // The sprite or clip is an empty object whatever the file holds, unlike Unity,
                // which loads the image or audio data.
                asset = (Object)Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            return loaded[key] = asset;
        }

        internal static void Clear()
        {
            prefabs.Clear();
            loaded.Clear();
        }

        private static string FindFile(string path)
        {
            string directory = Path.Combine(AppContext.BaseDirectory, "Resources");
            string[] parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length - 1 && directory != null; i++)
            {
                directory = Directory.Exists(directory) ? Array.Find(Directory.GetDirectories(directory), d => Same(Path.GetFileName(d), parts[i])) : null;
            }
            if (directory == null || parts.Length == 0 || !Directory.Exists(directory))
            {
                return null;
            }
            string[] files = Directory.GetFiles(directory);
            Array.Sort(files, StringComparer.Ordinal);
            return Array.Find(files, f => Same(Path.GetFileNameWithoutExtension(f), parts[parts.Length - 1]));
        }

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
