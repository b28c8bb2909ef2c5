using UnityEngine;

// The laser beam between the two posts of a clipping gate.
public class GateLaserScript : MonoBehaviour
{
    public Transform startPoint;
    public Transform endPoint;

    public float length => startPoint != null && endPoint != null ? Vector3.Distance(startPoint.position, endPoint.position) : 0f;
}
