using UnityEngine;

// Photo mode's camera: orbits a point of the car (centre or a wheel) at a yaw, pitch and distance the player moves
// (UpdateCameraPosition), with its own field of view, a height offset of the point and a roll (tilt). It drives the
// rig's camera while enabled and works with the game paused.
public class CameraPhotoSession : BaseCamera
{
    public enum PhotoSessionCameraTarget
    {
        Center,
        FrontLeft,
        FrontRight,
        RearLeft,
        RearRight
    }

    private const float MinPitch = -10f;
    private const float MaxPitch = 80f;
    private const float GroundClearance = 0.1f;

    [SerializeField]
    private float m_minDistance = 1.5f;
    [SerializeField]
    private float m_maxDistance = 12f;
    [SerializeField]
    private float m_centerDistance = 5.5f;
    [SerializeField]
    private float m_wheelDistance = 2.5f;

    private RaceCar m_target;
    private Camera m_camera;
    private PhotoSessionCameraTarget m_targetPoint = PhotoSessionCameraTarget.Center;
    private float m_yaw;
    private float m_pitch;
    private float m_distance;
    private float m_height;
    private float m_tilt;
    private float m_fov = 60f;
    private float m_savedFov = 60f;

    public PhotoSessionCameraTarget currentTarget => m_targetPoint;
    public float yaw => m_yaw;
    public float pitch => m_pitch;
    public float distance => m_distance;
    public float height => m_height;
    public float tilt => m_tilt;
    public float fov => m_fov;
    public RaceCar target => m_target;

    private void Awake()
    {
        m_camera = GetComponentInChildren<Camera>();
        if (m_camera == null)
            m_camera = Camera.main;
    }

    private void OnEnable()
    {
        if (m_camera)
        {
            m_savedFov = m_camera.fieldOfView;
            m_fov = m_savedFov;
        }
        m_height = 0f;
        m_tilt = 0f;
        ChangeTarget(m_targetPoint);
    }

    private void OnDisable()
    {
        if (m_camera)
            m_camera.fieldOfView = m_savedFov;
    }

    public override void SetTarget(RaceCar target)
    {
        m_target = target;
        if (isActiveAndEnabled)
            ChangeTarget(m_targetPoint);
    }

    public override void SetFOV(float fov)
    {
        m_fov = fov;
        if (isActiveAndEnabled && m_camera)
            m_camera.fieldOfView = fov;
    }

    public void SetHeight(float height)
    {
        m_height = height;
        Apply();
    }

    public void SetTilt(float tilt)
    {
        m_tilt = tilt;
        Apply();
    }

    // Looks at another point of the car from the default three-quarter view.
    public void ChangeTarget(PhotoSessionCameraTarget target)
    {
        m_targetPoint = target;
        m_yaw = target == PhotoSessionCameraTarget.Center ? 145f : DefaultWheelYaw(target);
        m_pitch = 10f;
        m_distance = target == PhotoSessionCameraTarget.Center ? m_centerDistance : m_wheelDistance;
        Apply();
    }

    public PhotoSessionCameraTarget NextTarget()
    {
        ChangeTarget((PhotoSessionCameraTarget)(((int)m_targetPoint + 1) % 5));
        return m_targetPoint;
    }

    public PhotoSessionCameraTarget PrevTarget()
    {
        ChangeTarget((PhotoSessionCameraTarget)(((int)m_targetPoint + 4) % 5));
        return m_targetPoint;
    }

    // Orbit by x (yaw, degrees), y (pitch, degrees) and z (distance, metres).
    public void UpdateCameraPosition(float x, float y, float z)
    {
        m_yaw = Mathf.Repeat(m_yaw + x, 360f);
        m_pitch = Mathf.Clamp(m_pitch + y, MinPitch, MaxPitch);
        m_distance = Mathf.Clamp(m_distance + z, m_minDistance, m_maxDistance);
        Apply();
    }

    private void LateUpdate()
    {
        Apply();
    }

    private void Apply()
    {
        if (m_target == null || !isActiveAndEnabled)
            return;

        Transform car = m_target.getTransform;
        Vector3 pivot = car.TransformPoint(LocalPoint(m_targetPoint)) + Vector3.up * m_height;
        Quaternion orbit = Quaternion.Euler(m_pitch, car.eulerAngles.y + m_yaw, 0f);
        Vector3 pos = pivot + orbit * new Vector3(0f, 0f, -m_distance);
        pos.y = Mathf.Max(pos.y, car.position.y + GroundClearance);

        transform.position = pos;
        Vector3 look = pivot - pos;
        if (look.sqrMagnitude > 1e-6f)
            transform.rotation = Quaternion.LookRotation(look) * Quaternion.Euler(0f, 0f, m_tilt);
        if (m_camera)
            m_camera.fieldOfView = m_fov;
    }

    // Car-space point: the body's centre, or a wheel (the wheel caps when the car has them, else the box corners).
    private Vector3 LocalPoint(PhotoSessionCameraTarget target)
    {
        Bounds b = m_target.carX != null ? m_target.carX.bodyBounds : new Bounds(new Vector3(0f, 0.6f, 0f), new Vector3(1.8f, 1.2f, 4.4f));
        if (target == PhotoSessionCameraTarget.Center)
            return b.center;

        int wheel = (int)target - 1;
        Transform[] caps = m_target.wheelCapsParents;
        if (caps != null && caps.Length > wheel && caps[wheel] != null)
            return m_target.getTransform.InverseTransformPoint(caps[wheel].position);

        bool front = target == PhotoSessionCameraTarget.FrontLeft || target == PhotoSessionCameraTarget.FrontRight;
        bool left = target == PhotoSessionCameraTarget.FrontLeft || target == PhotoSessionCameraTarget.RearLeft;
        return new Vector3(left ? b.min.x : b.max.x, b.min.y + b.size.y * 0.3f, b.center.z + (front ? 0.35f : -0.35f) * b.size.z);
    }

    // Yaw of the orbit (0 = behind the car) that looks at the wheel from outside its corner.
    private static float DefaultWheelYaw(PhotoSessionCameraTarget target)
    {
        switch (target)
        {
            case PhotoSessionCameraTarget.FrontLeft: return 135f;
            case PhotoSessionCameraTarget.FrontRight: return 225f;
            case PhotoSessionCameraTarget.RearLeft: return 45f;
            default: return 315f;
        }
    }
}
