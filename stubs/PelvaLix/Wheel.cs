// Stand-in for the car physics engine (PelvaLix/CarX): per-wheel state read by sounds, smoke, cameras and ground detection.
using UnityEngine;

namespace PelvaLix
{
    public class Wheel
    {
        public bool enabled = true;

        // angular speed, rad/s, and the free-rolling angular speed over ground
        public float w;
        public float w0;
        // slip ratio and slip angle (rad)
        public float sr;
        public float sa;
        // skid loudness measures: srVol above 0.6 or saVol above 1.4 makes a skid
        public float srVol;
        public float saVol;
        // contact force, N (y = load)
        public Vector3 vertForce;

        internal bool m_contact;
        internal int m_surface;

        public bool HasPatch()
        {
            return enabled && m_contact;
        }

        // The surface under the wheel (index into CarXSurfaceManager); false without contact.
        public bool GetUserData(out int surfaceId)
        {
            surfaceId = m_contact ? m_surface : -1;
            return m_contact;
        }
    }
}
