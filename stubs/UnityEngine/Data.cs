// Stand-in for Unity's PlayerPrefs, Resources and TextAsset (UnityEngine): prefs in PlayerPrefs.json in the data folder, resources from registered prefabs and <output>/Resources files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // Each value is kept as "i:", "f:" or "s:" plus its text, so a key has one type.
        private static Dictionary<string, string> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                {
                    Load();
                }
                return _values;
            }
        }

        internal static void Load()
        {
            _values = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }

        private static string Get(string key, string prefix) => Values.TryGetValue(key, out string v) && v.StartsWith(prefix) ? v.Substring(2) : null;

        private static void Set(string key, string value)
        {
            Values[key] = value;
            // Every Set writes the whole file straight away, unlike Unity, which keeps changes in
            // memory until Save is called or the app quits.
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0) => Get(key, "i:") is string v ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key, "s:") ?? defaultValue;
        public static void SetInt(string key, int value) => Set(key, "i:" + value.ToString(CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "s:" + value);
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => Load(path) as T;

        public static Object Load(string path)
        {
            GameObject prefab = Engine.LoadPrefab(path);
            if (prefab != null)
            {
                return prefab;
            }
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string folder = Path.GetDirectoryName(file);
            if (Directory.Exists(folder))
            {
                // The first file whose name is the path plus any extension is read as text and
                // returned as a TextAsset, whatever its type.
                foreach (string candidate in Directory.GetFiles(folder, Path.GetFileName(file) + ".*"))
                {
                    return new TextAsset(File.ReadAllText(candidate)) { name = Path.GetFileName(path) };
                }
            }
            return null;
        }
    }
}
