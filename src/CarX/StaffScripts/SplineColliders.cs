using System.Collections.Generic;
using UnityEngine;

namespace CarX.StaffScripts
{
    // A trigger zone along a path: one trigger box per segment between consecutive points (world space), as child
    // objects reporting to this zone.
    public class SplineColliders : CompositeTriggerZone
    {
        public List<Vector3> points = new List<Vector3>();
        public float width = 2f;
        public float height = 3f;

        public void Build()
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                var child = transform.GetChild(i);
                if (child.GetComponent<TriggerRelay>() != null)
                    Destroy(child.gameObject);
            }

            for (int i = 0; i + 1 < points.Count; i++)
            {
                Vector3 a = points[i], b = points[i + 1];
                Vector3 d = b - a;
                d.y = 0f;
                if (d.sqrMagnitude < 1e-4f)
                    continue;
                var go = new GameObject("segment_" + i);
                go.transform.SetParent(transform, false);
                go.transform.position = (a + b) * 0.5f;
                go.transform.rotation = Quaternion.LookRotation(d.normalized, Vector3.up);
                var box = go.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(width, height, d.magnitude);
                box.center = new Vector3(0f, height * 0.5f, 0f);
                go.AddComponent<TriggerRelay>().zone = this;
            }
        }
    }
}
