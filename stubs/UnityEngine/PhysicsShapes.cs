// Stand-in for Unity engine: world-space collision shapes and their intersection math (oriented boxes, spheres, capsules).
using System;

namespace UnityEngine
{
    internal struct Shape
    {
        public const int KindBox = 0;
        public const int KindSphere = 1;
        public const int KindCapsule = 2;

        public int kind;
        public Vector3 center;
        public Vector3 axis0, axis1, axis2;
        public Vector3 half;
        public float radius;
        public Vector3 a, b;

        public static Shape Box(Matrix4x4 m, Vector3 localCenter, Vector3 size)
        {
            Shape s = new Shape();
            s.kind = KindBox;
            s.center = m.MultiplyPoint3x4(localCenter);
            Vector3 c0 = new Vector3(m.m00, m.m10, m.m20), c1 = new Vector3(m.m01, m.m11, m.m21), c2 = new Vector3(m.m02, m.m12, m.m22);
            float l0 = c0.magnitude, l1 = c1.magnitude, l2 = c2.magnitude;
            s.axis0 = l0 > 1e-9f ? c0 / l0 : Vector3.right;
            s.axis1 = l1 > 1e-9f ? c1 / l1 : Vector3.up;
            s.axis2 = l2 > 1e-9f ? c2 / l2 : Vector3.forward;
            s.half = new Vector3(Math.Abs(size.x) * l0 * 0.5f, Math.Abs(size.y) * l1 * 0.5f, Math.Abs(size.z) * l2 * 0.5f);
            return s;
        }

        public static Shape Sphere(Vector3 center, float radius)
        {
            Shape s = new Shape();
            s.kind = KindSphere;
            s.center = center;
            s.radius = radius;
            return s;
        }

        public static Shape Capsule(Vector3 a, Vector3 b, float radius)
        {
            Shape s = new Shape();
            s.kind = KindCapsule;
            s.a = a;
            s.b = b;
            s.center = (a + b) * 0.5f;
            s.radius = radius;
            return s;
        }

        private Vector3 Axis(int i) { return i == 0 ? axis0 : i == 1 ? axis1 : axis2; }

        public Bounds Bounds()
        {
            if (kind == KindSphere) return new Bounds(center, Vector3.one * radius * 2f);
            if (kind == KindCapsule)
            {
                Bounds bb = new Bounds(a, Vector3.zero);
                bb.Encapsulate(b);
                bb.Expand(radius * 2f);
                return bb;
            }
            Vector3 e = new Vector3(
                Math.Abs(axis0.x) * half.x + Math.Abs(axis1.x) * half.y + Math.Abs(axis2.x) * half.z,
                Math.Abs(axis0.y) * half.x + Math.Abs(axis1.y) * half.y + Math.Abs(axis2.y) * half.z,
                Math.Abs(axis0.z) * half.x + Math.Abs(axis1.z) * half.y + Math.Abs(axis2.z) * half.z);
            return new Bounds(center, e * 2f);
        }

        public bool Contains(Vector3 p)
        {
            if (kind == KindSphere) return (p - center).sqrMagnitude <= radius * radius;
            if (kind == KindCapsule) return (ClosestOnSegment(a, b, p) - p).sqrMagnitude <= radius * radius;
            Vector3 d = p - center;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(Vector3.Dot(d, Axis(i))) > half[i]) return false;
            }
            return true;
        }

        public Vector3 ClosestPoint(Vector3 p)
        {
            if (kind == KindSphere)
            {
                Vector3 d = p - center;
                return d.magnitude <= radius ? p : center + d.normalized * radius;
            }
            if (kind == KindCapsule)
            {
                Vector3 c = ClosestOnSegment(a, b, p);
                Vector3 d = p - c;
                return d.magnitude <= radius ? p : c + d.normalized * radius;
            }
            Vector3 rel = p - center;
            Vector3 result = center;
            for (int i = 0; i < 3; i++)
            {
                Vector3 ax = Axis(i);
                float dist = Mathf.Clamp(Vector3.Dot(rel, ax), -half[i], half[i]);
                result += ax * dist;
            }
            return result;
        }

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            if (len < 1e-12f) return a;
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
            return a + ab * t;
        }

        private static void ClosestBetweenSegments(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= 1e-12f && e <= 1e-12f)
            {
                c1 = p1;
                c2 = p2;
                return;
            }
            if (a <= 1e-12f)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float bb = Vector3.Dot(d1, d2);
                    float denom = a * e - bb * bb;
                    s = denom != 0f ? Mathf.Clamp01((bb * f - c * e) / denom) : 0f;
                    t = (bb * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((bb - c) / a);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        // Overlap test; normal points from 'other' towards 'self', point lies between the shapes.
        public static bool Overlap(Shape self, Shape other, out Vector3 point, out Vector3 normal, out float depth)
        {
            point = Vector3.zero;
            normal = Vector3.up;
            depth = 0f;
            if (self.kind == KindBox && other.kind == KindBox) return BoxBox(self, other, out point, out normal, out depth);
            if (self.kind == KindBox)
            {
                bool hit = Overlap(other, self, out point, out normal, out depth);
                normal = -normal;
                return hit;
            }
            // self is a sphere or capsule: reduce to a sphere at the core point nearest to the other shape
            Vector3 core;
            if (self.kind == KindSphere) core = self.center;
            else if (other.kind == KindSphere) core = ClosestOnSegment(self.a, self.b, other.center);
            else if (other.kind == KindCapsule)
            {
                Vector3 c1, c2;
                ClosestBetweenSegments(self.a, self.b, other.a, other.b, out c1, out c2);
                core = c1;
            }
            else
            {
                core = ClosestOnSegment(self.a, self.b, other.center);
                for (int i = 0; i < 4; i++) core = ClosestOnSegment(self.a, self.b, other.ClosestPoint(core));
            }
            Vector3 otherCore;
            float otherRadius;
            if (other.kind == KindSphere)
            {
                otherCore = other.center;
                otherRadius = other.radius;
            }
            else if (other.kind == KindCapsule)
            {
                otherCore = ClosestOnSegment(other.a, other.b, core);
                otherRadius = other.radius;
            }
            else
            {
                if (other.Contains(core))
                {
                    point = core;
                    normal = (core - other.center).sqrMagnitude > 1e-12f ? (core - other.center).normalized : Vector3.up;
                    depth = self.radius;
                    return true;
                }
                otherCore = other.ClosestPoint(core);
                otherRadius = 0f;
            }
            Vector3 d = core - otherCore;
            float dist = d.magnitude;
            float reach = self.radius + otherRadius;
            if (dist > reach) return false;
            normal = dist > 1e-6f ? d / dist : Vector3.up;
            depth = reach - dist;
            point = otherCore + normal * (otherRadius - depth * 0.5f);
            return true;
        }

        private static bool BoxBox(Shape A, Shape B, out Vector3 point, out Vector3 normal, out float depth)
        {
            point = Vector3.zero;
            normal = Vector3.up;
            depth = float.MaxValue;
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
            point = (A.ClosestPoint(B.center) + B.ClosestPoint(A.center)) * 0.5f;
            return true;
        }

        // Ray hit from outside the shape (a ray starting inside does not hit it, like PhysX).
        public bool Raycast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            dir = dir.normalized;
            if (dir == Vector3.zero || Contains(origin)) return false;
            if (kind == KindSphere) return RaySphere(origin, dir, center, radius, out distance, out normal);
            if (kind == KindCapsule) return RayCapsule(origin, dir, out distance, out normal);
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

        private static bool RaySphere(Vector3 origin, Vector3 dir, Vector3 c, float r, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 m = origin - c;
            float bq = Vector3.Dot(m, dir);
            float cq = Vector3.Dot(m, m) - r * r;
            if (cq > 0f && bq > 0f) return false;
            float disc = bq * bq - cq;
            if (disc < 0f) return false;
            float t = -bq - (float)Math.Sqrt(disc);
            if (t < 0f) return false;
            distance = t;
            normal = (origin + dir * t - c).normalized;
            return true;
        }

        private bool RayCapsule(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = float.MaxValue;
            normal = Vector3.zero;
            bool any = false;
            float d;
            Vector3 n;
            if (RaySphere(origin, dir, a, radius, out d, out n) && d < distance)
            {
                distance = d;
                normal = n;
                any = true;
            }
            if (RaySphere(origin, dir, b, radius, out d, out n) && d < distance)
            {
                distance = d;
                normal = n;
                any = true;
            }
            // cylinder part
            Vector3 axis = b - a;
            float len = axis.magnitude;
            if (len > 1e-6f)
            {
                axis /= len;
                Vector3 m = origin - a;
                Vector3 dp = dir - axis * Vector3.Dot(dir, axis);
                Vector3 mp = m - axis * Vector3.Dot(m, axis);
                float qa = Vector3.Dot(dp, dp), qb = 2f * Vector3.Dot(dp, mp), qc = Vector3.Dot(mp, mp) - radius * radius;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float t = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
                    if (t >= 0f)
                    {
                        Vector3 p = origin + dir * t;
                        float along = Vector3.Dot(p - a, axis);
                        if (along >= 0f && along <= len && t < distance)
                        {
                            distance = t;
                            normal = (p - (a + axis * along)).normalized;
                            any = true;
                        }
                    }
                }
            }
            return any;
        }
    }
}
