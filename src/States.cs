using System;
using System.Collections.Generic;
using UnityEngine;

// The state machine. The states are components on the "States" object; State<T>() finds them whether entered or
// not. The stack holds the main state and the popups over it: Change switches the main state (exiting popups first),
// Push/Pop add and remove a popup. A switch asked for while another one runs (from OnEnter/OnExit) is done
// right after it.
public static class States
{
    private const string StatesObjectName = "States";

    private static readonly List<BaseState> m_stack = new List<BaseState>();
    private static readonly List<BaseState> m_known = new List<BaseState>();
    private static readonly Queue<Action> m_pending = new Queue<Action>();
    private static bool m_switching;
    private static StatesDriver m_driver;

    // A state was entered (main or popup); raised after its OnEnter.
    public static event Action<BaseState> onStateActivate;
    // A scene is about to be loaded: screens of the old scene are cleared.
    public static event Action onAboutToLoadLevel;

    // The top state (a popup when one is up).
    public static BaseState current
    {
        get
        {
            PruneDestroyed();
            return m_stack.Count > 0 ? m_stack[m_stack.Count - 1] : null;
        }
    }

    // The main state under any popup.
    public static BaseState mainCurrent
    {
        get
        {
            PruneDestroyed();
            return m_stack.Count > 0 ? m_stack[0] : null;
        }
    }

    public static T State<T>() where T : BaseState
    {
        return State(typeof(T)) as T;
    }

    public static BaseState State(Type type)
    {
        BaseState state = Find(type);
        if (state == null)
        {
            Rescan();
            state = Find(type);
        }
        return state;
    }

    public static void Change<T>() where T : BaseState
    {
        Change(typeof(T));
    }

    // Switches the main state. A popup state type is pushed instead.
    public static void Change(Type type)
    {
        BaseState next = State(type);
        if (next == null)
        {
            GameLog.Print(AlertLevel.Error, "States", "Change: no state " + type.Name + " on the States object");
            return;
        }
        if (next.isPopupState)
        {
            Push(type);
            return;
        }

        Run(() =>
        {
            while (m_stack.Count > 0)
            {
                BaseState top = m_stack[m_stack.Count - 1];
                m_stack.RemoveAt(m_stack.Count - 1);
                Exit(top);
            }
            Enter(next, null);
        });
    }

    public static void Push<T>() where T : BaseState
    {
        Push(typeof(T));
    }

    // Pushes a popup state over the current one, which gets OnPaused.
    public static void Push(Type type)
    {
        BaseState next = State(type);
        if (next == null)
        {
            GameLog.Print(AlertLevel.Error, "States", "Push: no state " + type.Name + " on the States object");
            return;
        }

        Run(() =>
        {
            if (m_stack.Contains(next))
                return;

            BaseState below = current;
            if (below != null)
                Call(below, "OnPaused", below.OnPaused);
            Enter(next, below);
        });
    }

    // Pops the top popup; the state under it gets OnResume.
    public static void Pop()
    {
        Run(() =>
        {
            if (m_stack.Count < 2)
            {
                GameLog.Print(AlertLevel.Warning, "States", "Pop: no popup state to pop");
                return;
            }

            BaseState top = m_stack[m_stack.Count - 1];
            m_stack.RemoveAt(m_stack.Count - 1);
            Exit(top);

            BaseState resumed = current;
            if (resumed != null)
                Call(resumed, "OnResume", resumed.OnResume);
        });
    }

    // Frees what the previous scene left (called after a level load).
    public static void ClearMemory()
    {
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }

    // Called by whoever loads a scene, before loading it.
    public static void AboutToLoadLevel()
    {
        if (onAboutToLoadLevel != null)
            onAboutToLoadLevel();
    }

    // Per frame (StatesDriver): the current state's OnUpdate.
    public static void Update()
    {
        BaseState state = current;
        if (state != null)
            Call(state, "OnUpdate", state.OnUpdate);
    }

    internal static void RegisterDriver(StatesDriver driver)
    {
        if (m_driver == null)
            m_driver = driver;
    }

    // Forgets every state and subscriber without calling them (a fresh scene in tests).
    public static void Reset()
    {
        m_stack.Clear();
        m_known.Clear();
        m_pending.Clear();
        m_switching = false;
        m_driver = null;
        onStateActivate = null;
        onAboutToLoadLevel = null;
    }

    private static void Enter(BaseState state, BaseState parent)
    {
        state.parent = parent;
        m_stack.Add(state);
        state.enabled = true;

        if (!state.m_initialized)
        {
            state.m_initialized = true;
            Call(state, "OnInit", state.OnInit);
        }
        Call(state, "OnEnter", state.OnEnter);

        GameLog.Print(AlertLevel.Notify, "States", "Entered " + state.GetType().Name + (parent != null ? " over " + parent.GetType().Name : string.Empty));

        if (onStateActivate != null)
            onStateActivate(state);
    }

    private static void Exit(BaseState state)
    {
        if (state == null)
            return;
        Call(state, "OnExit", state.OnExit);
        state.parent = null;
        state.enabled = false;
    }

    private static void Call(BaseState state, string what, Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            GameLog.Print(AlertLevel.Error, "States", state.GetType().Name + "." + what + " failed: " + e);
        }
    }

    private static void Run(Action action)
    {
        if (m_switching)
        {
            m_pending.Enqueue(action);
            return;
        }

        m_switching = true;
        try
        {
            action();
            while (m_pending.Count > 0)
                m_pending.Dequeue()();
        }
        finally
        {
            m_pending.Clear();
            m_switching = false;
        }
    }

    private static BaseState Find(Type type)
    {
        m_known.RemoveAll(s => s == null);
        foreach (BaseState state in m_known)
        {
            if (state.GetType() == type)
                return state;
        }
        foreach (BaseState state in m_known)
        {
            if (type.IsInstanceOfType(state))
                return state;
        }
        return null;
    }

    private static void Rescan()
    {
        foreach (BaseState state in UnityEngine.Object.FindObjectsOfType<BaseState>())
        {
            foreach (BaseState sibling in state.GetComponents<BaseState>())
                AddKnown(sibling);
        }

        GameObject root = GameObject.Find(StatesObjectName);
        if (root != null)
        {
            foreach (BaseState state in root.GetComponentsInChildren<BaseState>(true))
                AddKnown(state);
        }
    }

    private static void AddKnown(BaseState state)
    {
        if (state == null || m_known.Contains(state))
            return;

        m_known.Add(state);
        if (!m_stack.Contains(state))
            state.enabled = false;

        UnityEngine.Object.DontDestroyOnLoad(state.transform.root.gameObject);

        if (m_driver == null)
        {
            m_driver = UnityEngine.Object.FindObjectOfType<StatesDriver>();
            if (m_driver == null)
                m_driver = state.gameObject.AddComponent<StatesDriver>();
        }
    }

    private static void PruneDestroyed()
    {
        m_stack.RemoveAll(s => s == null);
    }
}
