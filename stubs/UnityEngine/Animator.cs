// Stand-in for Unity engine: Animator (parameters, triggers and played states recorded).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
        private readonly HashSet<int> m_triggers = new HashSet<int>();
        private static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }

        // Last state passed to Play/CrossFade and last trigger set (stand-in records).
        public string lastPlayedState { get; private set; }
        public string lastTrigger { get; private set; }

        public static int StringToHash(string name)
        {
            int hash = 0;
            unchecked
            {
                foreach (char c in name ?? "") hash = hash * 31 + c;
            }
            s_names[hash] = name;
            return hash;
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }

        public void SetTrigger(int id)
        {
            m_triggers.Add(id);
            string n;
            lastTrigger = s_names.TryGetValue(id, out n) ? n : id.ToString();
        }

        public void ResetTrigger(string name) { m_triggers.Remove(StringToHash(name)); }
        public void ResetTrigger(int id) { m_triggers.Remove(id); }
        public bool IsTriggerSet(string name) { return m_triggers.Contains(StringToHash(name)); }

        public void SetBool(string name, bool value) { m_bools[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }

        public bool GetBool(int id)
        {
            bool v;
            return m_bools.TryGetValue(id, out v) && v;
        }

        public void SetFloat(string name, float value) { m_floats[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { m_floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }

        public float GetFloat(int id)
        {
            float v;
            return m_floats.TryGetValue(id, out v) ? v : 0f;
        }

        public void SetInteger(string name, int value) { m_ints[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { m_ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }

        public int GetInteger(int id)
        {
            int v;
            return m_ints.TryGetValue(id, out v) ? v : 0;
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { lastPlayedState = stateName; }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            string n;
            lastPlayedState = s_names.TryGetValue(stateNameHash, out n) ? n : stateNameHash.ToString();
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration) { lastPlayedState = stateName; }
        public void Rebind() { }
        public void Update(float deltaTime) { }
    }
}
