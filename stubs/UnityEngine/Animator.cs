// Stand-in for Unity engine: Animator (parameters, triggers and played states recorded).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly HashSet<int> m_triggers = new HashSet<int>();
        private static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();

        public float speed { get; set; } = 1f;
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

        public void Update(float deltaTime) { }
    }
}
