// Stand-in for Unity engine: Rigidbody (forces, velocity integration in the physics step; no contact solver).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> s_all = new List<Rigidbody>();

        private float m_mass = 1f;
        private Vector3 m_velocity;
        private Vector3 m_angularVelocity;
        private Vector3 m_pendingAcceleration;
        private Vector3 m_pendingVelocityChange;
        private Vector3 m_pendingAngularAcceleration;
        private Vector3 m_pendingAngularVelocityChange;
        private Vector3? m_moveTarget;
        private Quaternion? m_rotateTarget;
        private bool m_sleeping;
        // velocity a kinematic body had through MovePosition (for contact reports)
        internal Vector3 m_kinematicVelocity;

        public Rigidbody()
        {
            s_all.Add(this);
        }

        public float drag = 0f;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        public float maxAngularVelocity = 7f;

        public float mass
        {
            get { return m_mass; }
            set { m_mass = Math.Max(1E-07f, value); }
        }

        public Vector3 velocity
        {
            get { return m_velocity; }
            set
            {
                m_velocity = value;
                m_sleeping = false;
            }
        }

        public Vector3 angularVelocity
        {
            get { return m_angularVelocity; }
            set
            {
                m_angularVelocity = value;
                m_sleeping = false;
            }
        }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        // A kinematic body moves there in the next step; a dynamic one is put there now (as setting rigidbody.position).
        public void MovePosition(Vector3 position) { if (isKinematic) m_moveTarget = position; else transform.position = position; }
        public void MoveRotation(Quaternion rot) { if (isKinematic) m_rotateTarget = rot; else transform.rotation = rot; }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            m_sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: m_pendingAcceleration += force / m_mass; break;
                case ForceMode.Acceleration: m_pendingAcceleration += force; break;
                case ForceMode.Impulse: m_pendingVelocityChange += force / m_mass; break;
                case ForceMode.VelocityChange: m_pendingVelocityChange += force; break;
            }
        }

        public void Sleep() { m_sleeping = true; }

        internal Vector3 currentVelocity { get { return isKinematic ? m_kinematicVelocity : m_velocity; } }

        // One fixed step of motion.
        internal void Integrate(float dt)
        {
            Transform t = transform;
            if (isKinematic)
            {
                m_kinematicVelocity = Vector3.zero;
                if (m_moveTarget.HasValue)
                {
                    m_kinematicVelocity = (m_moveTarget.Value - t.position) / dt;
                    t.position = m_moveTarget.Value;
                }
                if (m_rotateTarget.HasValue) t.rotation = m_rotateTarget.Value;
                m_moveTarget = null;
                m_rotateTarget = null;
                ClearPending();
                return;
            }
            if (m_moveTarget.HasValue) t.position = m_moveTarget.Value;
            if (m_rotateTarget.HasValue) t.rotation = m_rotateTarget.Value;
            m_moveTarget = null;
            m_rotateTarget = null;
            if (m_sleeping)
            {
                ClearPending();
                return;
            }

            Vector3 v = m_velocity + m_pendingVelocityChange + m_pendingAcceleration * dt;
            if (useGravity) v += Physics.gravity * dt;
            v *= Mathf.Clamp01(1f - drag * dt);
            Vector3 w = m_angularVelocity + m_pendingAngularVelocityChange + m_pendingAngularAcceleration * dt;
            w *= Mathf.Clamp01(1f - angularDrag * dt);
            if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
            ClearPending();

            m_velocity = v;
            m_angularVelocity = w;

            if (v.sqrMagnitude > 0f) t.position += v * dt;
            float angle = w.magnitude * dt * Mathf.Rad2Deg;
            if (angle > 0f) t.rotation = Quaternion.AngleAxis(angle, w) * t.rotation;
        }

        private void ClearPending()
        {
            m_pendingAcceleration = Vector3.zero;
            m_pendingVelocityChange = Vector3.zero;
            m_pendingAngularAcceleration = Vector3.zero;
            m_pendingAngularVelocityChange = Vector3.zero;
        }
    }
}
