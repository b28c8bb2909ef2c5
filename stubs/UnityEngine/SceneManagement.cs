// Stand-in for Unity engine: SceneManager (scene = a name; loading destroys non-persistent roots and raises sceneLoaded) and AsyncOperation.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private bool m_isDone;
        private float m_progress;
        private bool m_allowSceneActivation = true;
        private Action<AsyncOperation> m_completed;

        public bool isDone { get { return m_isDone; } }
        public float progress { get { return m_progress; } }

        public bool allowSceneActivation
        {
            get { return m_allowSceneActivation; }
            set { m_allowSceneActivation = value; }
        }

        internal void SetProgress(float progress) { m_progress = progress; }

        internal void Complete()
        {
            if (m_isDone) return;
            m_progress = 1f;
            m_isDone = true;
            Action<AsyncOperation> handler = m_completed;
            m_completed = null;
            if (handler != null) handler(this);
        }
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
        internal int m_buildIndex;

        public string name { get { return m_name; } }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_handle == rhs.m_handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_handle != rhs.m_handle; }
        public override bool Equals(object other) { return other is Scene s && s.m_handle == m_handle; }
        public override int GetHashCode() { return m_handle; }
    }

    // The build's scene list is not known: scenes are names; build indices are handed out on first use.
    public static class SceneManager
    {
        private static readonly Scene s_dontDestroyScene = new Scene { m_handle = -1, m_name = "DontDestroyOnLoad", m_buildIndex = -1 };
        private static Scene s_active = new Scene { m_handle = 1, m_name = "", m_buildIndex = 0 };
        private static int s_nextHandle = 2;
        private static readonly List<string> s_buildScenes = new List<string>();
        private static readonly List<Pending> s_pending = new List<Pending>();

        private sealed class Pending
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation operation;
            public int requestedFrame;
        }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return s_active; }

        internal static Scene SceneOf(GameObject go)
        {
            Transform root = go.transform.root;
            return root.gameObject.m_dontDestroyOnLoad ? s_dontDestroyScene : s_active;
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        // Like Unity, the load happens at the end of the current frame (or at the start of the next one when called between frames).
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            s_pending.Add(new Pending { name = sceneName, mode = mode, requestedFrame = -1 });
        }

        private static int IndexOf(string name)
        {
            int index = s_buildScenes.IndexOf(name);
            if (index < 0)
            {
                s_buildScenes.Add(name);
                index = s_buildScenes.Count - 1;
            }
            return index;
        }

        internal static void ProcessPending()
        {
            if (s_pending.Count == 0) return;
            foreach (Pending p in s_pending.ToArray())
            {
                if (p.operation != null)
                {
                    // async loads complete on the frame after the request, and only once activation is allowed
                    if (p.requestedFrame >= Time.frameCount) continue;
                    if (!p.operation.allowSceneActivation)
                    {
                        p.operation.SetProgress(0.9f);
                        continue;
                    }
                }
                s_pending.Remove(p);
                Load(p.name, p.mode);
                if (p.operation != null) p.operation.Complete();
            }
        }

        private static void Load(string name, LoadSceneMode mode)
        {
            Scene previous = s_active;
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Engine.AllGameObjects())
                {
                    if (go.transform.parent == null && !go.m_dontDestroyOnLoad) Engine.DestroyNow(go);
                }
                s_active = new Scene { m_handle = s_nextHandle++, m_name = name, m_buildIndex = IndexOf(name) };
                Time.OnLevelLoaded();
            }
            Scene loaded = mode == LoadSceneMode.Single ? s_active : new Scene { m_handle = s_nextHandle++, m_name = name, m_buildIndex = IndexOf(name) };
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
            s_active = new Scene { m_handle = 1, m_name = "", m_buildIndex = 0 };
        }
    }
}
