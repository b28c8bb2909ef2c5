// Stand-in for Unity engine: world-space collision shapes and their intersection math (oriented boxes).
using System;

namespace UnityEngine
{
    internal struct Shape
    {
        public Vector3 center;
        public Vector3 axis0, axis1, axis2;
        public Vector3 half;

        public static Shape Box(Matrix4x4 m, Vector3 localCenter, Vector3 size)
        {
            Shape s = new Shape();
            s.center = m.MultiplyPoint3x4(localCenter);
            Vector3 c0 = new Vector3(m.m00, m.m10, m.m20), c1 = new Vector3(m.m01, m.m11, m.m21), c2 = new Vector3(m.m02, m.m12, m.m22);
            float l0 = c0.magnitude, l1 = c1.magnitude, l2 = c2.magnitude;
            s.axis0 = l0 > 1e-9f ? c0 / l0 : Vector3.right;
            s.axis1 = l1 > 1e-9f ? c1 / l1 : Vector3.up;
            s.axis2 = l2 > 1e-9f ? c2 / l2 : Vector3.forward;
            s.half = new Vector3(Math.Abs(size.x) * l0 * 0.5f, Math.Abs(size.y) * l1 * 0.5f, Math.Abs(size.z) * l2 * 0.5f);
            return s;
        }

        private Vector3 Axis(int i) { return i == 0 ? axis0 : i == 1 ? axis1 : axis2; }

        public Bounds Bounds()
        {
            Vector3 e = new Vector3(
                Math.Abs(axis0.x) * half.x + Math.Abs(axis1.x) * half.y + Math.Abs(axis2.x) * half.z,
                Math.Abs(axis0.y) * half.x + Math.Abs(axis1.y) * half.y + Math.Abs(axis2.y) * half.z,
                Math.Abs(axis0.z) * half.x + Math.Abs(axis1.z) * half.y + Math.Abs(axis2.z) * half.z);
            return new Bounds(center, e * 2f);
        }

        public bool Contains(Vector3 p)
        {
            Vector3 d = p - center;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(Vector3.Dot(d, Axis(i))) > half[i]) return false;
            }
            return true;
        }

        // Overlap test (separating axes); normal points from B towards A along the axis of least penetration.
        public static bool Overlap(Shape A, Shape B, out Vector3 normal)
        {
            normal = Vector3.up;
            float depth = float.MaxValue;
            Vector3 t = A.center - B.center;
            for (int i = 0; i < 15; i++)
            {
                Vector3 axis;
                if (i < 3) axis = A.Axis(i);
                else if (i < 6) axis = B.Axis(i - 3);
                else axis = Vector3.Cross(A.Axis((i - 6) / 3), B.Axis((i - 6) % 3));
                float len = axis.magnitude;
                if (len < 1e-6f) continue;
                axis /= len;
                float ra = 0f, rb = 0f;
                for (int k = 0; k < 3; k++)
                {
                    ra += Math.Abs(Vector3.Dot(A.Axis(k), axis)) * A.half[k];
                    rb += Math.Abs(Vector3.Dot(B.Axis(k), axis)) * B.half[k];
                }
                float dist = Vector3.Dot(t, axis);
                float overlap = ra + rb - Math.Abs(dist);
                if (overlap < 0f) return false;
                if (overlap < depth)
                {
                    depth = overlap;
                    normal = dist >= 0f ? axis : -axis;
                }
            }
            return true;
        }

        // Ray hit from outside the shape (a ray starting inside does not hit it, like PhysX).
        public bool Raycast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            dir = dir.normalized;
            if (dir == Vector3.zero || Contains(origin)) return false;
            Vector3 rel = origin - center;
            Vector3 lo = new Vector3(Vector3.Dot(rel, axis0), Vector3.Dot(rel, axis1), Vector3.Dot(rel, axis2));
            Vector3 ld = new Vector3(Vector3.Dot(dir, axis0), Vector3.Dot(dir, axis1), Vector3.Dot(dir, axis2));
            float tmin = 0f, tmax = float.MaxValue;
            int hitAxis = -1;
            float hitSign = 1f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ld[i]) < 1e-12f)
                {
                    if (lo[i] < -half[i] || lo[i] > half[i]) return false;
                    continue;
                }
                float t1 = (-half[i] - lo[i]) / ld[i], t2 = (half[i] - lo[i]) / ld[i];
                float sign = -1f;
                if (t1 > t2)
                {
                    float tmp = t1; t1 = t2; t2 = tmp;
                    sign = 1f;
                }
                if (t1 > tmin)
                {
                    tmin = t1;
                    hitAxis = i;
                    hitSign = sign;
                }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (hitAxis < 0) return false;
            distance = tmin;
            normal = Axis(hitAxis) * hitSign;
            return true;
        }
    }
}
