// Stand-in for Rewired (input library): a controller whose element values the program sets itself.
using System;

namespace Rewired
{
    public class CustomController : ControllerWithAxes
    {
        private readonly bool[] m_buttonValues;
        private readonly float[] m_axisValues;

        public CustomController(int id, string name, string[] axisNames, string[] buttonNames)
            : base(ControllerType.Custom, id, name, "Custom:" + name + ":" + id)
        {
            foreach (var a in axisNames)
            {
                AddAxis(a);
            }
            foreach (var b in buttonNames)
            {
                AddButton(b);
            }
            m_axisValues = new float[axisNames.Length];
            m_buttonValues = new bool[buttonNames.Length];
        }

        public void SetButtonValue(int index, bool value)
        {
            m_buttonValues[index] = value;
        }

        public void SetAxisValue(int index, float value)
        {
            m_axisValues[index] = Math.Max(-1f, Math.Min(1f, value));
        }

        protected override bool ReadButton(int index)
        {
            return m_buttonValues[index];
        }

        protected override float ReadAxis(int index)
        {
            return m_axisValues[index];
        }
    }
}
