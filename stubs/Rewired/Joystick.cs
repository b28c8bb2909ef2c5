// Stand-in for Rewired (input library): joysticks — a gamepad, a DualShock 4 pad or a racing wheel whose buttons and axes a test sets.
using System;
using UnityEngine;

namespace Rewired
{
    // Stand-in only: the layout of a joystick made by ReInput.controllers.ConnectJoystick.
    public enum JoystickKind
    {
        Gamepad,
        DualShock4,
        Wheel
    }

    public class Joystick : ControllerWithAxes
    {
        private static readonly string[] s_gamepadAxes = { "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "Left Trigger", "Right Trigger" };
        private static readonly string[] s_gamepadButtons =
        {
            "A", "B", "X", "Y", "Left Shoulder", "Right Shoulder", "Back", "Start", "Left Stick Button", "Right Stick Button",
            "D-Pad Up", "D-Pad Right", "D-Pad Down", "D-Pad Left", "Guide"
        };
        private static readonly string[] s_ds4Axes = { "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "L2", "R2" };
        private static readonly string[] s_ds4Buttons =
        {
            "Cross", "Circle", "Square", "Triangle", "L1", "R1", "Share", "Options", "L3", "R3",
            "D-Pad Up", "D-Pad Right", "D-Pad Down", "D-Pad Left", "PS Button", "Touchpad Button"
        };
        private static readonly string[] s_wheelAxes = { "Wheel", "Accelerator", "Brake", "Clutch" };
        private static readonly string[] s_wheelButtons =
        {
            "A", "B", "X", "Y", "Shift Up", "Shift Down", "Start", "Back", "D-Pad Up", "D-Pad Right", "D-Pad Down", "D-Pad Left"
        };

        private readonly bool[] m_buttonSource;
        private readonly float[] m_axisSource;
        private readonly float[] m_vibration = new float[2];

        internal Joystick(int id, string name, JoystickKind kind, bool supportsForceFeedback)
            : base(ControllerType.Joystick, id, name, "StandIn:" + kind + ":" + name + ":" + id)
        {
            string[] axes;
            string[] buttons;
            switch (kind)
            {
                case JoystickKind.DualShock4:
                    axes = s_ds4Axes;
                    buttons = s_ds4Buttons;
                    SetExtension(new ControllerExtensions.DualShock4Extension());
                    break;
                case JoystickKind.Wheel:
                    axes = s_wheelAxes;
                    buttons = s_wheelButtons;
                    break;
                default:
                    axes = s_gamepadAxes;
                    buttons = s_gamepadButtons;
                    break;
            }
            foreach (var a in axes)
            {
                AddAxis(a);
            }
            foreach (var b in buttons)
            {
                AddButton(b);
            }
            m_axisSource = new float[axes.Length];
            m_buttonSource = new bool[buttons.Length];
            supportsVibration = kind != JoystickKind.Wheel;
            this.supportsForceFeedback = supportsForceFeedback;
        }

        public bool supportsVibration { get; }

        public void SetVibration(float leftMotorLevel, float rightMotorLevel)
        {
            SetVibration(0, leftMotorLevel);
            SetVibration(1, rightMotorLevel);
        }

        public void SetVibration(int motorIndex, float motorLevel)
        {
            if (supportsVibration && motorIndex >= 0 && motorIndex < m_vibration.Length)
            {
                m_vibration[motorIndex] = Mathf.Clamp01(motorLevel);
            }
        }

        // Stand-in: the motor level the game set last (0 when stopped), for tests to read.
        public float GetVibration(int motorIndex)
        {
            return motorIndex >= 0 && motorIndex < m_vibration.Length ? m_vibration[motorIndex] : 0f;
        }

        public void StopVibration()
        {
            m_vibration[0] = 0f;
            m_vibration[1] = 0f;
        }

        // A stick as (x, y): index 0 is axes 0/1, index 1 is axes 2/3.
        public Vector2 GetAxis2D(int index)
        {
            int x = index * 2;
            if (index < 0 || x + 1 >= axisCount)
            {
                return Vector2.zero;
            }
            return new Vector2(GetAxis(x), GetAxis(x + 1));
        }

        // Stand-in for the force-feedback channel of a wheel (DirectInput constant force), in [-1, 1].
        public bool supportsForceFeedback { get; }
        public float forceFeedback { get; private set; }

        public void SetForceFeedback(float force)
        {
            if (!supportsForceFeedback)
            {
                return;
            }
            forceFeedback = Mathf.Clamp(force, -1f, 1f);
        }

        // Stand-in test API: the device state; it shows in the element values from the next frame.
        public void SetButton(string elementName, bool pressed)
        {
            SetButton(IndexOf(FindButtonIndex(elementName), elementName), pressed);
        }

        public void SetButton(int index, bool pressed)
        {
            m_buttonSource[index] = pressed;
        }

        public void SetAxis(string elementName, float value)
        {
            SetAxis(IndexOf(FindAxisIndex(elementName), elementName), value);
        }

        public void SetAxis(int index, float value)
        {
            m_axisSource[index] = Mathf.Clamp(value, -1f, 1f);
        }

        public void ReleaseAll()
        {
            Array.Clear(m_buttonSource, 0, m_buttonSource.Length);
            Array.Clear(m_axisSource, 0, m_axisSource.Length);
        }

        protected override bool ReadButton(int index)
        {
            return m_buttonSource[index];
        }

        protected override float ReadAxis(int index)
        {
            return m_axisSource[index];
        }

        private int IndexOf(int index, string elementName)
        {
            if (index < 0)
            {
                throw new ArgumentException("Joystick '" + name + "' has no element '" + elementName + "'");
            }
            return index;
        }
    }
}
