// Stand-in for Unity engine: coroutines and yield instructions, resumed by the Engine loop in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_WaitUntilTime = -1f;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) Reset();
                return wait;
            }
        }

        public override void Reset() { m_WaitUntilTime = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }

        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }

        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal Coroutines.Wait m_wait;
        internal int m_waitFrame;
        internal double m_waitUntil;
        internal Coroutine m_waitCoroutine;
        internal AsyncOperation m_waitOperation;

        internal Coroutine() { }
    }

    internal static class Coroutines
    {
        internal enum Wait
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            FixedUpdate,
            Coroutine,
            Operation
        }

        private static readonly List<Coroutine> s_running = new List<Coroutine>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy || owner.m_destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.m_owner = owner;
            co.m_stack.Push(routine);
            s_running.Add(co);
            Step(co);
            return co;
        }

        // Runs the coroutine until its next yield and records what it waits for.
        private static void Step(Coroutine co)
        {
            while (!co.m_done)
            {
                IEnumerator top = co.m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_owner);
                    Finish(co);
                    return;
                }
                if (co.m_done) return;
                if (!moved)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0)
                    {
                        Complete(co);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                co.m_waitFrame = Time.frameCount;
                if (current == null)
                {
                    co.m_wait = Wait.NextFrame;
                    return;
                }
                if (current is WaitForSeconds)
                {
                    co.m_wait = Wait.Seconds;
                    co.m_waitUntil = Time.s_time + ((WaitForSeconds)current).m_Seconds;
                    return;
                }
                if (current is WaitForEndOfFrame)
                {
                    co.m_wait = Wait.EndOfFrame;
                    return;
                }
                if (current is WaitForFixedUpdate)
                {
                    co.m_wait = Wait.FixedUpdate;
                    return;
                }
                if (current is Coroutine)
                {
                    if (((Coroutine)current).m_done) continue;
                    co.m_wait = Wait.Coroutine;
                    co.m_waitCoroutine = (Coroutine)current;
                    return;
                }
                if (current is AsyncOperation)
                {
                    co.m_wait = Wait.Operation;
                    co.m_waitOperation = (AsyncOperation)current;
                    return;
                }
                if (current is IEnumerator)
                {
                    co.m_stack.Push((IEnumerator)current);
                    continue;
                }
                co.m_wait = Wait.NextFrame;
                return;
            }
        }

        private static void Finish(Coroutine co)
        {
            co.m_done = true;
            co.m_stack.Clear();
            s_running.Remove(co);
        }

        // Like Unity, a coroutine waiting on another one resumes as soon as that one completes.
        private static void Complete(Coroutine co)
        {
            Finish(co);
            foreach (Coroutine waiter in s_running.ToArray())
            {
                if (!waiter.m_done && waiter.m_wait == Wait.Coroutine && waiter.m_waitCoroutine == co) Step(waiter);
            }
        }

        // Resumes every coroutine whose wait of the given phase is over.
        public static void Resume(Wait phase)
        {
            if (s_running.Count == 0) return;
            Coroutine[] snapshot = s_running.ToArray();
            int frame = Time.frameCount;
            foreach (Coroutine co in snapshot)
            {
                if (co.m_done) continue;
                if (co.m_owner == null)
                {
                    Finish(co);
                    continue;
                }
                if (!Ready(co, phase, frame)) continue;
                Step(co);
            }
        }

        private static bool Ready(Coroutine co, Wait phase, int frame)
        {
            switch (co.m_wait)
            {
                case Wait.EndOfFrame:
                    return phase == Wait.EndOfFrame;
                case Wait.FixedUpdate:
                    return phase == Wait.FixedUpdate;
                case Wait.NextFrame:
                    return phase == Wait.NextFrame && frame > co.m_waitFrame;
                case Wait.Seconds:
                    return phase == Wait.NextFrame && frame > co.m_waitFrame && Time.s_time >= co.m_waitUntil - 1e-5;
                case Wait.Coroutine:
                    return phase == Wait.NextFrame && (co.m_waitCoroutine == null || co.m_waitCoroutine.m_done);
                case Wait.Operation:
                    return phase == Wait.NextFrame && (co.m_waitOperation == null || co.m_waitOperation.isDone);
            }
            return false;
        }

        public static void Stop(Coroutine co)
        {
            if (!co.m_done) Finish(co);
        }

        public static void StopAll(MonoBehaviour owner)
        {
            if (s_running.Count == 0) return;
            foreach (Coroutine co in s_running.ToArray())
            {
                if (ReferenceEquals(co.m_owner, owner)) Finish(co);
            }
        }

        public static void Clear()
        {
            foreach (Coroutine co in s_running) co.m_done = true;
            s_running.Clear();
        }
    }

    // Invoke / InvokeRepeating calls, run after Update on scaled time.
    internal static class Invokes
    {
        private sealed class Entry
        {
            public MonoBehaviour target;
            public string method;
            public double time;
            public float repeat;
            public bool cancelled;
        }

        private static readonly List<Entry> s_entries = new List<Entry>();

        public static void Add(MonoBehaviour target, string method, float delay, float repeat)
        {
            if (Messages.Find(target.GetType(), method) == null)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            s_entries.Add(new Entry { target = target, method = method, time = Time.s_time + Math.Max(0f, delay), repeat = repeat });
        }

        public static void Cancel(MonoBehaviour target, string method)
        {
            foreach (Entry e in s_entries)
            {
                if (ReferenceEquals(e.target, target) && (method == null || e.method == method)) e.cancelled = true;
            }
            s_entries.RemoveAll(e => e.cancelled);
        }

        public static void Run()
        {
            if (s_entries.Count == 0) return;
            foreach (Entry e in s_entries.ToArray())
            {
                if (e.cancelled) continue;
                if (e.target == null)
                {
                    e.cancelled = true;
                    continue;
                }
                if (Time.s_time < e.time - 1e-5) continue;
                if (e.repeat > 0f) e.time += e.repeat;
                else e.cancelled = true;
                MethodInfoCall(e);
            }
            s_entries.RemoveAll(e => e.cancelled);
        }

        private static void MethodInfoCall(Entry e)
        {
            System.Reflection.MethodInfo m = Messages.Find(e.target.GetType(), e.method);
            if (m != null) Messages.Call(e.target, m, null);
        }

        public static void Clear() { s_entries.Clear(); }
    }
}
