/*
 * Routes input actions to hotkey handlers registered by UI contexts and by individual action
 * element bindings. Contexts are scanned by reflection for parameterless methods with hotkey
 * attributes, and their handlers are stored as nodes grouped per action type. A stack records
 * registration order, so the newest context is treated as the topmost. FixedUpdate polls each
 * action type, newest group first, and lets a group fire at most one handler per press or hold
 * repeat. A generation counter increases on every registration change so that iteration stops once
 * a handler alters the collections.
 */
using GameInput;
using System;
using Action = System.Action;
using System.Collections.Generic;
using System.Reflection;
using Binding.Components;
using UnityEngine;

public class HotkeyManager
{
    /// <summary>
    /// Describes one handler: repeat lets it fire while the button is held, and skipInputFX calls
    /// it directly instead of through the input manager's pressed effect.
    /// </summary>
    public class HotKeyAction
    {
        public Action actionEvent;
        public ActionType type;
        public string methodName;
        public bool skipInputFX;
        public bool repeat;

        public HotKeyAction(Action action, ActionType type, string methodName, bool skipInputFX, bool repeat)
        {
            this.actionEvent = action;
            this.type = type;
            this.methodName = methodName;
            this.skipInputFX = skipInputFX;
            this.repeat = repeat;
        }
    }

    /// <summary>
    /// Groups every registered node for one action type together with that type's repeat timing;
    /// nodes later in the list were registered more recently and are tried first.
    /// </summary>
    private class ActiveHotkey
    {
        public class Node
        {
            public BaseContext owner;
            public HotKeyAction hotKey;
            /// <summary>
            /// Set only for element-bound nodes; null marks a generic context hotkey.
            /// </summary>
            public ActionElementBinding elementOwner;

            public Node(BaseContext context, HotKeyAction hotKey, ActionElementBinding element = null)
            {
                this.owner = context;
                this.hotKey = hotKey;
                this.elementOwner = element;
            }

            public bool IsGenericHotkey()
            {
                return this.elementOwner == null;
            }

            public bool IsActionElementHotkey()
            {
                return this.elementOwner != null;
            }
        }
        
        public ActionType type;
        public List<Node> nodes = new List<Node>();
        /// <summary>
        /// Unscaled time after which the next action may fire; m_delay is the interval last used to
        /// compute it.
        /// </summary>
        public float m_nextActionTime;
        public float m_delay;

        public ActiveHotkey(ActionType type)
        {
            this.type = type;
        }

        /// <summary>
        /// Fires a held action at a fixed MIN_DELAY pace and considers only repeat-enabled nodes.
        /// An element node that passes the blocker and enabled checks is clicked without effect and
        /// ends the search; otherwise the newest eligible generic node is called. Returns true only
        /// when a generic handler ran.
        /// </summary>
        public bool CallActionHold(int generation)
        {
            if(Time.unscaledTime > m_nextActionTime)
            {
                // Records that the current collection generation has produced an action.
                m_lastActionCollectionGeneration = m_collectionGeneration;
                m_nextActionTime = Time.unscaledTime + MIN_DELAY;

                BaseContext top = m_ownerStack.Last();
                // The most recently registered context is treated as the top one.
                bool topIsBlocker = top != null && top.IsHotkeyBlocker();
                bool topIsRaycastBlocker = top != null && top.IsRaycastBlocker();

                Node genericEvent = null;
                
                for(int i = nodes.Count - 1; i >= 0; i--)
                {
                    Node node = nodes[i];

                    if(node.hotKey.repeat == false)
                        continue;

                    if(node.IsActionElementHotkey())
                    {
                        // Under a raycast-blocking top, elements are accepted only from the top
                        // context or from contexts it reports as its top or bottom.
                        if(topIsRaycastBlocker && !IsActionElementEnabled(top, node.owner))
                            continue;

                        if(!node.elementOwner.isActiveAndEnabled)
                            continue;

                        node.elementOwner.OnClickNoEffect();
                        break;
                    }
                    else if(genericEvent == null)
                    {
                        // A hotkey-blocking top silences the generic hotkeys of every other
                        // context.
                        if(topIsBlocker && node.owner != top)
                            continue;

                        if(node.owner == null || !node.owner.IsHotkeysEnabled())
                            continue;

                        genericEvent = node;
                    }

                    // Stops scanning if the collections changed after polling began, since the
                    // node list may no longer match.
                    if(generation != m_collectionGeneration)
                        break;
                }

                if(genericEvent != null)
                {
                    genericEvent.hotKey.actionEvent.SafeCall();
                    return true;
                }
            }

            return false;
        }

        public bool CallAction(bool buttonPressed, int generation)
        {
            if(m_lastActionCollectionGeneration != m_collectionGeneration && !buttonPressed)
                return false;

            bool pressed = false;
            Node genericEvent = null;

            if(buttonPressed || Time.unscaledTime > m_nextActionTime)
            {
                m_lastActionCollectionGeneration = m_collectionGeneration;
                // A press resets the interval to ACTION_DELAY; each later repeat shrinks it by
                // REPEAT_FACTOR down to MIN_DELAY, e.g. 0.3, 0.225, 0.169, 0.127, 0.095, then
                // 0.08.
                if(buttonPressed)
                    m_delay = ACTION_DELAY;
                else
                {
                    m_delay *= REPEAT_FACTOR;
                    if(m_delay < MIN_DELAY)
                        m_delay = MIN_DELAY;
                }

                m_nextActionTime = Time.unscaledTime + m_delay;

                BaseContext top = m_ownerStack.Last();
                bool topIsBlocker = top != null && top.IsHotkeyBlocker();
                bool topIsRaycastBlocker = top != null && top.IsRaycastBlocker();

                for(int i = nodes.Count - 1; i >= 0; i--)
                {
                    Node node = nodes[i];

                    // An enabled element node wins outright: it is clicked, and no generic handler
                    // in this group is called.
                    if(node.IsActionElementHotkey())
                    {
                        if(topIsRaycastBlocker && !IsActionElementEnabled(top, node.owner))
                            continue;

                        if(!node.elementOwner.isActiveAndEnabled)
                            continue;

                        node.elementOwner.OnClick();
                        pressed = true;
                        break;
                    }
                    else if(genericEvent == null)
                    {
                        if(node.IsGenericHotkey())
                        {
                            if(topIsBlocker && node.owner != top)
                                continue;

                            if(node.owner == null || !node.owner.IsHotkeysEnabled())
                                continue;

                            genericEvent = node;
                        }
                    }

                    if(generation != m_collectionGeneration)
                        break;
                }

                // The newest eligible generic node runs either through the input manager's pressed
                // effect or directly when skipInputFX is set.
                if(pressed == false && genericEvent != null)
                {
                    if(genericEvent.hotKey.skipInputFX == false)
                    {
                        GameInput.InputManager.instance.PlayHotkeyPressedEffect(this.type, genericEvent.hotKey.actionEvent);
                    }
                    else
                    {
                        genericEvent.hotKey.actionEvent.SafeCall();
                    }

                    pressed = true;
                }
            }

            return pressed;
        }

        private static bool IsActionElementEnabled(BaseContext top, BaseContext context)
        {
            if(top != null)
            {
                if(top == context)
                    return true;

                return top.IsTopOrBottomContext(context);
            }

            return false;
        }
    }

    /// <summary>
    /// Action-type groups in creation order; FixedUpdate walks them from the end.
    /// </summary>
    private static List<ActiveHotkey> m_activeHotkeys = new List<ActiveHotkey>();
    /// <summary>
    /// Registered contexts in registration order; the last entry is treated as the top.
    /// </summary>
    private static List<BaseContext> m_ownerStack = new List<BaseContext>();
    /// <summary>
    /// Weak reference to the last unregistered context, so a repeated unregister of the same owner
    /// is skipped without keeping that owner alive.
    /// </summary>
    private static WeakReference lastRemoved = null;

    /// <summary>
    /// Increases on every registration change; loops compare it with the value captured at their
    /// start to detect changes made by handlers.
    /// </summary>
    private static int m_collectionGeneration = 0;
    private static int m_lastActionCollectionGeneration = -1;
    /// <summary>
    /// Groups dropped for becoming empty since the last poll; IsHokeyRegistered still reports their
    /// types until FixedUpdate clears this list.
    /// </summary>
    private static List<ActiveHotkey> m_deadList = new List<ActiveHotkey>();

    private static GameInput.InputManager m_inputManager;
    public const float ACTION_DELAY = 0.3f;
    public const float REPEAT_FACTOR = 0.75f;
    public const float MIN_DELAY = 0.08f;
    /// <summary>
    /// Unscaled time before which polling is skipped; Sleep pushes it forward.
    /// </summary>
    private static float m_wakeupTime = 0;

    public static void Sleep(float time = 0.1f)
    {
        m_wakeupTime = Time.unscaledTime + time;
    }

    public static bool IsSleeping()
    {
        return Time.unscaledTime < m_wakeupTime;
    }

    public static void FixedUpdate()
    {
        // Polling pauses while sleeping, until the input manager exists, and while a text input
        // has focus.
        if(Time.unscaledTime < m_wakeupTime)
            return;

        if(m_inputManager == null)
            m_inputManager = GameInput.InputManager.instance;

        if(m_inputManager == null)
            return;

        if(UIUtils.InputHasFocus())
            return;

        m_deadList.Clear();

        // Refers to the live list rather than a copy; the generation check below ends the loop
        // once a handler changes it.
        var hotkeysCopy = m_activeHotkeys;
        int generation = m_collectionGeneration;

        for(int i = hotkeysCopy.Count - 1; i >= 0; i--)
        {
            var key = hotkeysCopy[i];
            if(key == null)
                continue;

            bool buttonPressed = m_inputManager.IsActionPressed(key.type);

            // At most one action type fires per poll: the loop stops after a press or hold handler
            // fires, or when the collections changed. A press is tried first, and hold is tried
            // only if the press did nothing.
            if((buttonPressed && key.CallAction(buttonPressed, generation) || m_inputManager.IsActionHold(key.type) && key.CallActionHold(generation)) || generation != m_collectionGeneration)
                break;
        }
    }

    public static void CollectHotkeys(BaseContext context, List<HotKeyAction> hotKeys, ref bool isHotkeyBlocker, ref bool isRaycastBlocker)
    {
        Type type = context.GetType();

        hotKeys.Clear();
        
        // Only parameterless instance methods qualify; each hotkey attribute on a method yields
        // its own action bound to this context, so one method can serve several action types.
        foreach(var method in type.GetCachedMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
        {
            if(method.GetParameters().Length != 0)
                continue;

            foreach(var attribute in GameHotkeyAttribute.GetAttributes(method))
            {
                HotKeyAction hotkey = new HotKeyAction((Action)Delegate.CreateDelegate(typeof(Action), context, method),
                    attribute.actionType, method.Name, attribute.skipInputFX, attribute.repeat);
                hotKeys.Add(hotkey);
            }
        }

        // Blocker flags come from the first matching attribute declared on the type itself, not
        // from inherited ones; without the attribute the caller's values are left unchanged.
        if(type.IsDefined(typeof(GameHotkeyBlockerAttribute), false))
        {
            var attributes = type.GetCustomAttributes(typeof(GameHotkeyBlockerAttribute), false) as GameHotkeyBlockerAttribute[];
            if(attributes.Length > 0)
            {
                isHotkeyBlocker = attributes[0].isBlocker;
            }
        }

        if(type.IsDefined(typeof(RaycastBlockerAttribute), false))
        {
            var attributes = type.GetCustomAttributes(typeof(RaycastBlockerAttribute), false) as RaycastBlockerAttribute[];
            if(attributes != null && attributes.Length > 0)
            {   
                isRaycastBlocker = attributes[0].isBlocker;
            }
        }
    }

    public static void RegisterHotkeys(BaseContext owner, List<HotKeyAction> hotkeys)
    {
        // A context with no hotkeys that blocks nothing is not registered, so it never becomes the
        // top of the stack.
        if(hotkeys.Count == 0 && !owner.IsHotkeyBlocker() && !owner.IsRaycastBlocker())
            return;

        // Unregistering first moves a re-registered owner to the top and avoids duplicate nodes;
        // lastRemoved is then cleared so that a later unregister of this owner is not skipped.
        UnregisterHotkeys(owner);
        lastRemoved = null;

        m_ownerStack.Add(owner);

        foreach(var hk in hotkeys)
            GetOrCreateActiveHotkey(hk.type).nodes.Add(new ActiveHotkey.Node(owner, hk));

        m_collectionGeneration++;
    }

    public static void UnregisterHotkeys(BaseContext owner)
    {
        if(lastRemoved != null && lastRemoved.Target == owner)
            return;

        lastRemoved = new WeakReference(owner);

        m_ownerStack.Remove(owner);

        // Only generic nodes are removed; this context's element nodes stay until each element
        // unregisters itself.
        foreach(var h in m_activeHotkeys)
            h.nodes.RemoveAll((n) => { return n.IsGenericHotkey() && n.owner == owner; });

        RemoveEmptyHotkeys();

        m_collectionGeneration++;
    }

    private static void RemoveEmptyHotkeys()
    {
        // Empty groups are dropped from the active list but kept in m_deadList until the next
        // poll.
        m_activeHotkeys.RemoveAll((a) => { if(a.nodes.Count == 0) { m_deadList.Add(a); return true; } return false; });
    }

    public static void RegisterHotkey(ActionElementBinding element)
    {
        // The element is filed under its parent context, which decides whether it passes the
        // raycast blocker check.
        BaseContext owner = element.GetParentBaseContext();
        ActiveHotkey hotkey = GetOrCreateActiveHotkey(element.actionType);
        var hk = element.GetHotkey();
        var node = new ActiveHotkey.Node(owner, hk, element);
        hotkey.nodes.Add(node);
        m_collectionGeneration++;
    }

    public static void UnregisterHotkey(ActionElementBinding element)
    {
        foreach(var hotkey in m_activeHotkeys)
            hotkey.nodes.RemoveAll((n) => { return n.elementOwner == element; });

        RemoveEmptyHotkeys();
        m_collectionGeneration++;
    }

    public static bool IsHokeyRegistered(ActionType type)
    {
        // Types whose last node was removed since the last poll still count as registered.
        if(m_deadList.Find((a) => { return a.type == type; }) != null)
            return true;

        return m_activeHotkeys.Find((a) => { return a.type == type; }) != null;
    }

    static private ActiveHotkey GetOrCreateActiveHotkey(ActionType type)
    {
        // Keeps at most one group per action type; a new group is appended, so FixedUpdate polls
        // it first.
        ActiveHotkey activeHotkey = m_activeHotkeys.Find((a) => { return a.type == type; });
        if(activeHotkey == null)
        {
            activeHotkey = new ActiveHotkey(type);
            m_activeHotkeys.Add(activeHotkey);
        }

        return activeHotkey;
    }
}
