using PelvaLix;
using UnityEngine;

// The driver's view: the rig sits at the driver's eyes (from the car's body box) and looks along the car. With
// dynamicCockpit the head sways against the car's acceleration; velocityScale turns the view towards the direction of
// travel (looking into a slide).
public class CARXCockpitCamera : BaseCamera
{
    private const float MaxLookIntoSlide = 45f;   // degrees
    private const float HeadSwayPerG = 0.06f;     // metres
    private const float HeadSwaySpeed = 6f;       // 1/s

    [SerializeField]
    private float m_cameraFOV = 60f;
    [SerializeField]
    private float m_lookSpeed = 4f;

    public bool dynamicCockpit;
    public float velocityScale;

    private RaceCar m_target;
    private Camera m_mainCamera;
    private Vector3 m_eyes;
    private Vector3 m_sway;
    private float m_lookYaw;
    private Vector3 m_prevVelocity;
    private bool m_reset = true;

    public RaceCar target => m_target;

    private void Awake()
    {
        m_mainCamera = Camera.main;
    }

    private void OnEnable()
    {
        m_reset = true;
        if (m_mainCamera)
            m_mainCamera.fieldOfView = m_cameraFOV;
    }

    private void OnDisable()
    {
        if (m_mainCamera)
            m_mainCamera.fieldOfView = 60f;
    }

    public override void SetTarget(RaceCar target)
    {
        m_target = target;
        m_reset = true;
        if (m_target == null || m_target.carX == null)
            return;

        // eyes: left seat, a fifth of the box below its top, just behind the middle
        Bounds b = m_target.carX.bodyBounds;
        m_eyes = new Vector3(b.center.x - b.extents.x * 0.35f, b.max.y - b.size.y * 0.2f, b.center.z - b.extents.z * 0.05f);
    }

    public override void SetFOV(float fov)
    {
        m_cameraFOV = fov;
        if (isActiveAndEnabled && m_mainCamera)
            m_mainCamera.fieldOfView = m_cameraFOV;
    }

    public override void ResetInterpolation()
    {
        m_reset = true;
    }

    private void LateUpdate()
    {
        if (m_target == null || !m_target.isLoaded || m_target.carX == null)
            return;

        Transform car = m_target.getTransform;
        Car carX = m_target.carX;
        float dt = Time.deltaTime;
        Vector3 velocity = carX.velocity;

        Vector3 wantedSway = Vector3.zero;
        if (dynamicCockpit && !m_reset && dt > 0f)
        {
            Vector3 accel = car.InverseTransformDirection((velocity - m_prevVelocity) / dt);
            wantedSway = new Vector3(-Mathf.Clamp(accel.x / 9.81f, -1f, 1f), 0f, -Mathf.Clamp(accel.z / 9.81f, -1f, 1f)) * HeadSwayPerG;
        }
        m_prevVelocity = velocity;
        m_sway = m_reset ? wantedSway : Vector3.Lerp(m_sway, wantedSway, 1f - Mathf.Exp(-HeadSwaySpeed * dt));

        // angle of the travel direction off the nose, scaled and clamped
        float wantedYaw = 0f;
        Vector3 local = car.InverseTransformDirection(velocity);
        if (velocityScale > 0f && local.z > 1f)
        {
            float slip = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
            wantedYaw = Mathf.Clamp(slip * velocityScale, -MaxLookIntoSlide, MaxLookIntoSlide);
        }
        m_lookYaw = m_reset ? wantedYaw : Mathf.LerpAngle(m_lookYaw, wantedYaw, 1f - Mathf.Exp(-m_lookSpeed * dt));
        m_reset = false;

        transform.position = car.TransformPoint(m_eyes + m_sway);
        transform.rotation = car.rotation * Quaternion.Euler(0f, m_lookYaw, 0f);
    }
}
