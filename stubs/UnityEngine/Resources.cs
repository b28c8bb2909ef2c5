// Stand-in for Unity engine: Resources (files under <output>/Resources; prefabs are templates built from the script named like the path).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_bytes;

        public TextAsset() : this("") { }

        public TextAsset(string text)
        {
            m_bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes)
        {
            m_bytes = bytes ?? new byte[0];
        }

        public string text
        {
            get
            {
                // strip a UTF-8 byte order mark like Unity does
                int start = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_bytes, start, m_bytes.Length - start);
            }
        }

        public byte[] bytes { get { return m_bytes; } }

        public override string ToString() { return text; }
    }

    public static class Resources
    {
        private static readonly string[] s_textExtensions = { ".json", ".txt", ".xml", ".bytes", ".csv", ".yaml" };
        private static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        public static string root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            string key = systemTypeInstance.FullName + "|" + path;
            Object cached;
            if (s_cache.TryGetValue(key, out cached) && cached != null) return cached;
            Object loaded = LoadUncached(path, systemTypeInstance);
            if (loaded != null) s_cache[key] = loaded;
            return loaded;
        }

        private static string FindFile(string path, string[] extensions)
        {
            string basePath = Path.Combine(root, path.Replace('\\', '/'));
            foreach (string ext in extensions)
            {
                if (File.Exists(basePath + ext)) return basePath + ext;
            }
            return null;
        }

        private static string LastSegment(string path)
        {
            int slash = path.LastIndexOfAny(new[] { '/', '\\' });
            return slash >= 0 ? path.Substring(slash + 1) : path;
        }

        private static Object LoadUncached(string path, Type type)
        {
            string name = LastSegment(path);
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                string file = FindFile(path, s_textExtensions);
                if (file != null)
                {
                    TextAsset asset = new TextAsset(File.ReadAllBytes(file));
                    asset.name = name;
                    return asset;
                }
                if (type == typeof(TextAsset)) return null;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Type concrete = type.IsAbstract ? Messages.FindTypeByName(name, type) : type;
                if (concrete == null) return null;
                return LoadScriptable(path, name, concrete);
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject template = Template(name, type == typeof(GameObject) ? null : type);
                if (template == null) return null;
                return type == typeof(GameObject) ? (Object)template : template.GetComponent(type);
            }
            if (type == typeof(Object))
            {
                if (Messages.FindTypeByName(name, typeof(MonoBehaviour)) != null) return Template(name, null);
                Type so = Messages.FindTypeByName(name, typeof(ScriptableObject));
                if (so != null) return LoadScriptable(path, name, so);
                return null;
            }
            object art = Placeholders.For(type, name);
            return art as Object;
        }

        private static ScriptableObject LoadScriptable(string path, string name, Type type)
        {
            ScriptableObject so = ScriptableObject.CreateInstance(type);
            so.name = name;
            string file = FindFile(path, new[] { ".json" });
            if (file != null) JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
            return so;
        }

        // A prefab asset: an object outside the scene holding the script named like the prefab (and the asked component).
        private static GameObject Template(string name, Type component)
        {
            Type script = Messages.FindTypeByName(name, typeof(MonoBehaviour));
            bool wasAsset = Engine.s_creatingAsset;
            Engine.s_creatingAsset = true;
            try
            {
                bool ui = (script != null && PrefabFiller.DefaultFilter(script)) || (component != null && PrefabFiller.DefaultFilter(component));
                GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
                if (script != null) go.AddComponent(script);
                if (component != null && component != typeof(Transform) && go.GetComponent(component) == null)
                {
                    Type concrete = PrefabFiller.ConcreteFor(component);
                    if (concrete == null) return null;
                    go.AddComponent(concrete);
                }
                return go;
            }
            finally
            {
                Engine.s_creatingAsset = wasAsset;
            }
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            if (assetToUnload == null) return;
            List<string> keys = new List<string>();
            foreach (KeyValuePair<string, Object> pair in s_cache)
            {
                if (ReferenceEquals(pair.Value, assetToUnload)) keys.Add(pair.Key);
            }
            foreach (string k in keys) s_cache.Remove(k);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        internal static void ResetState()
        {
            foreach (Object o in s_cache.Values)
            {
                if (o is GameObject) Engine.DestroyNow(o);
            }
            s_cache.Clear();
        }
    }
}
