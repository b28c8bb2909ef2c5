using UnityEngine;

// Where a car is along its track's centre line: progress, side offset, on/off the road and direction of travel.
// Updated each physics step by the car (RaceCar.FixedUpdate).
public class PositionOnSpline : MonoBehaviour
{
    // how far outside the road edge the car still counts as inside the track
    public float insideMargin = 2f;

    private RaceTrack m_track;
    private float m_reverseTime;

    public RaceTrack track
    {
        get { return m_track != null ? m_track : RaceTrack.instance; }
        set { m_track = value; }
    }

    public float distanceAlongCenterLine { get; private set; }
    public float sideOffset { get; private set; }
    public bool isInsideTrack { get; private set; } = true;
    public bool isMovingInReverseDirection { get; private set; }
    // component of the velocity along the track direction, m/s
    public float speedAlongTrack { get; private set; }

    public void UpdatePosition(Vector3 position, Vector3 velocity, float dt)
    {
        var t = track;
        if (t == null || t.centerLine == null)
        {
            isInsideTrack = true;
            isMovingInReverseDirection = false;
            return;
        }

        t.centerLine.ProjectPoint(position, out float along, out float side);
        distanceAlongCenterLine = along;
        sideOffset = side;
        isInsideTrack = Mathf.Abs(side) <= t.width * 0.5f + insideMargin;

        t.centerLine.SamplePoint(along, out Vector3 _, out Vector3 dir);
        speedAlongTrack = Vector3.Dot(velocity, dir);
        // driving back along the track for more than a moment
        m_reverseTime = speedAlongTrack < -1f ? m_reverseTime + dt : 0f;
        isMovingInReverseDirection = m_reverseTime > 0.3f;
    }

    // Signed gap from position b to position a along the centre line (loop aware): positive when a is ahead.
    public float GetDistanceBetweenPositions(float a, float b)
    {
        var t = track;
        return t != null ? t.Delta(a, b) : a - b;
    }
}
