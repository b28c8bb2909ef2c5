using System.Collections.Generic;
using UnityEngine;

namespace Utils.MeshGen.Spline
{
    // A ribbon mesh along a path of local points (track paint, clipping lines): Extrude builds its vertices, two per
    // path point, `width` apart across the path.
    public class MeshGenSpline : MonoBehaviour
    {
        public List<Vector3> path = new List<Vector3>();
        public float width = 0.3f;

        public Vector3[] vertices { get; private set; } = new Vector3[0];

        public void Extrude()
        {
            var result = new List<Vector3>(path.Count * 2);
            for (int i = 0; i < path.Count; i++)
            {
                Vector3 dir = i + 1 < path.Count ? path[i + 1] - path[i] : (i > 0 ? path[i] - path[i - 1] : Vector3.forward);
                dir.y = 0f;
                Vector3 side = dir.sqrMagnitude > 1e-6f ? new Vector3(dir.z, 0f, -dir.x).normalized * (width * 0.5f) : Vector3.right * (width * 0.5f);
                result.Add(path[i] - side);
                result.Add(path[i] + side);
            }
            vertices = result.ToArray();
        }
    }
}
