// Stand-in for Unity engine: Graphics, GL, Gizmos and the immediate-mode GUI as no-op state holders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color, Material mat = null, int pass = -1) { }
    }

    public static class GL
    {
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public sealed class GUILayoutOption
    {
    }

    // OnGUI is called by the stand-in loop once a frame and for a click (Engine.ClickGUIButton): the clicked button returns true.
    public static class GUI
    {
        internal static string s_click;
        internal static readonly List<string> s_drawn = new List<string>();

        public static bool enabled { get; set; } = true;

        internal static bool Clicked(string text)
        {
            if (!enabled || s_click == null || s_click != text) return false;
            s_click = null;
            return true;
        }
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            GUI.s_drawn.Add(GUI.enabled ? text : text + " (disabled)");
            return GUI.Clicked(text);
        }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
    }
}
