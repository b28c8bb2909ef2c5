using System;
using UnityEngine;

// The garage camera orbiting the car: its place is a spherical coordinate (direction = yaw around the up axis
// from +Z, elevation = pitch above the horizon, degrees) at distanceFromCenter from the centre, looking at it.
// The player turns and zooms it (UICameraRotationContext); after idleDelay without input it drifts around the car by
// itself (when canIdle); screens move it to set views (RotateToPosition*).
public class CameraRotation : MonoBehaviour
{
    [Serializable]
    public struct SphCoord
    {
        public float direction;
        public float elevation;

        public SphCoord(float direction, float elevation)
        {
            this.direction = direction;
            this.elevation = elevation;
        }
    }

    // Orbit centre: the target's position plus centerOffset (the world origin when there is no target).
    public Transform target;
    public Vector3 centerOffset = new Vector3(0f, 0.6f, 0f);

    public SphCoord position = new SphCoord(135f, 10f);
    public float defaultDistance = 6f;
    public float minDistance = 3.5f;
    public float maxDistance = 10f;
    public float minElevation = -2f;
    public float maxElevation = 70f;

    public bool useZoom;
    public bool canIdle = true;
    public float idleDelay = 5f;
    public float idleSpeed = 6f;

    private float m_distance = -1f;
    private Vector3 m_defaultCenterOffset;
    private float m_lastInputTime;
    private bool m_idle;

    // Animation towards a set view.
    private bool m_animating;
    private float m_animTime;
    private float m_animDuration;
    private SphCoord m_animFrom;
    private SphCoord m_animTo;
    private float m_animDistanceFrom;
    private float m_animDistanceTo;
    private Vector3 m_animOffsetFrom;
    private Vector3 m_animOffsetTo;
    private bool m_idleAfterAnimation;

    public float distanceFromCenter
    {
        get
        {
            if (m_distance < 0f)
                m_distance = defaultDistance;
            return m_distance;
        }
    }

    public bool isIdle
    {
        get { return m_idle; }
    }

    public bool isAnimating
    {
        get { return m_animating; }
    }

    public Vector3 center
    {
        get { return (target != null ? target.position : Vector3.zero) + centerOffset; }
    }

    private void Awake()
    {
        m_defaultCenterOffset = centerOffset;
        m_lastInputTime = Time.unscaledTime;
        ApplyTransform();
    }

    private void LateUpdate()
    {
        float dt = Time.unscaledDeltaTime;
        if (m_animating)
        {
            m_animTime += dt;
            float t = m_animDuration > 0f ? Mathf.Clamp01(m_animTime / m_animDuration) : 1f;
            float s = t * t * (3f - 2f * t);
            position.direction = Mathf.LerpAngle(m_animFrom.direction, m_animTo.direction, s);
            position.elevation = Mathf.Lerp(m_animFrom.elevation, m_animTo.elevation, s);
            m_distance = Mathf.Lerp(m_animDistanceFrom, m_animDistanceTo, s);
            centerOffset = Vector3.Lerp(m_animOffsetFrom, m_animOffsetTo, s);
            if (t >= 1f)
            {
                m_animating = false;
                m_lastInputTime = Time.unscaledTime;
                m_idle = m_idleAfterAnimation && canIdle;
            }
        }
        else if (canIdle)
        {
            if (!m_idle && Time.unscaledTime - m_lastInputTime >= idleDelay)
                m_idle = true;
            if (m_idle)
                position.direction = Mathf.Repeat(position.direction + idleSpeed * dt, 360f);
        }
        else
        {
            m_idle = false;
        }

        ApplyTransform();
    }

    // Player input: turn by degrees (yaw, pitch); stops idling and animations.
    public void Rotate(float deltaDirection, float deltaElevation)
    {
        Stop();
        position.direction = Mathf.Repeat(position.direction + deltaDirection, 360f);
        position.elevation = Mathf.Clamp(position.elevation + deltaElevation, minElevation, maxElevation);
        ApplyTransform();
    }

    // Player input: closer (negative) or farther (positive) in metres; only while zoom is allowed.
    public void Zoom(float delta)
    {
        if (!useZoom)
            return;
        Stop();
        SetDistanceFromCenter(distanceFromCenter + delta);
    }

    public void SetDistanceFromCenter(float distance)
    {
        m_distance = Mathf.Clamp(distance, minDistance, maxDistance);
        ApplyTransform();
    }

    // Start drifting around the car now.
    public void SetIdle()
    {
        m_animating = false;
        m_idle = canIdle;
        if (!m_idle)
            m_lastInputTime = Time.unscaledTime;
    }

    // Hold still: no animation, no idling until the next idle delay passes.
    public void Stop()
    {
        m_animating = false;
        m_idle = false;
        m_lastInputTime = Time.unscaledTime;
    }

    public void RotateToPosition(SphCoord to, float duration)
    {
        StartAnimation(to, distanceFromCenter, centerOffset, duration, false);
    }

    // Looks along the rotation's forward at the centre (a vinyl layer seen face on).
    public void RotateToPosition(Quaternion rotation, float duration)
    {
        RotateToPosition(FromDirection(-(rotation * Vector3.forward)), duration);
    }

    // To a set view at the default distance and centre; idles there afterwards when asked.
    public void RotateToPositionResetCenterAndDistance(SphCoord to, float duration, bool idleAfter)
    {
        StartAnimation(to, defaultDistance, m_defaultCenterOffset, duration, idleAfter);
    }

    // Spherical coordinate of a direction from the centre towards the camera.
    public static SphCoord FromDirection(Vector3 direction)
    {
        if (direction.sqrMagnitude < 1e-8f)
            return new SphCoord(0f, 0f);
        direction = direction.normalized;
        float yaw = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        float pitch = Mathf.Asin(Mathf.Clamp(direction.y, -1f, 1f)) * Mathf.Rad2Deg;
        return new SphCoord(Mathf.Repeat(yaw, 360f), pitch);
    }

    public static Vector3 ToDirection(SphCoord coord)
    {
        float yaw = coord.direction * Mathf.Deg2Rad;
        float pitch = coord.elevation * Mathf.Deg2Rad;
        return new Vector3(Mathf.Sin(yaw) * Mathf.Cos(pitch), Mathf.Sin(pitch), Mathf.Cos(yaw) * Mathf.Cos(pitch));
    }

    private void StartAnimation(SphCoord to, float distance, Vector3 offset, float duration, bool idleAfter)
    {
        to.elevation = Mathf.Clamp(to.elevation, minElevation, maxElevation);
        m_animFrom = position;
        m_animTo = to;
        m_animDistanceFrom = distanceFromCenter;
        m_animDistanceTo = Mathf.Clamp(distance, minDistance, maxDistance);
        m_animOffsetFrom = centerOffset;
        m_animOffsetTo = offset;
        m_animDuration = Mathf.Max(0f, duration);
        m_animTime = 0f;
        m_idle = false;
        m_idleAfterAnimation = idleAfter;
        m_animating = true;
        if (m_animDuration <= 0f)
            LateUpdate();
    }

    private void ApplyTransform()
    {
        Vector3 c = center;
        transform.position = c + ToDirection(position) * distanceFromCenter;
        transform.LookAt(c);
    }
}
