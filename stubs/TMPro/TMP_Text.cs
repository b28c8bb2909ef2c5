// Stand-in for TextMeshPro: TMP_Text, TextMeshProUGUI (text state and a text info sized from the text).
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum TMP_VertexDataUpdateFlags
    {
        None = 0,
        Vertices = 1,
        Uv0 = 2,
        Uv2 = 4,
        Uv4 = 8,
        Colors32 = 16,
        All = 255
    }

    public struct TMP_CharacterInfo
    {
        public int materialReferenceIndex;
        public int vertexIndex;
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private string m_text = "";
        private TMP_TextInfo m_textInfo;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                string v = value ?? "";
                if (m_text == v) return;
                m_text = v;
                SetVerticesDirty();
            }
        }

        public float fontSize { get; set; } = 36f;
        public bool richText { get; set; } = true;

        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null) Generate();
                return m_textInfo;
            }
        }

        // Shown characters: the text without rich-text tags.
        public string GetParsedText()
        {
            if (!richText) return m_text;
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < m_text.Length)
            {
                char c = m_text[i];
                if (c == '<')
                {
                    int close = m_text.IndexOf('>', i + 1);
                    if (close > i)
                    {
                        i = close + 1;
                        continue;
                    }
                }
                sb.Append(c);
                i++;
            }
            return sb.ToString();
        }

        public void ForceMeshUpdate() { ForceMeshUpdate(false, false); }

        public void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing)
        {
            Generate();
        }

        // Mesh data pushed back by the caller: the stand-in draws nothing.
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }

        private void Generate()
        {
            int n = GetParsedText().Length;
            TMP_TextInfo info = m_textInfo ?? new TMP_TextInfo();
            Color32 c = color;
            info.characterInfo = new TMP_CharacterInfo[Math.Max(n, 8)];
            for (int i = 0; i < n; i++)
            {
                info.characterInfo[i] = new TMP_CharacterInfo { materialReferenceIndex = 0, vertexIndex = i * 4 };
            }
            int vertices = Math.Max(n, 8) * 4;
            Color32[] colors = new Color32[vertices];
            for (int i = 0; i < vertices; i++) colors[i] = c;
            info.meshInfo = new[] { new TMP_MeshInfo { colors32 = colors } };
            m_textInfo = info;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
