// Stand-in for Unity engine: Shader and Material (properties and keywords kept as plain state).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, object> s_globals = new Dictionary<int, object>();
        private static readonly HashSet<string> s_globalKeywords = new HashSet<string>();

        private Shader() { }

        public int renderQueue { get { return 2000; } }
        public bool isSupported { get { return true; } }
        public int maximumLOD { get; set; } = -1;

        // Stable id per property name.
        public static int PropertyToID(string name)
        {
            int id;
            if (!s_ids.TryGetValue(name, out id))
            {
                id = s_ids.Count + 1;
                s_ids[name] = id;
            }
            return id;
        }

        // Every shader the game asks for exists (there is no asset database to miss it).
        public static Shader Find(string name)
        {
            Shader shader;
            if (!s_shaders.TryGetValue(name ?? "", out shader))
            {
                shader = new Shader();
                shader.name = name ?? "";
                s_shaders[shader.name] = shader;
            }
            return shader;
        }

        public static void SetGlobalFloat(string name, float value) { s_globals[PropertyToID(name)] = value; }
        public static void SetGlobalFloat(int nameID, float value) { s_globals[nameID] = value; }
        public static void SetGlobalInt(string name, int value) { s_globals[PropertyToID(name)] = (float)value; }
        public static void SetGlobalInt(int nameID, int value) { s_globals[nameID] = (float)value; }
        public static void SetGlobalColor(string name, Color value) { s_globals[PropertyToID(name)] = (Vector4)value; }
        public static void SetGlobalColor(int nameID, Color value) { s_globals[nameID] = (Vector4)value; }
        public static void SetGlobalVector(string name, Vector4 value) { s_globals[PropertyToID(name)] = value; }
        public static void SetGlobalVector(int nameID, Vector4 value) { s_globals[nameID] = value; }
        public static void SetGlobalTexture(string name, Texture value) { s_globals[PropertyToID(name)] = value; }
        public static void SetGlobalTexture(int nameID, Texture value) { s_globals[nameID] = value; }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_globals[PropertyToID(name)] = value; }
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) { s_globals[nameID] = value; }

        public static float GetGlobalFloat(string name) { return GetGlobalFloat(PropertyToID(name)); }

        public static float GetGlobalFloat(int nameID)
        {
            object v;
            return s_globals.TryGetValue(nameID, out v) && v is float ? (float)v : 0f;
        }

        public static Vector4 GetGlobalVector(string name) { return GetGlobalVector(PropertyToID(name)); }

        public static Vector4 GetGlobalVector(int nameID)
        {
            object v;
            return s_globals.TryGetValue(nameID, out v) && v is Vector4 ? (Vector4)v : Vector4.zero;
        }

        public static Color GetGlobalColor(string name) { return GetGlobalVector(name); }
        public static Color GetGlobalColor(int nameID) { return GetGlobalVector(nameID); }

        public static Texture GetGlobalTexture(string name) { return GetGlobalTexture(PropertyToID(name)); }

        public static Texture GetGlobalTexture(int nameID)
        {
            object v;
            return s_globals.TryGetValue(nameID, out v) ? v as Texture : null;
        }

        public static void EnableKeyword(string keyword) { s_globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_globalKeywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return s_globalKeywords.Contains(keyword); }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
        private readonly Dictionary<int, Vector2> m_offsets = new Dictionary<int, Vector2>();
        private readonly Dictionary<int, Vector2> m_scales = new Dictionary<int, Vector2>();
        private readonly HashSet<string> m_keywords = new HashSet<string>();
        private int m_renderQueue = -1;

        private static readonly int s_color = Shader.PropertyToID("_Color");
        private static readonly int s_mainTex = Shader.PropertyToID("_MainTex");

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            CopyPropertiesFromMaterial(source);
            shader = source.shader;
            m_renderQueue = source.m_renderQueue;
            name = source.name;
        }

        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }
        public int passCount { get { return 1; } }

        public int renderQueue
        {
            get { return m_renderQueue >= 0 ? m_renderQueue : shader != null ? shader.renderQueue : 2000; }
            set { m_renderQueue = value; }
        }

        public Color color
        {
            get { return GetColor(s_color); }
            set { SetColor(s_color, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(s_mainTex); }
            set { SetTexture(s_mainTex, value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset(s_mainTex); }
            set { SetTextureOffset(s_mainTex, value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale(s_mainTex); }
            set { SetTextureScale(s_mainTex, value); }
        }

        public string[] shaderKeywords
        {
            get { return new List<string>(m_keywords).ToArray(); }
            set
            {
                m_keywords.Clear();
                if (value != null) foreach (string k in value) m_keywords.Add(k);
            }
        }

        // The game's shaders define the properties it asks about.
        public bool HasProperty(string name) { return true; }
        public bool HasProperty(int nameID) { return true; }

        private T Get<T>(int id, T fallback)
        {
            object v;
            return m_values.TryGetValue(id, out v) && v is T ? (T)v : fallback;
        }

        public void SetColor(string name, Color value) { m_values[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { m_values[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }

        public Color GetColor(int nameID)
        {
            object v;
            if (m_values.TryGetValue(nameID, out v))
            {
                if (v is Color) return (Color)v;
                if (v is Vector4) return (Vector4)v;
            }
            return nameID == s_color ? Color.white : Color.clear;
        }

        public void SetFloat(string name, float value) { m_values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { m_values[nameID] = value; }
        public float GetFloat(string name) { return Get(Shader.PropertyToID(name), 0f); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }
        public void SetInt(string name, int value) { m_values[Shader.PropertyToID(name)] = (float)value; }
        public void SetInt(int nameID, int value) { m_values[nameID] = (float)value; }
        public int GetInt(string name) { return (int)Get(Shader.PropertyToID(name), 0f); }
        public int GetInt(int nameID) { return (int)Get(nameID, 0f); }

        public void SetVector(string name, Vector4 value) { m_values[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { m_values[nameID] = value; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }

        public Vector4 GetVector(int nameID)
        {
            object v;
            if (m_values.TryGetValue(nameID, out v))
            {
                if (v is Vector4) return (Vector4)v;
                if (v is Color) return (Color)v;
            }
            return Vector4.zero;
        }

        public void SetMatrix(string name, Matrix4x4 value) { m_values[Shader.PropertyToID(name)] = value; }
        public void SetMatrix(int nameID, Matrix4x4 value) { m_values[nameID] = value; }
        public Matrix4x4 GetMatrix(string name) { return Get(Shader.PropertyToID(name), Matrix4x4.identity); }
        public Matrix4x4 GetMatrix(int nameID) { return Get(nameID, Matrix4x4.identity); }

        public void SetTexture(string name, Texture value) { m_values[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { m_values[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }

        public Texture GetTexture(int nameID)
        {
            object v;
            return m_values.TryGetValue(nameID, out v) ? v as Texture : null;
        }

        public void SetTextureOffset(string name, Vector2 value) { m_offsets[Shader.PropertyToID(name)] = value; }
        public void SetTextureOffset(int nameID, Vector2 value) { m_offsets[nameID] = value; }
        public Vector2 GetTextureOffset(string name) { return GetTextureOffset(Shader.PropertyToID(name)); }

        public Vector2 GetTextureOffset(int nameID)
        {
            Vector2 v;
            return m_offsets.TryGetValue(nameID, out v) ? v : Vector2.zero;
        }

        public void SetTextureScale(string name, Vector2 value) { m_scales[Shader.PropertyToID(name)] = value; }
        public void SetTextureScale(int nameID, Vector2 value) { m_scales[nameID] = value; }
        public Vector2 GetTextureScale(string name) { return GetTextureScale(Shader.PropertyToID(name)); }

        public Vector2 GetTextureScale(int nameID)
        {
            Vector2 v;
            return m_scales.TryGetValue(nameID, out v) ? v : Vector2.one;
        }

        public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_keywords.Contains(keyword); }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            m_values.Clear();
            foreach (KeyValuePair<int, object> p in mat.m_values) m_values[p.Key] = p.Value;
            m_offsets.Clear();
            foreach (KeyValuePair<int, Vector2> p in mat.m_offsets) m_offsets[p.Key] = p.Value;
            m_scales.Clear();
            foreach (KeyValuePair<int, Vector2> p in mat.m_scales) m_scales[p.Key] = p.Value;
            m_keywords.Clear();
            foreach (string k in mat.m_keywords) m_keywords.Add(k);
        }
    }
}
