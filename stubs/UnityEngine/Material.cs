// Stand-in for Unity engine: Shader and Material (properties and keywords kept as plain state).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        private Shader() { }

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
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
        private readonly Dictionary<int, Vector2> m_scales = new Dictionary<int, Vector2>();
        private readonly HashSet<string> m_keywords = new HashSet<string>();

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
            name = source.name;
        }

        public Shader shader { get; set; }

        public Texture mainTexture
        {
            get { return GetTexture(s_mainTex); }
            set { SetTexture(s_mainTex, value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale(s_mainTex); }
            set { SetTextureScale(s_mainTex, value); }
        }

        private T Get<T>(int id, T fallback)
        {
            object v;
            return m_values.TryGetValue(id, out v) && v is T ? (T)v : fallback;
        }

        public void SetColor(string name, Color value) { m_values[Shader.PropertyToID(name)] = value; }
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

        public float GetFloat(string name) { return Get(Shader.PropertyToID(name), 0f); }
        public int GetInt(string name) { return (int)Get(Shader.PropertyToID(name), 0f); }

        public void SetTexture(string name, Texture value) { m_values[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { m_values[nameID] = value; }

        public Texture GetTexture(int nameID)
        {
            object v;
            return m_values.TryGetValue(nameID, out v) ? v as Texture : null;
        }

        public void SetTextureScale(int nameID, Vector2 value) { m_scales[nameID] = value; }

        public Vector2 GetTextureScale(int nameID)
        {
            Vector2 v;
            return m_scales.TryGetValue(nameID, out v) ? v : Vector2.one;
        }

        public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_keywords.Contains(keyword); }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            m_values.Clear();
            foreach (KeyValuePair<int, object> p in mat.m_values) m_values[p.Key] = p.Value;
            m_scales.Clear();
            foreach (KeyValuePair<int, Vector2> p in mat.m_scales) m_scales[p.Key] = p.Value;
            m_keywords.Clear();
            foreach (string k in mat.m_keywords) m_keywords.Add(k);
        }
    }
}
