using GameInput;
using UnityEngine;

// The free camera: the player flies the rig with the driving controls (Accelerate/Brake forward and back, Turn
// sideways, Shift faster) and looks around with the mouse or arrow keys. The place it stands can become a custom point
// of the TV camera (UIFreeCamContext).
public class FreeCamera : BaseCamera
{
    [SerializeField]
    private float m_speed = 8f;
    [SerializeField]
    private float m_fastFactor = 4f;
    [SerializeField]
    private float m_cameraFOV = 60f;

    private readonly CameraInputController m_look = new CameraInputController();
    private RaceCar m_target;
    private Camera m_mainCamera;
    private float m_yaw;
    private float m_pitch;

    public RaceCar target => m_target;

    private void Awake()
    {
        m_mainCamera = Camera.main;
    }

    // Starts from where the rig stands.
    private void OnEnable()
    {
        Vector3 euler = transform.eulerAngles;
        m_yaw = euler.y;
        m_pitch = Mathf.DeltaAngle(0f, euler.x);
        if (m_mainCamera)
            m_mainCamera.fieldOfView = m_cameraFOV;
    }

    public override void SetTarget(RaceCar target)
    {
        m_target = target;
    }

    public override void SetFOV(float fov)
    {
        m_cameraFOV = fov;
        if (isActiveAndEnabled && m_mainCamera)
            m_mainCamera.fieldOfView = fov;
    }

    private void Update()
    {
        float dt = Time.unscaledDeltaTime;

        // a jump to a camera point (FreeCamItemViewModel.MoveToPoint) turns the rig directly
        Vector3 euler = transform.eulerAngles;
        if (Mathf.Abs(Mathf.DeltaAngle(euler.y, m_yaw)) > 0.01f || Mathf.Abs(Mathf.DeltaAngle(euler.x, m_pitch)) > 0.01f)
        {
            m_yaw = euler.y;
            m_pitch = Mathf.DeltaAngle(0f, euler.x);
        }

        float x = 0f, y = 0f, z = 0f;
        m_look.CalcStandalone(dt, ref x, ref y, ref z);
        m_yaw = Mathf.Repeat(m_yaw + x, 360f);
        m_pitch = Mathf.Clamp(m_pitch - y, -89f, 89f);
        transform.rotation = Quaternion.Euler(m_pitch, m_yaw, 0f);

        InputManager input = InputManager.instance;
        if (input == null)
            return;
        float forward = input.GetActionValue(ActionType.Accelerate) - input.GetActionValue(ActionType.Brake);
        float side = input.GetActionValue(ActionType.Turn);
        float speed = m_speed * (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? m_fastFactor : 1f);
        transform.position += (transform.forward * forward + transform.right * side) * speed * dt;
    }
}
