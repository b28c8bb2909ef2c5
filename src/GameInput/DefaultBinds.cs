using System.Collections.Generic;

namespace GameInput
{
    // The binds a new device profile starts with, per device type. Gamepad names are an Xbox pad's; a DualShock 4
    // matches them through ActionElementResources ("A" = "Cross"). Navigation (system) and driving actions may share
    // an element: they are read in different layers.
    internal static class DefaultBinds
    {
        internal struct Entry
        {
            public string element;
            public ActionType action;
            public bool isAxis;
            public BindButtonType buttonType;
            public float min;
            public float max;
        }

        private static readonly Entry[] s_none = new Entry[0];

        private static readonly Entry[] s_keyboard =
        {
            Key("Up Arrow", ActionType.NavUp),
            Key("Down Arrow", ActionType.NavDown),
            Key("Left Arrow", ActionType.NavLeft),
            Key("Right Arrow", ActionType.NavRight),
            Key("Keypad 8", ActionType.NavDPadUp),
            Key("Keypad 2", ActionType.NavDPadDown),
            Key("Keypad 4", ActionType.NavDPadLeft),
            Key("Keypad 6", ActionType.NavDPadRight),
            Key("Return", ActionType.NavSelectBtnA),
            Key("Keypad Enter", ActionType.NavSelectBtnA),
            Key("ESC", ActionType.NavCancelBtnB),
            Key("Backspace", ActionType.NavCancelBtnB),
            Key("X", ActionType.NavAdditional0BtnX),
            Key("Y", ActionType.NavAdditional1BtnY),
            Key("Page Up", ActionType.NavPrevPage),
            Key("Page Down", ActionType.NavNextPage),
            Key("Minus", ActionType.NavAdditionalPrevBtnL2),
            Key("Equals", ActionType.NavAdditionalNextBtnR2),
            Key("Home", ActionType.NavBtnExpand),
            Key("End", ActionType.NavBtnExpandRight),
            Key("F1", ActionType.NavStart),
            Key("P", ActionType.NavBack),
            Key("Pause", ActionType.NavBack),

            Key("W", ActionType.Accelerate),
            Key("S", ActionType.Brake),
            Key("A", ActionType.Turn, BindButtonType.Negative),
            Key("D", ActionType.Turn, BindButtonType.Positive),
            Key("Space", ActionType.HandBrake),
            Key("C", ActionType.Clutch),
            Key("Left Shift", ActionType.GearUp),
            Key("Left Control", ActionType.GearDown),
            Key("V", ActionType.NextCamera),
            Key("B", ActionType.LookBack),
            Key("R", ActionType.ResetCar),
            Key("F", ActionType.FreeCamView),
            Key("H", ActionType.HideUI),
            Key("M", ActionType.HideMouse),
            Key("Tab", ActionType.RaceStats)
        };

        private static readonly Entry[] s_gamepad =
        {
            Axis("Left Stick X", 0f, -1f, ActionType.NavLeft),
            Axis("Left Stick X", 0f, 1f, ActionType.NavRight),
            Axis("Left Stick Y", 0f, 1f, ActionType.NavUp),
            Axis("Left Stick Y", 0f, -1f, ActionType.NavDown),
            Key("D-Pad Up", ActionType.NavDPadUp),
            Key("D-Pad Down", ActionType.NavDPadDown),
            Key("D-Pad Left", ActionType.NavDPadLeft),
            Key("D-Pad Right", ActionType.NavDPadRight),
            Key("A", ActionType.NavSelectBtnA),
            Key("B", ActionType.NavCancelBtnB),
            Key("X", ActionType.NavAdditional0BtnX),
            Key("Y", ActionType.NavAdditional1BtnY),
            Key("Left Shoulder", ActionType.NavPrevPage),
            Key("Right Shoulder", ActionType.NavNextPage),
            Axis("Left Trigger", 0f, 1f, ActionType.NavAdditionalPrevBtnL2),
            Axis("Right Trigger", 0f, 1f, ActionType.NavAdditionalNextBtnR2),
            Key("Left Stick Button", ActionType.NavBtnExpand),
            Key("Right Stick Button", ActionType.NavBtnExpandRight),
            Key("Start", ActionType.NavStart),
            Key("Start", ActionType.NavBack),

            Axis("Right Trigger", 0f, 1f, ActionType.Accelerate),
            Axis("Left Trigger", 0f, 1f, ActionType.Brake),
            Axis("Left Stick X", -1f, 1f, ActionType.Turn),
            Key("A", ActionType.HandBrake),
            Key("Left Shoulder", ActionType.Clutch),
            Key("B", ActionType.GearUp),
            Key("X", ActionType.GearDown),
            Key("Y", ActionType.NextCamera),
            Key("Right Stick Button", ActionType.LookBack),
            Key("D-Pad Up", ActionType.ResetCar),
            Key("Back", ActionType.RaceStats)
        };

        private static readonly Entry[] s_wheel =
        {
            Key("D-Pad Up", ActionType.NavDPadUp),
            Key("D-Pad Down", ActionType.NavDPadDown),
            Key("D-Pad Left", ActionType.NavDPadLeft),
            Key("D-Pad Right", ActionType.NavDPadRight),
            Key("A", ActionType.NavSelectBtnA),
            Key("B", ActionType.NavCancelBtnB),
            Key("X", ActionType.NavAdditional0BtnX),
            Key("Y", ActionType.NavAdditional1BtnY),
            Key("Start", ActionType.NavStart),
            Key("Start", ActionType.NavBack),

            Axis("Wheel", -1f, 1f, ActionType.Turn),
            Axis("Accelerator", 0f, 1f, ActionType.Accelerate),
            Axis("Brake", 0f, 1f, ActionType.Brake),
            Axis("Clutch", 0f, 1f, ActionType.Clutch),
            Key("Shift Up", ActionType.GearUp),
            Key("Shift Down", ActionType.GearDown),
            Key("X", ActionType.HandBrake),
            Key("Y", ActionType.NextCamera),
            Key("Back", ActionType.RaceStats)
        };

        internal static IEnumerable<Entry> For(DeviceType deviceType)
        {
            switch (deviceType)
            {
                case DeviceType.Keyboard:
                    return s_keyboard;
                case DeviceType.Gamepad:
                    return s_gamepad;
                case DeviceType.Wheel:
                    return s_wheel;
                default:
                    return s_none;
            }
        }

        private static Entry Key(string element, ActionType action, BindButtonType buttonType = BindButtonType.Positive)
        {
            return new Entry { element = element, action = action, buttonType = buttonType };
        }

        // The action reads 0 at `min` and 1 at `max` (min > max reads the negative side of the axis).
        private static Entry Axis(string element, float min, float max, ActionType action)
        {
            return new Entry { element = element, action = action, isAxis = true, min = min, max = max };
        }
    }
}
