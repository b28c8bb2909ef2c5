using SplineLogic;
using UnityEngine;

// The road of the loaded track: its centre line (in race direction) and width. Built by TrackLayoutController from
// the track's layout file; cars measure their progress and whether they are on the road against it.
public class RaceTrack : MonoBehaviour
{
    public static RaceTrack instance { get; private set; }

    public ISpline centerLine;
    public float width = 12f;

    public float length => centerLine != null ? centerLine.length : 0f;

    public bool isLoop => centerLine != null && centerLine.isClosed;

    private System.Func<Vector3, int> m_surfaceHook;

    private void Awake()
    {
        instance = this;
    }

    // the ground under the wheels: asphalt on the road, grass off it
    private void OnEnable()
    {
        m_surfaceHook = p => IsOnRoad(p) ? CarXSurfaceManager.Asphalt : CarXSurfaceManager.Grass;
        CarXSurfaceManager.surfaceAtPoint = m_surfaceHook;
    }

    private void OnDisable()
    {
        if (CarXSurfaceManager.surfaceAtPoint == m_surfaceHook)
            CarXSurfaceManager.surfaceAtPoint = null;
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    // Signed gap b→a along the line: positive when a is ahead of b; on a loop the shorter way round.
    public float Delta(float a, float b)
    {
        float d = a - b;
        float len = length;
        if (isLoop && len > 0f)
        {
            d %= len;
            if (d > len * 0.5f) d -= len;
            if (d < -len * 0.5f) d += len;
        }
        return d;
    }

    public bool IsOnRoad(Vector3 point)
    {
        if (centerLine == null)
            return true;
        centerLine.ProjectPoint(point, out float _, out float side);
        return Mathf.Abs(side) <= width * 0.5f;
    }
}
