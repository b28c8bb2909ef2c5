// Stand-in for Unity engine: legacy Input; keys and mouse are set by the host/tests through Engine.SetKey/PressKey.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        private static readonly List<KeyValuePair<KeyCode, bool>> s_queue = new List<KeyValuePair<KeyCode, bool>>();
        private static readonly List<KeyCode> s_releaseNext = new List<KeyCode>();
        private static string s_pendingText = "";
        private static string s_inputString = "";
        internal static Vector3 s_mousePosition;

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }
        public static bool GetKey(string name) { return s_held.Contains(KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return s_down.Contains(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return s_up.Contains(KeyFromName(name)); }

        public static bool GetMouseButton(int button) { return s_held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return s_down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return s_up.Contains(KeyCode.Mouse0 + button); }

        // No axes or virtual buttons are configured in the stand-in.
        public static float GetAxis(string axisName) { return 0f; }
        public static float GetAxisRaw(string axisName) { return 0f; }
        public static bool GetButton(string buttonName) { return false; }
        public static bool GetButtonDown(string buttonName) { return false; }
        public static bool GetButtonUp(string buttonName) { return false; }

        public static Vector3 mousePosition { get { return s_mousePosition; } }
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
        public static bool mousePresent { get { return true; } }
        public static bool anyKey { get { return s_held.Count > 0; } }
        public static bool anyKeyDown { get { return s_down.Count > 0; } }
        public static string inputString { get { return s_inputString; } }
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static bool touchSupported { get { return false; } }

        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }

        public static void ResetInputAxes()
        {
            s_held.Clear();
            s_down.Clear();
            s_up.Clear();
        }

        private static KeyCode KeyFromName(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Input Key named: " + name + " is unknown");
            string n = name.ToLowerInvariant();
            if (n.Length == 1)
            {
                char c = n[0];
                if (c >= 'a' && c <= 'z') return KeyCode.A + (c - 'a');
                if (c >= '0' && c <= '9') return KeyCode.Alpha0 + (c - '0');
            }
            switch (n)
            {
                case "space": return KeyCode.Space;
                case "return": case "enter": return KeyCode.Return;
                case "escape": return KeyCode.Escape;
                case "tab": return KeyCode.Tab;
                case "backspace": return KeyCode.Backspace;
                case "delete": return KeyCode.Delete;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left alt": return KeyCode.LeftAlt;
                case "right alt": return KeyCode.RightAlt;
            }
            if (n.Length >= 2 && n[0] == 'f')
            {
                int f;
                if (int.TryParse(n.Substring(1), out f) && f >= 1 && f <= 15) return KeyCode.F1 + (f - 1);
            }
            KeyCode parsed;
            if (Enum.TryParse(name, true, out parsed)) return parsed;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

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
            s_up.Clear();
            foreach (KeyCode key in s_releasing)
            {
                if (s_held.Remove(key)) s_up.Add(key);
            }
            s_releasing.Clear();
            foreach (KeyValuePair<KeyCode, bool> change in s_queue)
            {
                if (change.Value)
                {
                    if (s_held.Add(change.Key)) s_down.Add(change.Key);
                }
                else if (s_held.Remove(change.Key))
                {
                    s_up.Add(change.Key);
                }
            }
            s_queue.Clear();
            // keys pressed by PressKey this frame are released at the start of the next one
            s_releasing.AddRange(s_releaseNext);
            s_releaseNext.Clear();
            // like Unity, Return and Backspace presses also arrive as characters
            string keys = "";
            foreach (KeyCode key in s_down)
            {
                if (key == KeyCode.Return || key == KeyCode.KeypadEnter) keys += "\n";
                else if (key == KeyCode.Backspace) keys += "\b";
            }
            s_inputString = s_pendingText + keys;
            s_pendingText = "";
        }

        internal static void ResetState()
        {
            s_held.Clear();
            s_down.Clear();
            s_up.Clear();
            s_queue.Clear();
            s_releaseNext.Clear();
            s_releasing.Clear();
            s_pendingText = "";
            s_inputString = "";
            s_mousePosition = Vector3.zero;
        }
    }
}
