using System.Collections.Generic;
using UnityEngine;

// The TV camera of replays and result screens: it stands still at a point beside the road and turns (and zooms) to
// follow the car. It uses the nearest of the player's custom camera points (free camera) in range; without one it
// sets up its own point ahead of the car and moves on when the car has gone too far from it.
public class CARXFollowCamera : BaseCamera
{
    [SerializeField]
    private float m_maxDistance = 60f;
    [SerializeField]
    private float m_aheadTime = 2.5f;
    [SerializeField]
    private float m_minAhead = 15f;
    [SerializeField]
    private float m_sideOffset = 6f;
    [SerializeField]
    private float m_height = 2f;
    [SerializeField]
    private float m_minFOV = 15f;
    [SerializeField]
    private float m_maxFOV = 60f;
    // the car's apparent size: half-width of the view at the car, metres
    [SerializeField]
    private float m_frameHalfSize = 5f;

    private readonly List<Transform> m_customPoints = new List<Transform>();
    private RaceCar m_target;
    private Camera m_mainCamera;
    private Vector3 m_autoPoint;
    private bool m_hasAutoPoint;
    private float m_side = 1f;

    public RaceCar target => m_target;

    public IList<Transform> customPoints => m_customPoints;

    private void Awake()
    {
        m_mainCamera = Camera.main;
    }

    private void OnEnable()
    {
        m_hasAutoPoint = false;
    }

    private void OnDisable()
    {
        if (m_mainCamera)
            m_mainCamera.fieldOfView = 60f;
    }

    public void AddCustomCameraPoint(Transform point)
    {
        if (point != null && !m_customPoints.Contains(point))
            m_customPoints.Add(point);
    }

    public void RemoveCustomCameraPoint(Transform point)
    {
        m_customPoints.Remove(point);
    }

    public override void SetTarget(RaceCar target)
    {
        m_target = target;
        m_hasAutoPoint = false;
    }

    public override void ResetInterpolation()
    {
        m_hasAutoPoint = false;
    }

    private void LateUpdate()
    {
        if (m_target == null || !m_target.isLoaded)
            return;

        Transform car = m_target.getTransform;
        Vector3 carPos = car.position;
        Vector3 point = NearestCustomPoint(carPos, out bool found);
        if (!found)
        {
            if (!m_hasAutoPoint || (m_autoPoint - carPos).sqrMagnitude > m_maxDistance * m_maxDistance)
                PlaceAutoPoint(car);
            point = m_autoPoint;
        }

        Vector3 look = carPos + Vector3.up * 0.5f - point;
        transform.position = point;
        if (look.sqrMagnitude > 1e-6f)
            transform.rotation = Quaternion.LookRotation(look);

        if (m_mainCamera)
        {
            float fov = 2f * Mathf.Atan(m_frameHalfSize / Mathf.Max(look.magnitude, 0.1f)) * Mathf.Rad2Deg;
            m_mainCamera.fieldOfView = Mathf.Clamp(fov, m_minFOV, m_maxFOV);
        }
    }

    private Vector3 NearestCustomPoint(Vector3 carPos, out bool found)
    {
        found = false;
        Vector3 best = Vector3.zero;
        float bestSqr = m_maxDistance * m_maxDistance;
        for (int i = m_customPoints.Count - 1; i >= 0; i--)
        {
            Transform p = m_customPoints[i];
            if (p == null)
            {
                m_customPoints.RemoveAt(i);
                continue;
            }
            float sqr = (p.position - carPos).sqrMagnitude;
            if (sqr <= bestSqr)
            {
                bestSqr = sqr;
                best = p.position;
                found = true;
            }
        }
        return best;
    }

    // Ahead along the car's travel, off to alternating sides of its path.
    private void PlaceAutoPoint(Transform car)
    {
        Vector3 velocity = m_target.carX != null ? m_target.carX.velocity : Vector3.zero;
        velocity.y = 0f;
        Vector3 dir = velocity.sqrMagnitude > 1f ? velocity.normalized : car.forward;
        // within the range the point is kept in, beside and above the path
        float ahead = Mathf.Min(Mathf.Max(m_minAhead, velocity.magnitude * m_aheadTime), m_maxDistance * 0.5f);
        Vector3 side = Vector3.Cross(Vector3.up, dir).normalized;
        m_side = -m_side;
        m_autoPoint = car.position + dir * ahead + side * (m_sideOffset * m_side) + Vector3.up * m_height;
        m_hasAutoPoint = true;
    }
}
