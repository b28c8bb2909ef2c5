using System;
using System.Collections.Generic;

// Base of every GameEvent<T>: keeps the list of events so the race end can drop their Race subscriptions.
public abstract class BaseGameEvent
{
    private static readonly List<WeakReference<BaseGameEvent>> m_all = new List<WeakReference<BaseGameEvent>>();

    protected BaseGameEvent()
    {
        lock (m_all)
        {
            m_all.Add(new WeakReference<BaseGameEvent>(this));
        }
    }

    protected abstract void RemoveSubscriptions(GameEventFlag flag);

    public static void RemoveAllSubscriptions(GameEventFlag flag)
    {
        List<BaseGameEvent> events = new List<BaseGameEvent>();
        lock (m_all)
        {
            m_all.RemoveAll(w =>
            {
                BaseGameEvent e;
                if (!w.TryGetTarget(out e))
                    return true;
                events.Add(e);
                return false;
            });
        }
        foreach (BaseGameEvent e in events)
            e.RemoveSubscriptions(flag);
    }
}

// A game-wide event with a payload. Handlers subscribe with a lifetime flag (Subscribe) or with += (Global);
// a sticky event also calls a late subscriber at once with the last payload raised.
public class GameEvent<T> : BaseGameEvent
{
    private struct Subscription
    {
        public GameEventHandler<T> handler;
        public GameEventFlag flag;
    }

    private readonly bool m_sticky;
    private readonly List<Subscription> m_subscriptions = new List<Subscription>();
    private bool m_raised;
    private T m_last;

    public GameEvent(bool sticky = false)
    {
        m_sticky = sticky;
    }

    public bool raised
    {
        get { return m_raised; }
    }

    public void Subscribe(GameEventFlag flag, GameEventHandler<T> handler)
    {
        if (handler == null)
            return;

        if (m_sticky && m_raised)
        {
            Invoke(handler, m_last);
            if (flag == GameEventFlag.OneCall)
                return;
        }
        m_subscriptions.Add(new Subscription { handler = handler, flag = flag });
    }

    public void Unsubscribe(GameEventHandler<T> handler)
    {
        int index = m_subscriptions.FindIndex(s => s.handler == handler);
        if (index >= 0)
            m_subscriptions.RemoveAt(index);
    }

    public void Raise(T e)
    {
        m_raised = true;
        m_last = e;

        // Handlers may subscribe or unsubscribe while being called: run over a copy.
        Subscription[] current = m_subscriptions.ToArray();
        m_subscriptions.RemoveAll(s => s.flag == GameEventFlag.OneCall);

        foreach (Subscription s in current)
            Invoke(s.handler, e);
    }

    // Forgets the last payload (a sticky event is not sticky until raised again).
    public void Reset()
    {
        m_raised = false;
        m_last = default(T);
    }

    private static void Invoke(GameEventHandler<T> handler, T e)
    {
        try
        {
            handler(e);
        }
        catch (Exception ex)
        {
            GameLog.Print(AlertLevel.Error, "GameEvents", typeof(T).Name + " handler failed: " + ex);
        }
    }

    protected override void RemoveSubscriptions(GameEventFlag flag)
    {
        m_subscriptions.RemoveAll(s => s.flag == flag);
    }

    public static GameEvent<T> operator +(GameEvent<T> gameEvent, GameEventHandler<T> handler)
    {
        gameEvent.Subscribe(GameEventFlag.Global, handler);
        return gameEvent;
    }

    public static GameEvent<T> operator -(GameEvent<T> gameEvent, GameEventHandler<T> handler)
    {
        gameEvent.Unsubscribe(handler);
        return gameEvent;
    }
}
