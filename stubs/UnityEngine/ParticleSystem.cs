// Stand-in for Unity engine: ParticleSystem (play state, particle count and module settings as plain state).
using System;

namespace UnityEngine
{
    public enum ParticleSystemCollisionType
    {
        Planes = 0,
        World = 1
    }

    public enum ParticleSystemCollisionMode
    {
        Collision3D = 0,
        Collision2D = 1
    }

    public enum ParticleSystemCollisionQuality
    {
        High = 0,
        Medium = 1,
        Low = 2
    }

    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }

            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }

            public Color color { get; set; }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        internal sealed class MainData
        {
            public MinMaxCurve startSpeed = 5f;
            public MinMaxGradient startColor = Color.white;
            public int maxParticles = 1000;
        }

        internal sealed class EmissionData
        {
            public MinMaxCurve rateOverTime = 10f;
        }

        internal sealed class CollisionData
        {
            public bool enabled;
            public ParticleSystemCollisionType type;
            public ParticleSystemCollisionMode mode;
            public ParticleSystemCollisionQuality quality;
            public LayerMask collidesWith = -1;
            public bool enableDynamicColliders = true;
            public int maxCollisionShapes = 256;
        }

        public struct MainModule
        {
            internal ParticleSystem m_ParticleSystem;
            private MainData D { get { return m_ParticleSystem.m_main; } }
            public MinMaxGradient startColor { get { return D.startColor; } set { D.startColor = value; } }
        }

        public struct CollisionModule
        {
            internal ParticleSystem m_ParticleSystem;
            private CollisionData D { get { return m_ParticleSystem.m_collision; } }

            public bool enabled { get { return D.enabled; } set { D.enabled = value; } }
            public ParticleSystemCollisionType type { get { return D.type; } set { D.type = value; } }
            public ParticleSystemCollisionMode mode { get { return D.mode; } set { D.mode = value; } }
            public ParticleSystemCollisionQuality quality { get { return D.quality; } set { D.quality = value; } }
            public LayerMask collidesWith { get { return D.collidesWith; } set { D.collidesWith = value; } }
            public bool enableDynamicColliders { get { return D.enableDynamicColliders; } set { D.enableDynamicColliders = value; } }
            public int maxCollisionShapes { get { return D.maxCollisionShapes; } set { D.maxCollisionShapes = value; } }
        }

        internal MainData m_main = new MainData();
        internal EmissionData m_emission = new EmissionData();
        internal CollisionData m_collision = new CollisionData();
        private int m_particleCount;

        public MainModule main { get { return new MainModule { m_ParticleSystem = this }; } }
        public CollisionModule collision { get { return new CollisionModule { m_ParticleSystem = this }; } }

        // Legacy (pre-5.5) accessors the game still uses.
        public Color startColor { get { return m_main.startColor.color; } set { m_main.startColor = value; } }
        public float startSpeed { get { return m_main.startSpeed.constant; } set { m_main.startSpeed = value; } }
        public float emissionRate { get { return m_emission.rateOverTime.constant; } set { m_emission.rateOverTime = value; } }
        public int particleCount { get { return m_particleCount; } }

        // No particles are simulated: playing and stopping (which keeps the emitted particles) change nothing the callers read.
        public void Play() { }

        public void Stop() { }

        public void Clear() { Clear(true); }

        public void Clear(bool withChildren)
        {
            m_particleCount = 0;
            if (withChildren) foreach (ParticleSystem child in Children()) child.Clear(false);
        }

        public void Emit(int count) { m_particleCount = Math.Min(m_main.maxParticles, m_particleCount + Math.Max(0, count)); }

        private ParticleSystem[] Children()
        {
            System.Collections.Generic.List<ParticleSystem> result = new System.Collections.Generic.List<ParticleSystem>();
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (ps != this) result.Add(ps);
            }
            return result.ToArray();
        }
    }
}
