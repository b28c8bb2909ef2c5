// Stand-in for Unity engine: the player loop driver (not Unity API). Hosts and tests call Engine.Frame() and friends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        // Set by Application.Quit.
        public static bool quitRequested;

        // Which Component types a null serialized field gets a child object for (see PrefabFiller); callers may widen it.
        public static Func<Type, bool> prefabFieldFilter = PrefabFiller.DefaultFilter;

        internal static GameObject s_pendingOwner;
        internal static bool s_creatingAsset;

        private static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
        private static readonly List<Object> s_destroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<Object, double>> s_timedDestroy = new List<KeyValuePair<Object, double>>();
        private static readonly Dictionary<Type, TypeInfo> s_typeInfo = new Dictionary<Type, TypeInfo>();
        private static bool s_inFrame;
        private static bool s_orderDirty;
        private static bool s_runtimeInitialized;

        private sealed class TypeInfo
        {
            public MethodInfo update;
            public MethodInfo fixedUpdate;
            public MethodInfo lateUpdate;
            public int order;
        }

        public static bool inFrame { get { return s_inFrame; } }

        // ---- the loop ----

        public static void Frame()
        {
            if (s_inFrame) throw new InvalidOperationException("Engine.Frame() called from inside a frame");
            s_inFrame = true;
            try
            {
                if (!s_runtimeInitialized) RunRuntimeInitializers();
                Input.BeginFrame();
                Time.BeginFrame();
                SceneManager.ProcessPending();
                RunStarts();
                while (Time.NextFixedStep())
                {
                    Time.s_inFixedStep = true;
                    try
                    {
                        RunMessage(1);
                        Physics.Step(Time.fixedDeltaTime);
                        Coroutines.Resume(Coroutines.Wait.FixedUpdate);
                    }
                    finally
                    {
                        Time.s_inFixedStep = false;
                    }
                }
                RunStarts();
                RunMessage(0);
                Invokes.Run();
                Coroutines.Resume(Coroutines.Wait.NextFrame);
                DG.Tweening.TweenRunner.Update(Time.deltaTime, Time.unscaledDeltaTime);
                RunMessage(2);
                ClickGUIButton(null);   // the frame's GUI pass: OnGUI every frame, as in Unity
                Coroutines.Resume(Coroutines.Wait.EndOfFrame);
                ProcessDestroys();
                SceneManager.ProcessPending();
                Compact();
            }
            finally
            {
                s_inFrame = false;
            }
        }

        // [RuntimeInitializeOnLoadMethod] static methods run once per process, before the first frame.
        private static void RunRuntimeInitializers()
        {
            s_runtimeInitialized = true;
            List<MethodInfo> methods = new List<MethodInfo>();
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                string n = asm.GetName().Name ?? "";
                if (asm.IsDynamic || n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard" || n.StartsWith("xunit") || n == "Newtonsoft.Json") continue;
                foreach (Type t in Messages.TypesOf(asm))
                {
                    if (t == null) continue;
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0) methods.Add(m);
                    }
                }
            }
            foreach (MethodInfo m in methods) Messages.Call(null, m, null);
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        // Runs as many frames as fit in the given unscaled time (at least one for a positive time).
        public static void RunSeconds(float seconds)
        {
            int frames = (int)Math.Round(seconds / Time.fixedDeltaTime);
            if (frames < 1 && seconds > 0f) frames = 1;
            RunFrames(frames);
        }

        // Runs frames until the condition holds; false if it still does not after maxFrames.
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        // Destroys every object and clears loop, scene, time, input, prefs cache and tween state.
        public static void Reset()
        {
            if (s_inFrame) throw new InvalidOperationException("Engine.Reset() called from inside a frame");
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (!go.m_destroyed && go.m_transform.m_parent == null) DestroyNow(go);
            }
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (!go.m_destroyed) DestroyNow(go);
            }
            s_gameObjects.Clear();
            s_behaviours.Clear();
            s_pendingStart.Clear();
            s_destroyQueue.Clear();
            s_timedDestroy.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            DG.Tweening.TweenRunner.Clear();
            Physics.ResetState();
            Resources.ResetState();
            SceneManager.ResetState();
            PlayerPrefs.ResetState();
            Time.ResetState();
            Input.ResetState();
            Application.ResetState();
            Random.InitState(0);
            quitRequested = false;
        }

        public static void PressKey(KeyCode key) { Input.QueuePress(key); }
        public static void SetKey(KeyCode key, bool down) { Input.QueueSet(key, down); }
        public static void SetMouseButton(int button, bool down) { Input.QueueSet(KeyCode.Mouse0 + button, down); }
        public static Vector3 mousePosition { get { return Input.s_mousePosition; } set { Input.s_mousePosition = value; } }
        // Characters typed during the next frame (Input.inputString).
        public static void TypeText(string text) { Input.QueueText(text); }

        // The immediate-mode (OnGUI) buttons the last GUI pass drew, a disabled one with "(disabled)" after its label.
        public static IReadOnlyList<string> guiButtons { get { return GUI.s_drawn; } }

        // The player clicks the immediate-mode (OnGUI) button with that label: one more GUI pass over the active
        // behaviours (each frame runs one with no click), in which that button, if drawn and enabled, returns true.
        public static bool ClickGUIButton(string label)
        {
            GUI.s_click = label;
            GUI.s_drawn.Clear();
            try
            {
                foreach (MonoBehaviour mb in s_behaviours.ToArray())
                {
                    if (mb.m_destroyed || !mb.enabled || !mb.m_gameObject.activeInHierarchy) continue;
                    GUI.enabled = true;
                    Messages.SendTo(mb, "OnGUI", null);
                }
                return label != null && GUI.s_click == null;
            }
            finally
            {
                GUI.s_click = null;
                GUI.enabled = true;
            }
        }

        // Sends a message to every MonoBehaviour on an active object.
        internal static void Broadcast(string message, object arg)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb.m_destroyed || !mb.m_gameObject.activeInHierarchy) continue;
                Messages.SendTo(mb, message, arg);
            }
        }

        // ---- registry ----

        internal static void RegisterGameObject(GameObject go) { s_gameObjects.Add(go); }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            GameObject[] snapshot = s_gameObjects.ToArray();
            foreach (GameObject go in snapshot)
            {
                if (!go.m_destroyed) yield return go;
            }
        }

        internal static int RootSiblingIndex(Transform t)
        {
            int index = 0;
            foreach (GameObject go in s_gameObjects)
            {
                if (go.m_destroyed || go.m_transform.m_parent != null) continue;
                if (go.m_transform == t) return index;
                index++;
            }
            return 0;
        }

        internal static IEnumerable<Object> EnumerateObjects(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
            {
                foreach (GameObject go in AllGameObjects())
                {
                    if (includeInactive || go.activeInHierarchy) yield return go;
                }
                yield break;
            }
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
            {
                foreach (GameObject go in AllGameObjects())
                {
                    if (!includeInactive && !go.activeInHierarchy) continue;
                    foreach (Component c in go.m_components.ToArray())
                    {
                        if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
                    }
                }
            }
        }

        // ---- components and activation ----

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go == null || go.m_destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed.");
            if (type == null || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (type == typeof(Transform)) return go.m_transform;
            if (type == typeof(RectTransform)) return MakeRectTransform(go);
            if (type.IsAbstract || type.IsGenericTypeDefinition)
            {
                Debug.LogError("Cannot add component of abstract type " + type.Name);
                return null;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null)
            {
                Debug.LogWarning("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added.");
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                EnsureComponent(go, req.m_Type0);
                EnsureComponent(go, req.m_Type1);
            }

            Component component = CreateBare(go, type);
            if (component == null) return null;
            MonoBehaviour mb = component as MonoBehaviour;
            if (mb != null) PrefabFiller.Fill(mb);
            if (go.activeInHierarchy && !component.m_destroyed) AwakeAndEnable(component);
            return component;
        }

        // A component constructed and registered, no prefab filling, no Awake yet (for a clone, and the first step of AddComponent).
        internal static Component CreateBare(GameObject go, Type type)
        {
            Component component;
            GameObject previousOwner = s_pendingOwner;
            s_pendingOwner = go;
            try
            {
                component = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, go);
                return null;
            }
            finally
            {
                s_pendingOwner = previousOwner;
            }
            component.m_gameObject = go;
            go.m_components.Add(component);
            MonoBehaviour mb = component as MonoBehaviour;
            if (mb != null && !go.m_isAsset)
            {
                s_behaviours.Add(mb);
                s_orderDirty = true;
            }
            return component;
        }

        private static void EnsureComponent(GameObject go, Type type)
        {
            if (type == null || go.GetComponent(type) != null) return;
            if (type.IsAbstract) type = PrefabFiller.ConcreteFor(type);
            if (type != null) AddComponent(go, type);
        }

        private static RectTransform MakeRectTransform(GameObject go)
        {
            Transform old = go.m_transform;
            RectTransform rt = old as RectTransform;
            if (rt != null) return rt;
            rt = new RectTransform(go);
            rt.m_parent = old.m_parent;
            rt.m_localRotation = old.m_localRotation;
            rt.m_localScale = old.m_localScale;
            rt.SetLocalPosition(old.m_localPosition);
            foreach (Transform child in old.m_children)
            {
                child.m_parent = rt;
                rt.m_children.Add(child);
            }
            if (old.m_parent != null)
            {
                List<Transform> siblings = old.m_parent.m_children;
                siblings[siblings.IndexOf(old)] = rt;
            }
            go.m_components[go.m_components.IndexOf(old)] = rt;
            go.m_transform = rt;
            old.m_children.Clear();
            old.m_destroyed = true;
            return rt;
        }

        internal static void AwakeAndEnable(Component c)
        {
            if (c.m_gameObject.m_isAsset) return;
            Behaviour b = c as Behaviour;
            if (b != null)
            {
                if (!b.m_awoken)
                {
                    b.m_awoken = true;
                    if (b is MonoBehaviour) Messages.Invoke(b, "Awake");
                    if (b.m_destroyed) return;
                }
                UpdateEnabledState(b);
            }
            c.OnStandInActivationChanged();
        }

        // Delivers OnEnable/OnDisable when the effective enabled state changed.
        internal static void UpdateEnabledState(Behaviour b)
        {
            GameObject go = b.m_gameObject;
            bool should = b.m_awoken && b.m_enabled && !b.m_destroyed && !b.m_dying && go != null && !go.m_dying && !go.m_isAsset && go.activeInHierarchy;
            if (should == b.m_enabledInEffect) return;
            b.m_enabledInEffect = should;
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null) return;
            if (should)
            {
                Messages.Invoke(mb, "OnEnable");
                if (!mb.m_started && !mb.m_startQueued && !go.m_isAsset)
                {
                    mb.m_startQueued = true;
                    s_pendingStart.Add(mb);
                }
            }
            else
            {
                Messages.Invoke(mb, "OnDisable");
            }
        }

        internal static void OnHierarchyActivationChanged(GameObject go)
        {
            if (go.activeInHierarchy) ActivateTree(go);
            else DeactivateTree(go);
        }

        private static void ActivateTree(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (!c.m_destroyed) AwakeAndEnable(c);
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                if (child.m_gameObject.m_activeSelf && go.activeInHierarchy) ActivateTree(child.m_gameObject);
            }
        }

        private static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (c.m_destroyed) continue;
                Behaviour b = c as Behaviour;
                if (b != null) UpdateEnabledState(b);
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) Coroutines.StopAll(mb);
                c.OnStandInActivationChanged();
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                if (child.m_gameObject.m_activeSelf) DeactivateTree(child.m_gameObject);
            }
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (delay > 0f) s_timedDestroy.Add(new KeyValuePair<Object, double>(obj, Time.s_time + delay));
            else if (!s_destroyQueue.Contains(obj)) s_destroyQueue.Add(obj);
        }

        private static void ProcessDestroys()
        {
            for (int i = s_timedDestroy.Count - 1; i >= 0; i--)
            {
                if (s_timedDestroy[i].Value <= Time.s_time + 1e-5)
                {
                    s_destroyQueue.Add(s_timedDestroy[i].Key);
                    s_timedDestroy.RemoveAt(i);
                }
            }
            int guard = 0;
            while (s_destroyQueue.Count > 0 && guard++ < 100)
            {
                Object[] batch = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (Object obj in batch) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                DestroyComponent(c);
                return;
            }
            if (obj is ScriptableObject)
            {
                Messages.Invoke(obj, "OnDisable");
                Messages.Invoke(obj, "OnDestroy");
            }
            obj.m_destroyed = true;
        }

        private static void DestroyGameObject(GameObject root)
        {
            List<GameObject> tree = new List<GameObject>();
            Collect(root, tree);
            foreach (GameObject go in tree) go.m_dying = true;
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_components.ToArray())
                {
                    Behaviour b = c as Behaviour;
                    if (b != null) UpdateEnabledState(b);
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null)
                    {
                        Coroutines.StopAll(mb);
                        Invokes.Cancel(mb, null);
                    }
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_components.ToArray())
                {
                    if (c.m_destroyed) continue;
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.m_awoken) Messages.Invoke(mb, "OnDestroy");
                    c.OnStandInDestroyed();
                    c.m_destroyed = true;
                }
            }
            Transform parent = root.m_transform.m_parent;
            if (parent != null) parent.m_children.Remove(root.m_transform);
            foreach (GameObject go in tree) go.m_destroyed = true;
        }

        private static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.m_transform.m_children) Collect(child.m_gameObject, into);
        }

        private static void DestroyComponent(Component c)
        {
            if (c is Transform)
            {
                DestroyGameObject(c.m_gameObject);
                return;
            }
            c.m_dying = true;
            Behaviour b = c as Behaviour;
            if (b != null) UpdateEnabledState(b);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb, null);
                if (mb.m_awoken) Messages.Invoke(mb, "OnDestroy");
            }
            c.OnStandInDestroyed();
            c.m_destroyed = true;
            if (c.m_gameObject != null) c.m_gameObject.m_components.Remove(c);
        }

        private static void Compact()
        {
            s_gameObjects.RemoveAll(go => go.m_destroyed);
            s_behaviours.RemoveAll(mb => mb.m_destroyed);
        }

        // ---- per-frame messages ----

        private static void RunStarts()
        {
            while (s_pendingStart.Count > 0)
            {
                MonoBehaviour[] batch = Sorted(s_pendingStart.ToArray());
                bool progressed = false;
                foreach (MonoBehaviour mb in batch)
                {
                    if (mb.m_destroyed)
                    {
                        s_pendingStart.Remove(mb);
                        continue;
                    }
                    if (!mb.isActiveAndEnabled) continue;
                    s_pendingStart.Remove(mb);
                    mb.m_startQueued = false;
                    mb.m_started = true;
                    progressed = true;
                    Messages.Invoke(mb, "Start");
                }
                if (!progressed) break;
            }
        }

        // 0 Update, 1 FixedUpdate, 2 LateUpdate
        private static void RunMessage(int which)
        {
            if (s_orderDirty)
            {
                MonoBehaviour[] sorted = Sorted(s_behaviours.ToArray());
                s_behaviours.Clear();
                s_behaviours.AddRange(sorted);
                s_orderDirty = false;
            }
            MonoBehaviour[] snapshot = s_behaviours.ToArray();
            foreach (MonoBehaviour mb in snapshot)
            {
                if (mb.m_destroyed || !mb.m_started || !mb.m_enabledInEffect) continue;
                TypeInfo info = Info(mb.GetType());
                MethodInfo m = which == 0 ? info.update : which == 1 ? info.fixedUpdate : info.lateUpdate;
                if (m == null) continue;
                if (!mb.m_enabled || !mb.m_gameObject.activeInHierarchy) continue;
                Messages.Call(mb, m, null);
            }
        }

        private static MonoBehaviour[] Sorted(MonoBehaviour[] items)
        {
            bool any = false;
            foreach (MonoBehaviour mb in items)
            {
                if (Info(mb.GetType()).order != 0)
                {
                    any = true;
                    break;
                }
            }
            if (!any) return items;
            return items.OrderBy(mb => Info(mb.GetType()).order).ToArray();
        }

        private static TypeInfo Info(Type type)
        {
            TypeInfo info;
            if (s_typeInfo.TryGetValue(type, out info)) return info;
            info = new TypeInfo();
            info.update = Messages.FindParameterless(type, "Update");
            info.fixedUpdate = Messages.FindParameterless(type, "FixedUpdate");
            info.lateUpdate = Messages.FindParameterless(type, "LateUpdate");
            DefaultExecutionOrder order = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
            info.order = order != null ? order.order : 0;
            s_typeInfo[type] = info;
            return info;
        }
    }
}
