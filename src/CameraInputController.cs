using UnityEngine;

// Mouse and keyboard orbit input of the photo camera: dragging with a mouse button or the arrow keys turn it (x yaw,
// y pitch, degrees), the wheel or +/- move it in and out (z, metres).
public class CameraInputController
{
    private const float DegreesPerPixel = 0.25f;
    private const float KeyDegreesPerSecond = 90f;
    private const float ZoomPerWheelStep = 0.5f;
    private const float KeyZoomPerSecond = 3f;

    private Vector3 m_lastMouse;
    private bool m_dragging;

    public void CalcStandalone(float dt, ref float x, ref float y, ref float z)
    {
        Vector3 mouse = Input.mousePosition;
        if (Input.GetMouseButton(0) || Input.GetMouseButton(1))
        {
            if (m_dragging)
            {
                x += (mouse.x - m_lastMouse.x) * DegreesPerPixel;
                y -= (mouse.y - m_lastMouse.y) * DegreesPerPixel;
            }
            m_dragging = true;
        }
        else
        {
            m_dragging = false;
        }
        m_lastMouse = mouse;

        if (Input.GetKey(KeyCode.LeftArrow)) x -= KeyDegreesPerSecond * dt;
        if (Input.GetKey(KeyCode.RightArrow)) x += KeyDegreesPerSecond * dt;
        if (Input.GetKey(KeyCode.UpArrow)) y += KeyDegreesPerSecond * dt;
        if (Input.GetKey(KeyCode.DownArrow)) y -= KeyDegreesPerSecond * dt;

        z -= Input.mouseScrollDelta.y * ZoomPerWheelStep;
        if (Input.GetKey(KeyCode.Equals) || Input.GetKey(KeyCode.KeypadPlus)) z -= KeyZoomPerSecond * dt;
        if (Input.GetKey(KeyCode.Minus) || Input.GetKey(KeyCode.KeypadMinus)) z += KeyZoomPerSecond * dt;
    }
}
