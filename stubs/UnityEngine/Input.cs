// Stand-in for Unity engine: legacy Input; keys and mouse are set by the host/tests through Engine.SetKey/PressKey.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly List<KeyValuePair<KeyCode, bool>> s_queue = new List<KeyValuePair<KeyCode, bool>>();
        private static readonly List<KeyCode> s_releaseNext = new List<KeyCode>();
        private static string s_pendingText = "";
        private static string s_inputString = "";
        internal static Vector3 s_mousePosition;

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }

        public static bool GetMouseButton(int button) { return s_held.Contains(KeyCode.Mouse0 + button); }

        public static Vector3 mousePosition { get { return s_mousePosition; } }
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
        public static string inputString { get { return s_inputString; } }
        public static int touchCount { get { return 0; } }

        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }

        // ---- stand-in feed (Engine) ----

        internal static void QueuePress(KeyCode key)
        {
            s_queue.Add(new KeyValuePair<KeyCode, bool>(key, true));
            s_releaseNext.Add(key);
        }

        internal static void QueueSet(KeyCode key, bool down) { s_queue.Add(new KeyValuePair<KeyCode, bool>(key, down)); }

        internal static void QueueText(string text) { s_pendingText += text; }

        private static readonly List<KeyCode> s_releasing = new List<KeyCode>();

        internal static void BeginFrame()
        {
            s_down.Clear();
            foreach (KeyCode key in s_releasing) s_held.Remove(key);
            s_releasing.Clear();
            foreach (KeyValuePair<KeyCode, bool> change in s_queue)
            {
                if (change.Value)
                {
                    if (s_held.Add(change.Key)) s_down.Add(change.Key);
                }
                else
                {
                    s_held.Remove(change.Key);
                }
            }
            s_queue.Clear();
            // keys pressed by PressKey this frame are released at the start of the next one
            s_releasing.AddRange(s_releaseNext);
            s_releaseNext.Clear();
            // like Unity, Return, Backspace and printable key presses also arrive as characters
            string keys = "";
            foreach (KeyCode key in s_down)
            {
                if (key == KeyCode.Return || key == KeyCode.KeypadEnter) keys += "\n";
                else if (key == KeyCode.Backspace) keys += "\b";
                else if (key >= KeyCode.Space && key <= KeyCode.Z) keys += (char)key; // printable keys are their ASCII code
            }
            s_inputString = s_pendingText + keys;
            s_pendingText = "";
        }

        internal static void ResetState()
        {
            s_held.Clear();
            s_down.Clear();
            s_queue.Clear();
            s_releaseNext.Clear();
            s_releasing.Clear();
            s_pendingText = "";
            s_inputString = "";
            s_mousePosition = Vector3.zero;
        }
    }
}
