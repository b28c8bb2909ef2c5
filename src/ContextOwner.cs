using System;
using System.Collections.Generic;
using System.Reflection;
using Binding.Components;
using Binding.Elements;
using UnityEngine;

// Shows and hides the screens (contexts) of a game state. A context is a GameObject under the canvas "Contexts"
// node holding the context component: found there if the scene placed it, else created on first use, and kept
// inactive while hidden. Push stacks a context on top (pages, dialogs); Add shows an overlay beside the stack
// (panels, background); HideStackAndPush hides everything shown and brings it back when the pushed page hides.
public class ContextOwner
{
    private class Shown
    {
        public BaseContext context;
        public bool stacked;
    }

    private class HiddenStack
    {
        public BaseContext page;
        public List<Shown> hidden;
    }

    private readonly Transform m_root;
    private readonly List<BaseContext> m_contexts = new List<BaseContext>();
    private readonly List<BaseContext> m_created = new List<BaseContext>();
    private readonly List<Shown> m_shown = new List<Shown>();
    private readonly List<HiddenStack> m_hiddenStacks = new List<HiddenStack>();
    private BaseContext m_lastTop;
    // the first page pushed: where the state starts and Escape ends
    private BaseContext m_rootPage;

    // Raised when topContext changes; the argument is the previous top.
    public event Action<BaseContext> onTopContextChanged;

    public ContextOwner(Transform contextsRoot)
    {
        m_root = contextsRoot;
        Rescan();
    }

    // The top of the stack (the last pushed context still shown), else the last shown overlay.
    public BaseContext topContext
    {
        get
        {
            Prune();
            for (int i = m_shown.Count - 1; i >= 0; i--)
            {
                if (m_shown[i].stacked)
                    return m_shown[i].context;
            }
            return m_shown.Count > 0 ? m_shown[m_shown.Count - 1].context : null;
        }
    }

    public T Push<T>() where T : BaseContext
    {
        return (T)Push(typeof(T));
    }

    public BaseContext Push(Type type)
    {
        BaseContext page = GetOrCreate(type);
        if (m_rootPage == null)
            m_rootPage = page;
        return Show(page, true);
    }

    public T Add<T>() where T : BaseContext
    {
        return (T)Show(GetOrCreate(typeof(T)), false);
    }

    public BaseContext Add(Type type)
    {
        return Show(GetOrCreate(type), false);
    }

    // Hides everything shown (remembered), then pushes T; the hidden contexts come back when T hides.
    public T HideStackAndPush<T>() where T : BaseContext
    {
        BaseContext page = GetOrCreate(typeof(T));
        if (page == null)
            return null;

        Prune();
        List<Shown> hidden = new List<Shown>();
        foreach (Shown shown in m_shown)
        {
            if (shown.context != page)
                hidden.Add(shown);
        }

        foreach (Shown shown in hidden)
            m_shown.Remove(shown);
        for (int i = hidden.Count - 1; i >= 0; i--)
            Deactivate(hidden[i].context);

        RemoveFromHiddenStacks(page);
        HiddenStack record = m_hiddenStacks.Find(r => r.page == page);
        if (record == null)
            m_hiddenStacks.Add(new HiddenStack { page = page, hidden = hidden });
        else
            record.hidden.AddRange(hidden);

        T result = (T)Show(page, true);
        CheckTopChanged();
        return result;
    }

    // Creates the context if needed, without showing it.
    public T Preload<T>() where T : BaseContext
    {
        return (T)GetOrCreate(typeof(T));
    }

    // The context of that type (or a subclass) if it was ever created or placed; it may be hidden.
    public T Get<T>() where T : BaseContext
    {
        BaseContext context = Find(typeof(T), false);
        if (context == null)
        {
            Rescan();
            context = Find(typeof(T), false);
        }
        return (T)context;
    }

    public bool IsActive<T>() where T : BaseContext
    {
        Rescan();
        foreach (BaseContext context in m_contexts)
        {
            if (context != null && context.isActive && context is T)
                return true;
        }
        return false;
    }

    public void Hide<T>() where T : BaseContext
    {
        Prune();
        for (int i = m_shown.Count - 1; i >= 0; i--)
        {
            if (m_shown[i].context is T)
            {
                Hide(m_shown[i].context);
                return;
            }
        }

        // not shown by this owner: shown by another one, or waiting in a hidden stack
        foreach (BaseContext context in m_contexts.ToArray())
        {
            if (context is T)
                Hide(context);
        }
    }

    // Hides the top of the stack.
    public void Pop()
    {
        BaseContext top = topContext;
        if (top != null)
            Hide(top);
    }

    // Offers Escape to the shown contexts from the top down. A modal (hotkey blocker) context keeps it: its own cancel
    // key (Escape is also NavCancelBtnB) answers it, and the state must not go back or ask to quit as well.
    public bool HandleEscape()
    {
        Prune();
        Shown[] shown = m_shown.ToArray();
        for (int i = shown.Length - 1; i >= 0; i--)
        {
            BaseContext context = shown[i].context;
            if (context == null || !context.isActive)
                continue;

            if (context.HandleEscape())
                return true;

            if (context.IsHotkeyBlocker())
                return true;
        }
        return false;
    }

    // True when Escape has nothing left to go back to: no hidden stack and at most one page on the stack, the state's
    // first page (a page that replaced it, like the garage over the main menu, goes back to it with its own key).
    public bool IsEndContext()
    {
        Prune();
        if (m_hiddenStacks.Count > 0)
            return false;

        int pages = 0;
        BaseContext page = null;
        foreach (Shown shown in m_shown)
        {
            if (shown.stacked)
            {
                pages++;
                page = shown.context;
            }
        }
        return pages == 0 || pages == 1 && (m_rootPage == null || page == m_rootPage);
    }

    // Hides every context. On leaving the state (destroy) the contexts this owner created are destroyed as well;
    // before a level load they are only hidden.
    public void ClearAll(bool destroy)
    {
        m_hiddenStacks.Clear();
        m_rootPage = null;
        Prune();
        // from the top down; a context that shows another one while deactivating gets that one hidden too
        for (int guard = 0; m_shown.Count > 0 && guard < 1000; guard++)
        {
            BaseContext context = m_shown[m_shown.Count - 1].context;
            m_shown.RemoveAt(m_shown.Count - 1);
            Deactivate(context);
        }
        m_hiddenStacks.Clear();

        if (destroy)
        {
            foreach (BaseContext context in m_created.ToArray())
            {
                m_contexts.Remove(context);
                if (context == null || context.isActive)
                    continue;

                // detached first, so an owner made in the same frame does not find it under the root
                context.transform.SetParent(null, false);
                UnityEngine.Object.Destroy(context.gameObject);
            }
            m_created.Clear();
        }

        CheckTopChanged();
    }

    // The state is paused under a popup state: its contexts stay visible but stop taking input.
    public void HandlePause()
    {
        Prune();
        foreach (Shown shown in m_shown)
            shown.context.SuspendInput();
    }

    public void HandleResume()
    {
        Prune();
        foreach (Shown shown in m_shown.ToArray())
            shown.context.ResumeInput();
    }

    // ---- used by BaseContext ----

    internal void Hide(BaseContext context)
    {
        if (context == null)
            return;

        Shown shown = m_shown.Find(s => s.context == context);
        if (shown == null)
        {
            RemoveFromHiddenStacks(context);
            ContextOwner other = context.ownerOrNull;
            if (context.isActive && other != null && other != this)
                other.Hide(context);
            else if (context.isActive)
                Deactivate(context);
            return;
        }

        int index = m_shown.IndexOf(shown);
        m_shown.Remove(shown);
        try
        {
            Deactivate(context);
        }
        finally
        {
            RestoreStackHiddenBy(context, index);
            CheckTopChanged();
        }
    }

    internal void Forget(BaseContext context)
    {
        m_shown.RemoveAll(s => s.context == context);
        m_contexts.Remove(context);
        m_created.Remove(context);
        RemoveFromHiddenStacks(context);
        m_hiddenStacks.RemoveAll(r => r.page == context);
    }

    // ---- internals ----

    // insertAt: the place in the shown list (restoring a hidden stack under what was shown after its page).
    private BaseContext Show(BaseContext context, bool stacked, int insertAt = -1)
    {
        if (context == null)
            return null;

        Prune();
        Shown shown = m_shown.Find(s => s.context == context);
        if (shown != null)
        {
            // shown already: a push brings it to the top of the stack
            if (stacked)
            {
                m_shown.Remove(shown);
                shown.stacked = true;
                m_shown.Add(shown);
                context.transform.SetAsLastSibling();
                CheckTopChanged();
            }
            return context;
        }

        shown = new Shown { context = context, stacked = stacked };
        if (insertAt >= 0 && insertAt < m_shown.Count)
            m_shown.Insert(insertAt, shown);
        else
            m_shown.Add(shown);
        context.transform.SetAsLastSibling();

        if (context.isActive)
        {
            ContextOwner other = context.ownerOrNull;
            if (other != null && other != this)
                other.Release(context);
            context.SetOwner(this);
        }
        else
        {
            context.PrepareShow(this);
            context.gameObject.SetActive(true);
            try
            {
                context.ActivateByOwner();
            }
            finally
            {
                CheckTopChanged();
            }
            return context;
        }

        CheckTopChanged();
        return context;
    }

    // Another owner shows this context now.
    private void Release(BaseContext context)
    {
        m_shown.RemoveAll(s => s.context == context);
        CheckTopChanged();
    }

    private void Deactivate(BaseContext context)
    {
        if (context == null)
            return;

        try
        {
            context.DeactivateByOwner();
        }
        finally
        {
            if (context != null)
                context.gameObject.SetActive(false);
        }
    }

    // The hidden contexts come back where the page was: under what was shown after it (a dialog it opened).
    private void RestoreStackHiddenBy(BaseContext page, int index)
    {
        HiddenStack record = m_hiddenStacks.Find(r => r.page == page);
        if (record == null)
            return;

        m_hiddenStacks.Remove(record);
        index = Mathf.Min(index, m_shown.Count);
        bool under = index < m_shown.Count;
        foreach (Shown shown in record.hidden)
        {
            if (shown.context != null && !shown.context.isActive)
                Show(shown.context, shown.stacked, index++);
        }

        // the top stays the last to take hotkeys and navigation
        BaseContext top = topContext;
        if (under && top != null && !record.hidden.Exists(s => s.context == top))
            top.ResumeInput();
    }

    // A context hidden explicitly while it waits in a hidden stack does not come back; if it had hidden a stack
    // itself, that stack takes its place.
    private void RemoveFromHiddenStacks(BaseContext context)
    {
        HiddenStack own = m_hiddenStacks.Find(r => r.page == context);
        foreach (HiddenStack record in m_hiddenStacks)
        {
            int index = record.hidden.FindIndex(s => s.context == context);
            if (index < 0)
                continue;

            record.hidden.RemoveAt(index);
            if (own != null && own != record)
            {
                record.hidden.InsertRange(index, own.hidden);
                m_hiddenStacks.Remove(own);
            }
            return;
        }
    }

    private void CheckTopChanged()
    {
        BaseContext top = topContext;
        if (top == m_lastTop)
            return;

        BaseContext previous = m_lastTop;
        m_lastTop = top;
        onTopContextChanged?.Invoke(previous);
    }

    private void Prune()
    {
        m_shown.RemoveAll(s => s.context == null);
        m_contexts.RemoveAll(c => c == null);
    }

    private BaseContext GetOrCreate(Type type)
    {
        BaseContext context = Find(type, true);
        if (context == null)
        {
            Rescan();
            context = Find(type, true);
        }
        return context != null ? context : Create(type);
    }

    // The exact type first; unless exact, a subclass also answers.
    private BaseContext Find(Type type, bool exact)
    {
        Prune();
        foreach (BaseContext context in m_contexts)
        {
            if (context.GetType() == type)
                return context;
        }

        if (!exact)
        {
            foreach (BaseContext context in m_contexts)
            {
                if (type.IsInstanceOfType(context))
                    return context;
            }
        }
        return null;
    }

    // Contexts under the root: placed by the scene, or created by another owner on the same canvas.
    private void Rescan()
    {
        if (m_root == null)
            return;

        Prune();
        for (int i = 0; i < m_root.childCount; i++)
        {
            BaseContext context = m_root.GetChild(i).GetComponent<BaseContext>();
            if (context != null && !m_contexts.Contains(context))
                m_contexts.Add(context);
        }
    }

    private BaseContext Create(Type type)
    {
        if (!typeof(BaseContext).IsAssignableFrom(type) || type.IsAbstract)
        {
            Debug.LogError("ContextOwner: cannot create a context of type " + type.Name);
            return null;
        }

        GameObject go = new GameObject(type.Name, typeof(RectTransform));
        go.SetActive(false);
        if (m_root != null)
            go.transform.SetParent(m_root, false);

        BaseContext context = (BaseContext)go.AddComponent(type);
        CompletePrefab(context);
        PrefabRecipes.Apply(context);
        m_contexts.Add(context);
        m_created.Add(context);
        return context;
    }

    // What a screen prefab holds beyond the engine's rule: its container transforms, and the lists and hint
    // elements it references.
    private static void CompletePrefab(BaseContext context)
    {
        for (Type t = context.GetType(); t != null && t != typeof(BaseContext); t = t.BaseType)
        {
            foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!IsSerialized(field) || field.GetValue(context) as UnityEngine.Object != null)
                    continue;

                Type fieldType = field.FieldType;
                if (fieldType == typeof(Transform))
                {
                    field.SetValue(context, CreateChild(context, field.Name).transform);
                }
                else if (IsFrameworkView(fieldType) && !fieldType.IsAbstract)
                {
                    field.SetValue(context, CreateChild(context, field.Name).AddComponent(fieldType));
                }
            }
        }
    }

    private static bool IsSerialized(FieldInfo field)
    {
        if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
            return false;
        return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
    }

    private static bool IsFrameworkView(Type type)
    {
        if (typeof(ActionElementBinding).IsAssignableFrom(type) || typeof(BaseListElement).IsAssignableFrom(type))
            return true;

        foreach (Type implemented in type.GetInterfaces())
        {
            if (implemented.IsGenericType && implemented.GetGenericTypeDefinition() == typeof(IListView<>))
                return typeof(MonoBehaviour).IsAssignableFrom(type);
        }
        return false;
    }

    private static GameObject CreateChild(BaseContext context, string name)
    {
        GameObject child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(context.transform, false);
        return child;
    }
}
