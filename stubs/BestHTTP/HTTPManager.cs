// Stand-in for BestHTTP: HTTPManager (callbacks of requests and WebSockets are delivered on the Unity main thread).
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace BestHTTP
{
    // Network threads queue the callbacks; a hidden HTTPUpdateDelegator drains them every frame (or call OnUpdate).
    public static class HTTPManager
    {
        private static readonly ConcurrentQueue<Action> s_callbacks = new ConcurrentQueue<Action>();
        private static HTTPUpdateDelegator s_delegator;

        // Main thread: makes sure the delegator object exists (it is re-created after the scene/engine was reset).
        public static void Setup()
        {
            if (s_delegator != null)
                return;
            var go = new GameObject("HTTP Update Delegator");
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_delegator = go.AddComponent<HTTPUpdateDelegator>();
        }

        internal static void Enqueue(Action callback)
        {
            s_callbacks.Enqueue(callback);
        }

        public static void OnUpdate()
        {
            Action callback;
            while (s_callbacks.TryDequeue(out callback))
            {
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    public class HTTPUpdateDelegator : MonoBehaviour
    {
        private void Update()
        {
            HTTPManager.OnUpdate();
        }
    }
}
