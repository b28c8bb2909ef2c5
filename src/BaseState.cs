using UnityEngine;

// A game state: a component on the "States" object, switched by States. A state is enabled while it is in the
// state stack (main state plus popups) and disabled otherwise. OnInit runs once, before the first OnEnter.
public abstract class BaseState : MonoBehaviour
{
    internal bool m_initialized;

    // The state under this popup (null for a main state).
    public BaseState parent { get; internal set; }

    // A popup is pushed over the main state (which is paused, not exited) and popped back.
    public virtual bool isPopupState
    {
        get { return false; }
    }

    public virtual void OnInit()
    {
    }

    public virtual void OnEnter()
    {
    }

    public virtual void OnExit()
    {
    }

    // Another state was pushed on top of this one.
    public virtual void OnPaused()
    {
    }

    // The state on top of this one was popped.
    public virtual void OnResume()
    {
    }

    // Every frame while this state is the current (top) state.
    public virtual void OnUpdate()
    {
    }
}
