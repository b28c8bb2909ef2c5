// Stand-in for Unity engine: PlayerPrefs kept in memory, saved to <persistentDataPath>/PlayerPrefs.json, read lazily.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        private static Store s_store;

        public static string filePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        private static Store Data
        {
            get
            {
                if (s_store != null) return s_store;
                s_store = new Store();
                string path = filePath;
                if (File.Exists(path))
                {
                    try
                    {
                        Store loaded = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));
                        if (loaded != null) s_store = loaded;
                        if (s_store.ints == null) s_store.ints = new Dictionary<string, int>();
                        if (s_store.floats == null) s_store.floats = new Dictionary<string, float>();
                        if (s_store.strings == null) s_store.strings = new Dictionary<string, string>();
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs: cannot read " + path + ": " + e.Message);
                    }
                }
                return s_store;
            }
        }

        private static void Remove(string key)
        {
            Store d = Data;
            d.ints.Remove(key);
            d.floats.Remove(key);
            d.strings.Remove(key);
        }

        public static void SetFloat(string key, float value)
        {
            Remove(key);
            Data.floats[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Remove(key);
            Data.strings[key] = value ?? "";
        }

        public static float GetFloat(string key, float defaultValue)
        {
            float v;
            return Data.floats.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue)
        {
            string v;
            return Data.strings.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static bool HasKey(string key)
        {
            Store d = Data;
            return d.ints.ContainsKey(key) || d.floats.ContainsKey(key) || d.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key) { Remove(key); }

        public static void DeleteAll() { s_store = new Store(); }

        public static void Save()
        {
            if (s_store == null) return;
            string path = filePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(s_store, Formatting.Indented));
        }

        // Drops the in-memory copy; the next access reads the file again.
        internal static void ResetState() { s_store = null; }
    }
}
