// Stand-in for Steamworks.NET: Callback<T>, CallResult<T> and the queue that SteamAPI.RunCallbacks delivers from.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public abstract class Callback
    {
        internal abstract Type payloadType { get; }
        internal abstract void Deliver(object payload);
    }

    public sealed class Callback<T> : Callback, IDisposable where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private event DispatchDelegate m_Func;
        private bool m_bRegistered;

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }

        public Callback(DispatchDelegate func)
        {
            Register(func);
        }

        public void Register(DispatchDelegate func)
        {
            if (func == null)
            {
                throw new Exception("Callback function must not be null.");
            }
            if (m_bRegistered)
            {
                Unregister();
            }
            m_Func = func;
            CallbackDispatcher.Register(this);
            m_bRegistered = true;
        }

        public void Unregister()
        {
            CallbackDispatcher.Unregister(this);
            m_bRegistered = false;
        }

        public void Dispose()
        {
            Unregister();
        }

        internal override Type payloadType { get { return typeof(T); } }

        internal override void Deliver(object payload)
        {
            m_Func?.Invoke((T)payload);
        }
    }

    public abstract class CallResult
    {
        internal abstract void Deliver(object payload);
    }

    public sealed class CallResult<T> : CallResult, IDisposable where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private event APIDispatchDelegate m_Func;
        private SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;

        public static CallResult<T> Create()
        {
            return new CallResult<T>();
        }

        // One outstanding call per CallResult: a new Set drops the previous call (as in Steamworks.NET).
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
            {
                m_Func = func;
            }
            if (m_Func == null)
            {
                throw new Exception("CallResult function was null, you must either set it in the CallResult Constructor or via Set()");
            }
            if (m_hAPICall != SteamAPICall_t.Invalid)
            {
                CallbackDispatcher.Unregister(m_hAPICall, this);
            }
            m_hAPICall = hAPICall;
            if (hAPICall != SteamAPICall_t.Invalid)
            {
                CallbackDispatcher.Register(hAPICall, this);
            }
        }

        public void Cancel()
        {
            if (m_hAPICall != SteamAPICall_t.Invalid)
            {
                CallbackDispatcher.Unregister(m_hAPICall, this);
                m_hAPICall = SteamAPICall_t.Invalid;
            }
        }

        public void Dispose()
        {
            Cancel();
        }

        // The stand-in's calls never fail on the way (bIOFailure is always false).
        internal override void Deliver(object payload)
        {
            m_hAPICall = SteamAPICall_t.Invalid;
            m_Func?.Invoke((T)payload, false);
        }
    }

    // The client's queue: posted callbacks and finished API calls wait here until a RunCallbacks at or after their due run.
    internal static class CallbackDispatcher
    {
        private class Pending
        {
            public long dueRun;
            public object payload;
            public SteamAPICall_t call;
            public Action action;
        }

        private static readonly List<Callback> s_callbacks = new List<Callback>();
        private static readonly Dictionary<ulong, CallResult> s_callResults = new Dictionary<ulong, CallResult>();
        // Posting may come from a server stand-in's thread (micro-transactions); delivery stays on the pumping thread.
        private static readonly object s_sync = new object();
        private static readonly List<Pending> s_pending = new List<Pending>();
        private static ulong s_nextCall = 1;
        private static long s_runs;

        // Work the client does once per RunCallbacks before delivering (uploads advance here).
        internal static event Action onRun;

        internal static long runs { get { lock (s_sync) { return s_runs; } } }

        internal static void Register(Callback cb)
        {
            if (!s_callbacks.Contains(cb))
            {
                s_callbacks.Add(cb);
            }
        }

        internal static void Unregister(Callback cb)
        {
            s_callbacks.Remove(cb);
        }

        internal static void Register(SteamAPICall_t call, CallResult result)
        {
            s_callResults[call.m_SteamAPICall] = result;
        }

        internal static void Unregister(SteamAPICall_t call, CallResult result)
        {
            CallResult current;
            if (s_callResults.TryGetValue(call.m_SteamAPICall, out current) && current == result)
            {
                s_callResults.Remove(call.m_SteamAPICall);
            }
        }

        internal static SteamAPICall_t NewCall()
        {
            lock (s_sync)
            {
                return new SteamAPICall_t(s_nextCall++);
            }
        }

        private static void Add(Pending pending, int delayRuns)
        {
            lock (s_sync)
            {
                pending.dueRun = s_runs + Math.Max(1, delayRuns);
                s_pending.Add(pending);
            }
        }

        // Delivered by the next RunCallbacks.
        internal static void Post<T>(T payload) where T : struct
        {
            Add(new Pending { payload = payload }, 1);
        }

        internal static void Complete<T>(SteamAPICall_t call, T payload) where T : struct
        {
            Add(new Pending { payload = payload, call = call }, 1);
        }

        // Client-side work that happens at a later RunCallbacks (before that run's deliveries).
        internal static void Schedule(Action action, int delayRuns)
        {
            Add(new Pending { action = action }, delayRuns);
        }

        internal static void Run()
        {
            long run;
            lock (s_sync)
            {
                run = ++s_runs;
            }
            onRun?.Invoke();

            foreach (var p in TakeDue(run, true))
            {
                p.action();
            }

            var due = TakeDue(run, false);

            foreach (var p in due)
            {
                if (p.call != SteamAPICall_t.Invalid)
                {
                    CallResult result;
                    if (s_callResults.TryGetValue(p.call.m_SteamAPICall, out result))
                    {
                        s_callResults.Remove(p.call.m_SteamAPICall);
                        result.Deliver(p.payload);
                    }
                    continue;
                }

                var type = p.payload.GetType();
                foreach (var cb in s_callbacks.ToArray())
                {
                    if (cb.payloadType == type)
                    {
                        cb.Deliver(p.payload);
                    }
                }
            }
        }

        private static List<Pending> TakeDue(long run, bool actions)
        {
            lock (s_sync)
            {
                var due = s_pending.FindAll(p => p.dueRun <= run && (p.action != null) == actions);
                s_pending.RemoveAll(p => due.Contains(p));
                return due;
            }
        }

        // Drops everything queued; registered Callback/CallResult objects belong to their owners and stay.
        internal static void ClearQueue()
        {
            lock (s_sync)
            {
                s_pending.Clear();
            }
        }
    }
}
