// Stand-in for Rewired (input library): the mouse, following UnityEngine.Input (mouse buttons and pointer position).
using UnityEngine;

namespace Rewired
{
    public sealed class Mouse : ControllerWithAxes
    {
        private const int BUTTON_COUNT = 7;

        private Vector2 m_screenPosition;
        private Vector2 m_screenPositionPrev;
        private bool m_hasPosition;

        internal Mouse()
            : base(ControllerType.Mouse, 0, "Mouse", "Mouse")
        {
            AddAxis("Mouse Horizontal");
            AddAxis("Mouse Vertical");
            AddAxis("Mouse Wheel");
            AddButton("Left Mouse Button");
            AddButton("Right Mouse Button");
            for (int i = 3; i <= BUTTON_COUNT; i++)
            {
                AddButton("Mouse Button " + i);
            }
        }

        public Vector2 screenPositionDelta
        {
            get
            {
                ReInput.Sync();
                return new Vector2(m_screenPosition.x - m_screenPositionPrev.x, m_screenPosition.y - m_screenPositionPrev.y);
            }
        }

        internal override bool Refresh(float time)
        {
            Vector3 p = Input.mousePosition;
            m_screenPositionPrev = m_hasPosition ? m_screenPosition : new Vector2(p.x, p.y);
            m_screenPosition = new Vector2(p.x, p.y);
            m_hasPosition = true;
            return base.Refresh(time);
        }

        internal void ResetPosition()
        {
            m_hasPosition = false;
        }

        protected override bool ReadButton(int index)
        {
            return Input.GetMouseButton(index);
        }

        // Horizontal/vertical are the pointer movement of this frame, as Rewired reports mouse axes; the wheel has no source here.
        protected override float ReadAxis(int index)
        {
            switch (index)
            {
                case 0:
                    return m_screenPosition.x - m_screenPositionPrev.x;
                case 1:
                    return m_screenPosition.y - m_screenPositionPrev.y;
                default:
                    return 0f;
            }
        }
    }
}
