using System.Collections.Generic;
using TMPro;
using UnityEngine;

// A TextMeshPro text that shows the last lines of a log (the chat window's output), newest at the bottom.
[RequireComponent(typeof(TMPLink))]
public class TMPOutput : TextMeshProUGUI
{
    [SerializeField]
    private int m_maxLines = 100;

    private readonly List<string> m_lines = new List<string>();

    public void AddLine(string line)
    {
        m_lines.Add(line ?? string.Empty);
        int max = Mathf.Max(1, m_maxLines);
        if (m_lines.Count > max)
            m_lines.RemoveRange(0, m_lines.Count - max);
        text = string.Join("\n", m_lines);
    }

    public void SetFontSize(int size)
    {
        fontSize = size;
    }
}
