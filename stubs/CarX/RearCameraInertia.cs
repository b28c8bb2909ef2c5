// Stand-in for the car physics engine's camera helpers (CarX.Internal): chase camera sway from the car's motion.
using UnityEngine;

namespace CarX.Internal
{
    // FixedUpdate samples the car's acceleration and yaw rate; Update eases the camera's local offset against the
    // acceleration and its local tilt with the rotation, each clamped and smoothed per axis.
    public class RearCameraInertia
    {
        public Vector3 accelScale = Vector3.one;
        public Vector3 accelMin = new Vector3(-0.3f, -0.5f, -1f);
        public Vector3 accelMax = new Vector3(0.3f, 0.5f, 1f);
        public Vector3 rotorScale = Vector3.one;
        public Vector3 rotorClamp = new Vector3(3f, 5f, 1f);
        public Vector3 motionInertiaSpeed = new Vector3(0.5f, 0.5f, 2f);
        public Vector3 rotorInertiaSpeed = new Vector3(3f, 3f, 3f);

        public Vector3 position { get; private set; }
        public Quaternion rotation { get; private set; } = Quaternion.identity;

        private Vector3 m_prevVelocity;
        private Vector3 m_accel;
        private Vector3 m_angular;
        private Vector3 m_euler;
        private bool m_hasPrev;

        public void Init()
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;
            m_accel = Vector3.zero;
            m_angular = Vector3.zero;
            m_euler = Vector3.zero;
            m_hasPrev = false;
        }

        public void FixedUpdate(Transform camera, Vector3 velocity, Vector3 angularVelocity, float dt)
        {
            if (m_hasPrev && dt > 0f)
            {
                Vector3 worldAccel = (velocity - m_prevVelocity) / dt;
                m_accel = camera != null ? camera.InverseTransformDirection(worldAccel) : worldAccel;
            }
            m_prevVelocity = velocity;
            m_hasPrev = true;
            m_angular = camera != null ? camera.InverseTransformDirection(angularVelocity) : angularVelocity;
        }

        public void Update(Transform camera, Vector3 velocity, Vector3 angularVelocity, float dt)
        {
            if (!m_hasPrev)
                FixedUpdate(camera, velocity, angularVelocity, dt);

            // a g of acceleration moves the camera by accelScale metres, against the acceleration
            Vector3 target = new Vector3(
                Mathf.Clamp(-m_accel.x * accelScale.x / 9.81f, accelMin.x, accelMax.x),
                Mathf.Clamp(-m_accel.y * accelScale.y / 9.81f, accelMin.y, accelMax.y),
                Mathf.Clamp(-m_accel.z * accelScale.z / 9.81f, accelMin.z, accelMax.z));
            Vector3 p = position;
            p.x = Mathf.Lerp(p.x, target.x, Mathf.Clamp01(dt * motionInertiaSpeed.x));
            p.y = Mathf.Lerp(p.y, target.y, Mathf.Clamp01(dt * motionInertiaSpeed.y));
            p.z = Mathf.Lerp(p.z, target.z, Mathf.Clamp01(dt * motionInertiaSpeed.z));
            position = p;

            Vector3 tilt = new Vector3(
                Mathf.Clamp(m_angular.x * Mathf.Rad2Deg * rotorScale.x * 0.1f, -rotorClamp.x, rotorClamp.x),
                Mathf.Clamp(m_angular.y * Mathf.Rad2Deg * rotorScale.y * 0.1f, -rotorClamp.y, rotorClamp.y),
                Mathf.Clamp(m_angular.z * Mathf.Rad2Deg * rotorScale.z * 0.1f, -rotorClamp.z, rotorClamp.z));
            m_euler.x = Mathf.Lerp(m_euler.x, tilt.x, Mathf.Clamp01(dt * rotorInertiaSpeed.x));
            m_euler.y = Mathf.Lerp(m_euler.y, tilt.y, Mathf.Clamp01(dt * rotorInertiaSpeed.y));
            m_euler.z = Mathf.Lerp(m_euler.z, tilt.z, Mathf.Clamp01(dt * rotorInertiaSpeed.z));
            rotation = Quaternion.Euler(m_euler);
        }
    }
}
