// Stand-in for Unity engine: colliders (boxes).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> s_all = new List<Collider>();

        private bool m_enabled = true;

        public Collider()
        {
            s_all.Add(this);
        }

        public bool isTrigger;

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public Rigidbody attachedRigidbody
        {
            get { return m_gameObject != null ? m_gameObject.GetComponentInParent<Rigidbody>(true) : null; }
        }

        internal bool IsLive
        {
            get { return !m_destroyed && m_enabled && m_gameObject != null && !m_gameObject.m_isAsset && m_gameObject.activeInHierarchy; }
        }

        // World-space shape.
        internal virtual Shape GetShape()
        {
            return Shape.Box(transform.localToWorldMatrix, Vector3.zero, Vector3.one);
        }

        public Bounds bounds
        {
            get
            {
                if (!IsLive) return new Bounds(Vector3.zero, Vector3.zero);
                return GetShape().Bounds();
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Shape GetShape() { return Shape.Box(transform.localToWorldMatrix, center, size); }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }

        internal static RaycastHit Make(Vector3 point, Vector3 normal, float distance)
        {
            RaycastHit hit = new RaycastHit();
            hit.point = point;
            hit.normal = normal;
            hit.distance = distance;
            return hit;
        }
    }

    public struct ContactPoint
    {
        internal Vector3 m_Normal;
        public Vector3 normal { get { return m_Normal; } }
    }

    // What one side of a contact receives: everything describes the other side.
    public class Collision
    {
        internal Collider m_collider;
        internal Vector3 m_relativeVelocity;
        internal Vector3 m_impulse;
        internal ContactPoint[] m_contacts;

        public Collider collider { get { return m_collider; } }
        public Rigidbody rigidbody { get { return m_collider != null ? m_collider.attachedRigidbody : null; } }

        public GameObject gameObject
        {
            get
            {
                Rigidbody body = rigidbody;
                if (body != null) return body.gameObject;
                return m_collider != null ? m_collider.gameObject : null;
            }
        }

        public Vector3 relativeVelocity { get { return m_relativeVelocity; } }
        public Vector3 impulse { get { return m_impulse; } }
        public int contactCount { get { return m_contacts.Length; } }

        public ContactPoint GetContact(int index) { return m_contacts[index]; }
    }
}
