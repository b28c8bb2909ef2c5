using DI;
using UnityEngine;

namespace UI
{
    // Lets the player turn the garage camera while a garage screen shows it: drag with a mouse button held (not over
    // a widget), the orbit stick of the gamepad, the mouse wheel to zoom. `disabled` pauses it.
    public class UICameraRotationContext : BaseContext
    {
        private const float MOUSE_DEGREES_PER_PIXEL = 0.25f;
        private const float STICK_DEGREES_PER_SECOND = 120f;
        private const float WHEEL_METRES_PER_STEP = 0.5f;

        public bool disabled;

        private CameraRotation m_cameraRotation;
        private Vector3 m_lastMousePosition;
        private bool m_dragging;

        public CameraRotation cameraRotation
        {
            get
            {
                if (m_cameraRotation == null)
                    m_cameraRotation = FindObjectOfType<CameraRotation>();
                return m_cameraRotation;
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            m_dragging = false;
        }

        private void Update()
        {
            CameraRotation rotation = cameraRotation;
            if (disabled || rotation == null || !rotation.isActiveAndEnabled)
            {
                m_dragging = false;
                return;
            }

            bool held = Input.GetMouseButton(0) || Input.GetMouseButton(1);
            if (held)
            {
                if (!m_dragging)
                {
                    m_dragging = !UIUtils.IsPointerOverGameObject();
                    m_lastMousePosition = Input.mousePosition;
                }
                else
                {
                    Vector3 delta = Input.mousePosition - m_lastMousePosition;
                    m_lastMousePosition = Input.mousePosition;
                    if (delta.sqrMagnitude > 0f)
                        rotation.Rotate(delta.x * MOUSE_DEGREES_PER_PIXEL, -delta.y * MOUSE_DEGREES_PER_PIXEL);
                }
            }
            else
            {
                m_dragging = false;
            }

            GameInput.InputManager input = GameInput.InputManager.instance;
            GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
            Vector2 axis;
            if (input != null && prefs != null && input.IsLastActiveJoystickAxis2D(prefs.globals.cameraOrbitStick, out axis) && axis.sqrMagnitude > 0.01f)
            {
                float dt = Time.unscaledDeltaTime;
                rotation.Rotate(axis.x * STICK_DEGREES_PER_SECOND * dt, axis.y * STICK_DEGREES_PER_SECOND * 0.5f * dt);
            }

            float wheel = Input.mouseScrollDelta.y;
            if (wheel != 0f)
                rotation.Zoom(-wheel * WHEEL_METRES_PER_STEP);
        }
    }
}
