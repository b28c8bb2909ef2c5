// Stand-in for Rewired (input library): the keyboard, whose keys follow UnityEngine.Input.GetKey (set by the host and tests).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public sealed class Keyboard : Controller
    {
        // Unity KeyCode name → Rewired element name. Keys the engine stand-in does not know are left out.
        private static readonly string[,] s_keys =
        {
            { "A", "A" }, { "B", "B" }, { "C", "C" }, { "D", "D" }, { "E", "E" }, { "F", "F" }, { "G", "G" },
            { "H", "H" }, { "I", "I" }, { "J", "J" }, { "K", "K" }, { "L", "L" }, { "M", "M" }, { "N", "N" },
            { "O", "O" }, { "P", "P" }, { "Q", "Q" }, { "R", "R" }, { "S", "S" }, { "T", "T" }, { "U", "U" },
            { "V", "V" }, { "W", "W" }, { "X", "X" }, { "Y", "Y" }, { "Z", "Z" },
            { "Alpha0", "0" }, { "Alpha1", "1" }, { "Alpha2", "2" }, { "Alpha3", "3" }, { "Alpha4", "4" },
            { "Alpha5", "5" }, { "Alpha6", "6" }, { "Alpha7", "7" }, { "Alpha8", "8" }, { "Alpha9", "9" },
            { "Keypad0", "Keypad 0" }, { "Keypad1", "Keypad 1" }, { "Keypad2", "Keypad 2" }, { "Keypad3", "Keypad 3" },
            { "Keypad4", "Keypad 4" }, { "Keypad5", "Keypad 5" }, { "Keypad6", "Keypad 6" }, { "Keypad7", "Keypad 7" },
            { "Keypad8", "Keypad 8" }, { "Keypad9", "Keypad 9" },
            { "KeypadPeriod", "Keypad Period" }, { "KeypadDivide", "Keypad Divide" }, { "KeypadMultiply", "Keypad Multiply" },
            { "KeypadMinus", "Keypad Minus" }, { "KeypadPlus", "Keypad Plus" }, { "KeypadEnter", "Keypad Enter" },
            { "KeypadEquals", "Keypad Equals" },
            { "Space", "Space" }, { "Backspace", "Backspace" }, { "Tab", "Tab" }, { "Clear", "Clear" }, { "Return", "Return" },
            { "Pause", "Pause" }, { "Escape", "ESC" }, { "Quote", "Quote" }, { "Comma", "Comma" }, { "Minus", "Minus" },
            { "Period", "Period" }, { "Slash", "Slash" }, { "Semicolon", "Semicolon" }, { "Equals", "Equals" },
            { "LeftBracket", "Left Bracket" }, { "Backslash", "Backslash" }, { "RightBracket", "Right Bracket" },
            { "BackQuote", "Back Quote" }, { "Delete", "Delete" },
            { "UpArrow", "Up Arrow" }, { "DownArrow", "Down Arrow" }, { "RightArrow", "Right Arrow" }, { "LeftArrow", "Left Arrow" },
            { "Insert", "Insert" }, { "Home", "Home" }, { "End", "End" }, { "PageUp", "Page Up" }, { "PageDown", "Page Down" },
            { "F1", "F1" }, { "F2", "F2" }, { "F3", "F3" }, { "F4", "F4" }, { "F5", "F5" }, { "F6", "F6" }, { "F7", "F7" },
            { "F8", "F8" }, { "F9", "F9" }, { "F10", "F10" }, { "F11", "F11" }, { "F12", "F12" },
            { "Numlock", "Numlock" }, { "CapsLock", "Caps Lock" }, { "ScrollLock", "Scroll Lock" },
            { "RightShift", "Right Shift" }, { "LeftShift", "Left Shift" }, { "RightControl", "Right Control" },
            { "LeftControl", "Left Control" }, { "RightAlt", "Right Alt" }, { "LeftAlt", "Left Alt" },
            { "LeftCommand", "Left Command" }, { "RightCommand", "Right Command" }, { "LeftWindows", "Left Windows" },
            { "RightWindows", "Right Windows" }, { "AltGr", "Alt Gr" }, { "Print", "Print" }, { "Menu", "Menu" }
        };

        private readonly List<KeyCode> m_keyCodes = new List<KeyCode>();

        internal Keyboard()
            : base(ControllerType.Keyboard, 0, "Keyboard", "Keyboard")
        {
            for (int i = 0; i < s_keys.GetLength(0); i++)
            {
                if (Enum.TryParse(s_keys[i, 0], out KeyCode key))
                {
                    m_keyCodes.Add(key);
                    AddButton(s_keys[i, 1]);
                }
            }
        }

        protected override bool ReadButton(int index)
        {
            return Input.GetKey(m_keyCodes[index]);
        }
    }
}
