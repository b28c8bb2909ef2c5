using System.Collections.Generic;
using UnityEngine;

namespace SplineLogic
{
    // A spline through points joined by straight segments; a closed one joins the last point back to the first and
    // wraps distances around its length.
    public class PolylineSpline : ISpline
    {
        private readonly Vector3[] m_points;
        private readonly float[] m_distances;
        private readonly bool m_closed;
        private readonly float m_length;

        public PolylineSpline(IList<Vector3> points, bool closed)
        {
            int n = points.Count;
            m_closed = closed && n > 2;
            int count = m_closed ? n + 1 : n;
            m_points = new Vector3[count];
            for (int i = 0; i < n; i++)
                m_points[i] = points[i];
            if (m_closed)
                m_points[n] = points[0];

            m_distances = new float[count];
            for (int i = 1; i < count; i++)
                m_distances[i] = m_distances[i - 1] + Vector3.Distance(m_points[i - 1], m_points[i]);
            m_length = count > 0 ? m_distances[count - 1] : 0f;
        }

        public float length => m_length;

        public bool isClosed => m_closed;

        public IList<Vector3> points => m_points;

        public float Wrap(float distance)
        {
            if (!m_closed || m_length <= 0f)
                return Mathf.Clamp(distance, 0f, m_length);
            distance %= m_length;
            if (distance < 0f)
                distance += m_length;
            return distance;
        }

        public void SamplePoint(float distance, out Vector3 point)
        {
            SamplePoint(distance, out point, out _);
        }

        public void SamplePoint(float distance, out Vector3 point, out Vector3 direction)
        {
            if (m_points.Length < 2)
            {
                point = m_points.Length > 0 ? m_points[0] : Vector3.zero;
                direction = Vector3.forward;
                return;
            }

            float d = Wrap(distance);
            int seg = FindSegment(d);
            Vector3 a = m_points[seg], b = m_points[seg + 1];
            float segLen = m_distances[seg + 1] - m_distances[seg];
            float t = segLen > 0f ? (d - m_distances[seg]) / segLen : 0f;
            point = Vector3.Lerp(a, b, t);
            direction = segLen > 0f ? (b - a) / segLen : Vector3.forward;
            if (!m_closed && distance > m_length)
                point += direction * (distance - m_length);
            else if (!m_closed && distance < 0f)
                point += direction * distance;
        }

        public void ProjectPoint(Vector3 point, out Vector3 projected, out float distance)
        {
            Project(point, out projected, out distance, out _);
        }

        public void ProjectPoint(Vector3 point, out float distance, out float sideOffset)
        {
            Project(point, out _, out distance, out sideOffset);
        }

        private void Project(Vector3 point, out Vector3 projected, out float distance, out float sideOffset)
        {
            projected = m_points.Length > 0 ? m_points[0] : Vector3.zero;
            distance = 0f;
            sideOffset = 0f;
            float best = float.MaxValue;
            for (int i = 0; i + 1 < m_points.Length; i++)
            {
                Vector3 a = m_points[i], b = m_points[i + 1];
                Vector3 ab = b - a;
                float len2 = ab.sqrMagnitude;
                float t = len2 > 0f ? Mathf.Clamp01(Vector3.Dot(point - a, ab) / len2) : 0f;
                Vector3 p = a + ab * t;
                float d2 = (point - p).sqrMagnitude;
                if (d2 < best)
                {
                    best = d2;
                    projected = p;
                    distance = m_distances[i] + Mathf.Sqrt(len2) * t;
                    Vector3 dir = len2 > 0f ? ab / Mathf.Sqrt(len2) : Vector3.forward;
                    Vector3 right = new Vector3(dir.z, 0f, -dir.x);
                    sideOffset = Vector3.Dot(point - p, right);
                }
            }
            if (m_closed && distance >= m_length)
                distance -= m_length;
        }

        private int FindSegment(float d)
        {
            int lo = 0, hi = m_distances.Length - 2;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (m_distances[mid] <= d)
                    lo = mid;
                else
                    hi = mid - 1;
            }
            return lo;
        }
    }
}
