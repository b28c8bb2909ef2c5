using GameOverlay;
using UnityEngine;

// Rich-text pieces of chat lines (TextMeshPro tags): coloured text and player links that TMPLink reports on click.
public static class ChatTools
{
    public static string WrapColor(string text, Color color)
    {
        Color32 c = color;
        string hex = c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        if (c.a < 255)
            hex += c.a.ToString("X2");
        return WrapColor(text, hex);
    }

    // hex: RRGGBB or RRGGBBAA, without '#'
    public static string WrapColor(string text, string hex)
    {
        return "<color=#" + hex + ">" + text + "</color>";
    }

    public static string WrapLink(string text, PlayerId id)
    {
        return "<link=\"" + id + "\">" + text + "</link>";
    }
}
