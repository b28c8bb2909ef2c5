using UnityEngine;

// The main menu's view of the garage: StartCamera moves the garage camera (the CameraRotation on this object, else
// the scene's) to the menu view and lets it drift around the car; StopCamera holds it where it is.
public class MainMenuCamera : MonoBehaviour
{
    public CameraRotation.SphCoord menuPosition = new CameraRotation.SphCoord(135f, 8f);
    public float moveDuration = 1.5f;

    private CameraRotation m_rotation;

    public bool isRunning { get; private set; }

    public CameraRotation cameraRotation
    {
        get
        {
            if (m_rotation == null)
            {
                m_rotation = GetComponent<CameraRotation>();
                if (m_rotation == null)
                    m_rotation = FindObjectOfType<CameraRotation>();
            }
            return m_rotation;
        }
    }

    public void StartCamera()
    {
        isRunning = true;
        CameraRotation rotation = cameraRotation;
        if (rotation == null)
            return;

        rotation.enabled = true;
        rotation.useZoom = false;
        rotation.canIdle = true;
        rotation.RotateToPositionResetCenterAndDistance(menuPosition, moveDuration, true);
    }

    public void StopCamera()
    {
        isRunning = false;
        CameraRotation rotation = cameraRotation;
        if (rotation != null)
            rotation.Stop();
    }
}
