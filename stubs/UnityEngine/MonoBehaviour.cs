// Stand-in for Unity engine: MonoBehaviour (coroutines, Invoke) and ScriptableObject.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;
        internal bool m_startQueued;

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) Coroutines.Stop(routine);
        }

        public void StopAllCoroutines() { Coroutines.StopAll(this); }

        // ---- Invoke ----

        public void Invoke(string methodName, float time) { Invokes.Add(this, methodName, time, -1f); }

        public void CancelInvoke() { Invokes.Cancel(this, null); }
    }

    public class ScriptableObject : Object
    {
        public ScriptableObject()
        {
            name = "";
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            PrefabFiller.FillPlainObject(so, 0);
            Messages.Invoke(so, "Awake");
            Messages.Invoke(so, "OnEnable");
            return so;
        }
    }
}
