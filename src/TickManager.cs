using System;
using System.Collections.Generic;
using UnityEngine;

// Fixed-step ticks: registered actions run from this component's FixedUpdate, in UpdateOrder then registration
// order, before the other scripts' FixedUpdate (input is read before the hotkeys use it). The component is created
// on the first Register when the scene has none.
[DefaultExecutionOrder(-1000)]
public class TickManager : MonoBehaviour
{
    public enum UpdateOrder
    {
        INPUT = 0,
        PHYSICS,
        MISC
    }

    private class Tick
    {
        public Action action;
        public UpdateOrder order;
        public string name;
        public int index;
    }

    private static readonly List<Tick> m_ticks = new List<Tick>();
    private static int m_counter;
    private static TickManager m_instance;

    public static void Register(Action action, UpdateOrder order, string name)
    {
        if (action == null)
            return;

        EnsureInstance();
        Unregister(action);
        m_ticks.Add(new Tick { action = action, order = order, name = name, index = m_counter++ });
        m_ticks.Sort((a, b) => a.order != b.order ? a.order.CompareTo(b.order) : a.index.CompareTo(b.index));
    }

    public static void Unregister(Action action)
    {
        m_ticks.RemoveAll(t => t.action == action);
    }

    // Runs every registered action once.
    public static void TickAll()
    {
        foreach (Tick tick in m_ticks.ToArray())
        {
            if (!m_ticks.Contains(tick))
                continue;
            try
            {
                tick.action();
            }
            catch (Exception e)
            {
                GameLog.Print(AlertLevel.Error, "TickManager", "tick '" + tick.name + "' failed: " + e);
            }
        }
    }

    private static void EnsureInstance()
    {
        if (m_instance != null)
            return;

        m_instance = FindObjectOfType<TickManager>();
        if (m_instance == null)
        {
            GameObject go = new GameObject("TickManager");
            DontDestroyOnLoad(go);
            m_instance = go.AddComponent<TickManager>();
        }
    }

    private void Awake()
    {
        if (m_instance == null)
            m_instance = this;
    }

    private void FixedUpdate()
    {
        if (m_instance == this)
            TickAll();
    }

    private void OnDestroy()
    {
        if (m_instance == this)
            m_instance = null;
    }
}
