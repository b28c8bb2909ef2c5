// Stand-in for DOTween: tweens and their runner (advanced by UnityEngine.Engine each frame).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    using DG.Tweening.Core;

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object m_target;
        internal float m_duration;
        internal float m_elapsed;
        internal bool m_independentUpdate;
        internal bool m_started;
        internal bool m_complete;
        internal bool m_killed;

        public TweenCallback onComplete;

        // Captures start values (at startup).
        internal virtual void Startup() { }

        // Sets the tweened value for a normalized, already-eased position.
        internal abstract void Apply(float easedT);

        internal void EnsureStarted()
        {
            if (m_started) return;
            m_started = true;
            Startup();
        }

        // With DOTween's default ease, OutQuad.
        internal void ApplyAt(float elapsed)
        {
            float t = m_duration > 0f ? Mathf.Clamp01(elapsed / m_duration) : 1f;
            Apply(-t * (t - 2f));
        }

        // Advances by dt seconds; finishes at the end of the duration.
        internal void Advance(float dt)
        {
            if (m_killed || m_complete) return;
            EnsureStarted();
            m_elapsed += dt;
            if (m_elapsed >= m_duration)
            {
                Finish();
                return;
            }
            ApplyAt(m_elapsed);
        }

        // Jumps to the end: end value set, OnComplete called, then killed (DOTween's autoKill default).
        internal void Finish()
        {
            if (m_complete || m_killed) return;
            EnsureStarted();
            m_elapsed = m_duration;
            ApplyAt(m_duration);
            m_complete = true;
            if (onComplete != null) onComplete();
            DoKill();
        }

        internal void DoKill()
        {
            if (m_killed) return;
            m_killed = true;
            TweenRunner.Remove(this);
        }
    }

    public abstract class Tweener : Tween
    {
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> m_getter;
        private readonly DOSetter<T> m_setter;
        private readonly Func<T, T, float, T> m_lerp;
        private readonly T m_end;
        private T m_start;

        public ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            m_getter = getter;
            m_setter = setter;
            m_end = endValue;
            m_duration = duration;
            m_lerp = lerp;
        }

        internal override void Startup() { m_start = m_getter(); }

        internal override void Apply(float easedT) { m_setter(m_lerp(m_start, m_end, easedT)); }
    }

    // Owns the live tweens; UnityEngine.Engine calls Update every frame after the coroutines.
    internal static class TweenRunner
    {
        private static readonly List<Tween> s_tweens = new List<Tween>();

        public static void Add(Tween t) { s_tweens.Add(t); }
        public static void Remove(Tween t) { s_tweens.Remove(t); }

        public static IEnumerable<Tween> All { get { return s_tweens.ToArray(); } }

        public static void Update(float deltaTime, float unscaledDeltaTime)
        {
            if (s_tweens.Count == 0) return;
            foreach (Tween t in s_tweens.ToArray())
            {
                if (t.m_killed) continue;
                float dt = t.m_independentUpdate ? unscaledDeltaTime : deltaTime;
                try
                {
                    t.Advance(dt);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    t.DoKill();
                }
            }
        }

        public static void Clear()
        {
            foreach (Tween t in s_tweens.ToArray()) t.m_killed = true;
            s_tweens.Clear();
        }
    }
}
