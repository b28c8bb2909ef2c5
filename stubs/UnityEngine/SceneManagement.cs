// Stand-in for Unity engine: SceneManager (scene = a name; loading destroys non-persistent roots and raises sceneLoaded) and AsyncOperation.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private bool m_isDone;

        public bool isDone { get { return m_isDone; } }

        internal void Complete() { m_isDone = true; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal int m_handle;
        internal string m_name;

        public string name { get { return m_name; } }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_handle == rhs.m_handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_handle != rhs.m_handle; }
        public override bool Equals(object other) { return other is Scene s && s.m_handle == m_handle; }
        public override int GetHashCode() { return m_handle; }
    }

    // The build's scene list is not known: scenes are names.
    public static class SceneManager
    {
        private static Scene s_active = new Scene { m_handle = 1, m_name = "" };
        private static int s_nextHandle = 2;
        private static readonly List<Pending> s_pending = new List<Pending>();

        private sealed class Pending
        {
            public string name;
            public LoadSceneMode mode;
        }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return s_active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        // Like Unity, the load happens at the end of the current frame (or at the start of the next one when called between frames).
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            s_pending.Add(new Pending { name = sceneName, mode = mode });
        }

        internal static void ProcessPending()
        {
            if (s_pending.Count == 0) return;
            foreach (Pending p in s_pending.ToArray())
            {
                s_pending.Remove(p);
                Load(p.name, p.mode);
            }
        }

        private static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Engine.AllGameObjects())
                {
                    if (go.transform.parent == null && !go.m_dontDestroyOnLoad) Engine.DestroyNow(go);
                }
                s_active = new Scene { m_handle = s_nextHandle++, m_name = name };
            }
            Scene loaded = mode == LoadSceneMode.Single ? s_active : new Scene { m_handle = s_nextHandle++, m_name = name };
            if (sceneLoaded == null) return;
            // like Unity, a failing handler is logged and the others still run
            foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
            {
                try
                {
                    handler(loaded, mode);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void ResetState()
        {
            s_pending.Clear();
            s_active = new Scene { m_handle = 1, m_name = "" };
        }
    }
}
