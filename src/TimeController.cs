using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Runs game-wide coroutines and delayed callbacks on a persistent component (created when first needed) and raises
// onUpdate every frame. RunCoroutine starts on the next frame; StartNow starts at once. Delays are in real time.
public class TimeController : MonoBehaviour
{
    private class DelayedCall
    {
        public float time;
        public Action action;
    }

    private static TimeController m_instance;
    private static Action m_onUpdate;

    private readonly List<DelayedCall> m_calls = new List<DelayedCall>();
    private readonly List<IEnumerator> m_queued = new List<IEnumerator>();
    private readonly Dictionary<IEnumerator, Coroutine> m_running = new Dictionary<IEnumerator, Coroutine>();

    public static event Action onUpdate
    {
        add
        {
            EnsureInstance();
            m_onUpdate += value;
        }
        remove
        {
            m_onUpdate -= value;
        }
    }

    public static void AddCallback(float delay, Action action)
    {
        if (action == null)
            return;
        EnsureInstance().m_calls.Add(new DelayedCall { time = Time.unscaledTime + delay, action = action });
    }

    // Starts the coroutine on the next frame; the same enumerator stops it (RemoveCoroutine).
    public static IEnumerator RunCoroutine(IEnumerator routine)
    {
        if (routine != null)
            EnsureInstance().m_queued.Add(routine);
        return routine;
    }

    public static void RemoveCoroutine(IEnumerator routine)
    {
        if (routine == null || m_instance == null)
            return;

        m_instance.m_queued.Remove(routine);
        Coroutine coroutine;
        if (m_instance.m_running.TryGetValue(routine, out coroutine))
        {
            m_instance.m_running.Remove(routine);
            if (coroutine != null)
                m_instance.StopCoroutine(coroutine);
        }
    }

    public static Coroutine StartNow(IEnumerator routine)
    {
        if (routine == null)
            return null;
        TimeController instance = EnsureInstance();
        Coroutine coroutine = instance.StartCoroutine(instance.Track(routine));
        if (instance.m_running.ContainsKey(routine))
            instance.m_running[routine] = coroutine;
        return coroutine;
    }

    public static void StopNow(IEnumerator routine)
    {
        RemoveCoroutine(routine);
    }

    private static TimeController EnsureInstance()
    {
        if (m_instance == null)
        {
            m_instance = FindObjectOfType<TimeController>();
            if (m_instance == null)
            {
                GameObject go = new GameObject("TimeController");
                DontDestroyOnLoad(go);
                m_instance = go.AddComponent<TimeController>();
            }
        }
        return m_instance;
    }

    // Wraps a routine so it is known as running until it ends.
    private IEnumerator Track(IEnumerator routine)
    {
        m_running[routine] = null;
        yield return routine;
        m_running.Remove(routine);
    }

    private void Awake()
    {
        if (m_instance == null)
            m_instance = this;
    }

    private void Update()
    {
        if (m_instance != this)
            return;

        if (m_queued.Count > 0)
        {
            IEnumerator[] queued = m_queued.ToArray();
            m_queued.Clear();
            foreach (IEnumerator routine in queued)
                StartNow(routine);
        }

        if (m_calls.Count > 0)
        {
            float now = Time.unscaledTime;
            DelayedCall[] due = m_calls.FindAll(c => c.time <= now).ToArray();
            m_calls.RemoveAll(c => c.time <= now);
            foreach (DelayedCall call in due)
            {
                try
                {
                    call.action();
                }
                catch (Exception e)
                {
                    GameLog.Print(AlertLevel.Error, "TimeController", "callback failed: " + e);
                }
            }
        }

        if (m_onUpdate != null)
        {
            foreach (Action handler in m_onUpdate.GetInvocationList())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    GameLog.Print(AlertLevel.Error, "TimeController", "onUpdate handler failed: " + e);
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (m_instance == this)
            m_instance = null;
    }
}
