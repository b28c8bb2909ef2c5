using System.Collections.Generic;
using UnityEngine;

// On-screen notices ("god voice"): each text stays visible for its show time (real time). The visible texts and the
// last texts shown are kept for the screen to print.
public static class GUICommonGodVoice
{
    public class Message
    {
        public string text;
        public float hideTime;
        public object owner;
    }

    private const int MaxHistory = 20;

    private static readonly List<Message> m_visible = new List<Message>();
    private static readonly List<string> m_lastTexts = new List<string>();

    // replaceLast: the text takes the place of the last visible one (progress updates).
    public static void ShowText(string text, float showTime = 3f, object owner = null, bool replaceLast = false)
    {
        if (text == null)
            return;

        Message message = new Message { text = text, hideTime = Time.unscaledTime + showTime, owner = owner };
        if (replaceLast && m_visible.Count > 0)
        {
            m_visible[m_visible.Count - 1] = message;
            if (m_lastTexts.Count > 0)
                m_lastTexts[m_lastTexts.Count - 1] = text;
        }
        else
        {
            m_visible.Add(message);
            m_lastTexts.Add(text);
            if (m_lastTexts.Count > MaxHistory)
                m_lastTexts.RemoveAt(0);
        }
        GameLog.Print(AlertLevel.Notify, "GodVoice", text);
    }

    public static IList<Message> visible
    {
        get
        {
            float now = Time.unscaledTime;
            m_visible.RemoveAll(m => m.hideTime <= now);
            return m_visible;
        }
    }

    public static IList<string> lastTexts
    {
        get { return m_lastTexts; }
    }

    public static string lastText
    {
        get { return m_lastTexts.Count > 0 ? m_lastTexts[m_lastTexts.Count - 1] : null; }
    }

    public static void Clear()
    {
        m_visible.Clear();
        m_lastTexts.Clear();
    }
}
