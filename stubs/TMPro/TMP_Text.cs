// Stand-in for TextMeshPro: TMP_Text, TextMeshProUGUI, TextMeshPro (text state and a text info sized from the text).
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
        public char character;
        public int index;
        public bool isVisible;
        public int lineNumber;
        public int materialReferenceIndex;
        public int vertexIndex;
        public Color32 color;
        public float pointSize;
    }

    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;
        public Color32[] colors32;
        public Vector2[] uvs0;
        public int vertexCount;
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int spaceCount;
        public int wordCount;
        public int lineCount;
        public int pageCount;
        public int materialCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];

        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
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
                havePropertiesChanged = true;
                SetVerticesDirty();
            }
        }

        public float fontSize { get; set; } = 36f;
        public bool richText { get; set; } = true;
        public bool havePropertiesChanged { get; set; }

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
            havePropertiesChanged = false;
        }

        // Mesh data pushed back by the caller (stand-in record of the last update).
        public TMP_VertexDataUpdateFlags lastVertexDataUpdate { get; private set; }
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { lastVertexDataUpdate = flags; }

        private void Generate()
        {
            string shown = GetParsedText();
            TMP_TextInfo info = m_textInfo ?? new TMP_TextInfo(this);
            int n = shown.Length;
            Color32 c = color;
            info.characterCount = n;
            info.characterInfo = new TMP_CharacterInfo[Math.Max(n, 8)];
            int line = 0, spaces = 0, words = 0;
            bool inWord = false;
            for (int i = 0; i < n; i++)
            {
                char ch = shown[i];
                info.characterInfo[i] = new TMP_CharacterInfo
                {
                    character = ch,
                    index = i,
                    isVisible = !char.IsWhiteSpace(ch),
                    lineNumber = line,
                    materialReferenceIndex = 0,
                    vertexIndex = i * 4,
                    color = c,
                    pointSize = fontSize
                };
                if (ch == '\n') line++;
                if (char.IsWhiteSpace(ch))
                {
                    spaces++;
                    inWord = false;
                }
                else if (!inWord)
                {
                    words++;
                    inWord = true;
                }
            }
            info.spaceCount = spaces;
            info.wordCount = words;
            info.lineCount = n > 0 ? line + 1 : 0;
            info.pageCount = 1;
            info.materialCount = 1;
            int vertices = Math.Max(n, 8) * 4;
            Color32[] colors = new Color32[vertices];
            for (int i = 0; i < vertices; i++) colors[i] = c;
            info.meshInfo = new[] { new TMP_MeshInfo { vertices = new Vector3[vertices], colors32 = colors, uvs0 = new Vector2[vertices], vertexCount = n * 4 } };
            m_textInfo = info;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
