// Stand-in for Unity engine: Time, advanced by Engine.Frame() in fixed steps of fixedDeltaTime.
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time;
        internal static double s_unscaledTime;
        internal static double s_fixedTime;
        internal static double s_fixedUnscaledTime;
        internal static float s_deltaTime;
        internal static float s_unscaledDeltaTime;
        internal static int s_frameCount;
        internal static bool s_inFixedStep;
        private static float s_timeScale = 1f;
        private static float s_fixedDeltaTime = 0.02f;

        public static float time { get { return s_inFixedStep ? (float)s_fixedTime : (float)s_time; } }
        public static float deltaTime { get { return s_inFixedStep ? s_fixedDeltaTime : s_deltaTime; } }
        public static float unscaledTime { get { return s_inFixedStep ? (float)s_fixedUnscaledTime : (float)s_unscaledTime; } }
        public static float unscaledDeltaTime { get { return s_inFixedStep ? s_fixedDeltaTime : s_unscaledDeltaTime; } }
        public static float fixedTime { get { return (float)s_fixedTime; } }
        public static float realtimeSinceStartup { get { return (float)s_unscaledTime; } }
        public static int frameCount { get { return s_frameCount; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        public static float timeScale
        {
            get { return s_timeScale; }
            set
            {
                if (value < 0f || float.IsNaN(value))
                {
                    Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100.");
                    return;
                }
                s_timeScale = value;
            }
        }

        public static float fixedDeltaTime
        {
            get { return s_fixedDeltaTime; }
            set { s_fixedDeltaTime = Math.Max(0.0001f, value); }
        }

        internal static void BeginFrame()
        {
            s_unscaledDeltaTime = s_fixedDeltaTime;
            s_deltaTime = Math.Min(s_unscaledDeltaTime * s_timeScale, maximumDeltaTime);
            s_time += s_deltaTime;
            s_unscaledTime += s_unscaledDeltaTime;
            s_frameCount++;
        }

        // Fixed steps follow scaled time: one per frame at timeScale 1, none while paused.
        internal static bool NextFixedStep()
        {
            if (s_fixedTime + s_fixedDeltaTime > s_time + 1e-6) return false;
            s_fixedTime += s_fixedDeltaTime;
            s_fixedUnscaledTime += s_fixedDeltaTime;
            return true;
        }

        internal static void ResetState()
        {
            s_time = s_unscaledTime = s_fixedTime = s_fixedUnscaledTime = 0.0;
            s_deltaTime = s_unscaledDeltaTime = 0f;
            s_frameCount = 0;
            s_inFixedStep = false;
            s_timeScale = 1f;
            s_fixedDeltaTime = 0.02f;
        }
    }
}
