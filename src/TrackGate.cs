using UnityEngine;

// A line across the road (start line, checkpoint): a trigger box whose width (size.x) spans the road, facing the
// race direction. Cars are checked against its line geometrically each physics step.
[RequireComponent(typeof(BoxCollider))]
public abstract class TrackGate : MonoBehaviour
{
    // distance of the gate along the track's centre line, metres
    public float distance;

    private BoxCollider m_collider;

    public BoxCollider gateCollider
    {
        get
        {
            if (m_collider == null)
                m_collider = GetComponent<BoxCollider>();
            return m_collider;
        }
    }

    public float width => gateCollider != null ? gateCollider.size.x : 10f;

    public Vector3 center => gateCollider != null ? transform.TransformPoint(gateCollider.center) : transform.position;

    // Sets the gate up as a trigger box of the given width, depth and height.
    public void Setup(float gateWidth, float depth = 1f, float height = 5f)
    {
        var box = gateCollider;
        if (box == null)
            box = m_collider = gameObject.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(gateWidth, height, depth);
        box.center = new Vector3(0f, height * 0.5f, 0f);
    }

    // True when the move from→to passes through the gate line forwards (within margin past its ends).
    public bool IsCrossedForward(Vector3 from, Vector3 to, float margin = 1f)
    {
        Vector3 c = center;
        Vector3 fwd = transform.forward;
        fwd.y = 0f;
        if (fwd.sqrMagnitude < 1e-6f)
            return false;
        fwd.Normalize();
        float a = Vector3.Dot(from - c, fwd);
        float b = Vector3.Dot(to - c, fwd);
        if (!(a < 0f && b >= 0f))
            return false;
        float t = a / (a - b);
        Vector3 hit = Vector3.Lerp(from, to, t);
        Vector3 right = new Vector3(fwd.z, 0f, -fwd.x);
        return Mathf.Abs(Vector3.Dot(hit - c, right)) <= width * 0.5f + margin;
    }
}
