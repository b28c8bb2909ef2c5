using System.Collections.Generic;
using Binding.Base;
using GameInput;
using UnityEngine;

// Moves the ElementNavigate selection of the current screen with the navigation actions (NavUp/Down/Left/Right,
// repeating while held). Shown contexts register themselves; the current one is the last registered that allows
// navigation, unless a modal (hotkey blocker) context registered above it. Disabling the component stops it.
public class NavigationInputModule : MonoBehaviour
{
    private const float REPEAT_DELAY = 0.4f;
    private const float REPEAT_INTERVAL = 0.12f;

    private static NavigationInputModule s_instance;

    private readonly List<BaseBindingBehaviourTarget> m_contexts = new List<BaseBindingBehaviourTarget>();
    private NavigateDirection m_heldDirection = NavigateDirection.None;
    private float m_nextRepeatTime;

    // The module placed in the scene; made on first use if there is none.
    public static NavigationInputModule instance
    {
        get
        {
            if (existingInstance == null)
                s_instance = new GameObject("NavigationInputModule").AddComponent<NavigationInputModule>();
            return s_instance;
        }
    }

    // The module if one exists, without making one (for unregistering while objects are torn down).
    internal static NavigationInputModule existingInstance
    {
        get
        {
            if (s_instance == null)
                s_instance = FindObjectOfType<NavigationInputModule>();
            return s_instance;
        }
    }

    public void RegisterContext(BaseBindingBehaviourTarget context)
    {
        if (context == null)
            return;

        m_contexts.Remove(context);
        m_contexts.Add(context);
    }

    public void UnregisterContext(BaseBindingBehaviourTarget context)
    {
        m_contexts.Remove(context);
    }

    // Presses the selected control of the current screen.
    public void Submit()
    {
        BaseBindingBehaviourTarget context = GetCurrentContext();
        if (context != null)
            context.SubmitCurrentSelected();
    }

    private void Awake()
    {
        if (s_instance == null)
            s_instance = this;
    }

    private void OnDestroy()
    {
        if (s_instance == this)
            s_instance = null;
    }

    private void Update()
    {
        InputManager input = InputManager.instance;
        if (input == null || HotkeyManager.IsSleeping() || UIUtils.InputHasFocus())
            return;

        NavigateDirection direction = ReadDirection(input);
        if (direction == NavigateDirection.None)
            return;

        BaseBindingBehaviourTarget context = GetCurrentContext();
        if (context != null)
            context.SelectionMove(direction);
    }

    private NavigateDirection ReadDirection(InputManager input)
    {
        for (NavigateDirection d = NavigateDirection.Left; d <= NavigateDirection.Down; d++)
        {
            if (input.IsActionPressed(ActionOf(d)))
            {
                m_heldDirection = d;
                m_nextRepeatTime = Time.unscaledTime + REPEAT_DELAY;
                return d;
            }
        }

        if (m_heldDirection == NavigateDirection.None)
            return NavigateDirection.None;

        if (!input.IsActionHold(ActionOf(m_heldDirection)))
        {
            m_heldDirection = NavigateDirection.None;
            return NavigateDirection.None;
        }

        if (Time.unscaledTime < m_nextRepeatTime)
            return NavigateDirection.None;

        m_nextRepeatTime = Time.unscaledTime + REPEAT_INTERVAL;
        return m_heldDirection;
    }

    private static ActionType ActionOf(NavigateDirection direction)
    {
        switch (direction)
        {
            case NavigateDirection.Left: return ActionType.NavLeft;
            case NavigateDirection.Up: return ActionType.NavUp;
            case NavigateDirection.Right: return ActionType.NavRight;
            default: return ActionType.NavDown;
        }
    }

    private BaseBindingBehaviourTarget GetCurrentContext()
    {
        m_contexts.RemoveAll(c => c == null);
        for (int i = m_contexts.Count - 1; i >= 0; i--)
        {
            BaseBindingBehaviourTarget context = m_contexts[i];
            if (!context.isActiveAndEnabled)
                continue;

            if (context.IsAllowNavigation())
                return context;

            if (context.IsHotkeyBlocker())
                return null;
        }
        return null;
    }
}
