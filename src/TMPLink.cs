using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

// Reports clicks on <link="id">text</link> spans of the TextMeshPro text beside it: onClickLink(id, text, button).
// The span under the pointer is found on a plain layout of the shown text: lines of fontSize * 1.2 from the top of
// the rect, characters of fontSize * 0.5 from its left edge.
public class TMPLink : MonoBehaviour, IPointerClickHandler
{
    public class Link
    {
        public string id;
        public string text;
        // range of shown characters (tags stripped), end exclusive
        public int start;
        public int end;
    }

    private const float LINE_HEIGHT = 1.2f;
    private const float CHAR_WIDTH = 0.5f;

    public event Action<string, string, int> onClickLink;

    private TMP_Text m_text;

    private TMP_Text textComponent
    {
        get
        {
            if (m_text == null)
                m_text = GetComponent<TMP_Text>();
            return m_text;
        }
    }

    public List<Link> GetLinks()
    {
        var links = new List<Link>();
        TMP_Text tmp = textComponent;
        if (tmp == null)
            return links;

        string raw = tmp.text ?? string.Empty;
        int shown = 0;
        Link open = null;
        var linkText = new System.Text.StringBuilder();
        int i = 0;
        while (i < raw.Length)
        {
            char c = raw[i];
            int close = c == '<' && tmp.richText ? raw.IndexOf('>', i + 1) : -1;
            if (close > i)
            {
                string tag = raw.Substring(i + 1, close - i - 1);
                if (tag.StartsWith("link=", StringComparison.Ordinal))
                {
                    open = new Link { id = tag.Substring(5).Trim('"', '\''), start = shown };
                    linkText.Length = 0;
                }
                else if (tag == "/link" && open != null)
                {
                    open.end = shown;
                    open.text = linkText.ToString();
                    links.Add(open);
                    open = null;
                }
                i = close + 1;
                continue;
            }
            if (open != null)
                linkText.Append(c);
            shown++;
            i++;
        }
        return links;
    }

    // The link shown at a point of the rect (local coordinates), null when none.
    public Link FindLinkAt(Vector2 localPoint)
    {
        TMP_Text tmp = textComponent;
        RectTransform rt = transform as RectTransform;
        if (tmp == null || rt == null)
            return null;

        Rect rect = rt.rect;
        float size = Mathf.Max(1f, tmp.fontSize);
        int line = Mathf.FloorToInt((rect.yMax - localPoint.y) / (size * LINE_HEIGHT));
        int column = Mathf.FloorToInt((localPoint.x - rect.xMin) / (size * CHAR_WIDTH));
        if (line < 0 || column < 0)
            return null;

        string[] lines = tmp.GetParsedText().Split('\n');
        if (line >= lines.Length || column >= lines[line].Length)
            return null;

        int index = column;
        for (int l = 0; l < line; l++)
            index += lines[l].Length + 1;

        foreach (Link link in GetLinks())
        {
            if (index >= link.start && index < link.end)
                return link;
        }
        return null;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        RectTransform rt = transform as RectTransform;
        if (rt == null)
            return;
        Vector2 local;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, eventData.pressEventCamera, out local))
            return;
        Link link = FindLinkAt(local);
        if (link != null && onClickLink != null)
            onClickLink(link.id, link.text, (int)eventData.button);
    }
}
