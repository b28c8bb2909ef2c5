// Stand-in for the car physics engine (PelvaLix/CarX): the simulator singleton (pre-step event, global parameters).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelvaLix
{
    public class Simulator
    {
        private static Simulator s_instance;
        private static readonly Dictionary<ParamInt, int> s_intParams = new Dictionary<ParamInt, int>();
        private static readonly Dictionary<ParamFloat, float> s_floatParams = new Dictionary<ParamFloat, float>();

        private float m_lastPreStepTime = -1f;
        private int m_lastPreStepFrame = -1;

        public static Simulator instance => s_instance ?? (s_instance = new Simulator());

        // Raised once per physics step, before the cars integrate (rev limiters edit rpm/throttle here).
        public event Action OnPreSimulationEvent;

        public static void SetParamInt(ParamInt param, int value)
        {
            s_intParams[param] = value;
        }

        public static void SetParamFloat(ParamFloat param, float value)
        {
            s_floatParams[param] = value;
        }

        public static int GetParamInt(ParamInt param, int defaultValue = 0)
        {
            return s_intParams.TryGetValue(param, out var v) ? v : defaultValue;
        }

        public static float GetParamFloat(ParamFloat param, float defaultValue = 0f)
        {
            return s_floatParams.TryGetValue(param, out var v) ? v : defaultValue;
        }

        // Forget every parameter and handler (a new game session / test).
        public static void ResetAll()
        {
            s_intParams.Clear();
            s_floatParams.Clear();
            s_instance = null;
        }

        // Called by each car before it steps; the event goes out once per fixed step.
        internal void BeforeCarStep()
        {
            int frame = Time.frameCount;
            float time = Time.fixedTime;
            if (frame == m_lastPreStepFrame && time == m_lastPreStepTime)
                return;
            m_lastPreStepFrame = frame;
            m_lastPreStepTime = time;
            OnPreSimulationEvent?.Invoke();
        }
    }
}
