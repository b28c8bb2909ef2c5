using System;
using System.Collections.Generic;
using System.Reflection;
using Binding.Base;
using DI;
using UnityEngine;

// A screen (or part of one): a GameObject with this component under the canvas "Contexts", shown and hidden by a
// ContextOwner. The owner makes the object active and fills [Dependency]/[ContextDependency] fields before
// OnActivate, and calls OnDeactivate before it deactivates the object. While shown, the context's [GameHotkey]
// methods are registered with HotkeyManager. Subclasses declare their own Awake/OnEnable/Update freely: this base
// relies on no Unity message except OnDestroy.
public class BaseContext : MonoBehaviour
{
    private static readonly Dictionary<Type, FieldInfo[]> s_contextDependencyFields = new Dictionary<Type, FieldInfo[]>();
    private static readonly Dictionary<Type, FieldInfo[]> s_propertyFields = new Dictionary<Type, FieldInfo[]>();

    private ContextOwner m_owner;
    private bool m_isActive;
    private bool m_propertiesNamed;
    private List<HotkeyManager.HotKeyAction> m_hotkeys;
    private bool m_isHotkeyBlocker;
    private bool m_isRaycastBlocker;

    public event Action<BaseContext> onActiveChanged;

    // The owner that shows this context; a part of a screen (list row, sub-panel) answers its screen's owner.
    public ContextOwner owner
    {
        get
        {
            if (m_owner != null)
                return m_owner;

            BaseContext parent = GetParentContext();
            return parent != null ? parent.owner : null;
        }
    }

    public bool isActive
    {
        get { return m_isActive; }
    }

    public void Hide()
    {
        if (m_owner != null)
            m_owner.Hide(this);
        else if (gameObject.activeSelf)
            gameObject.SetActive(false);
    }

    public bool IsHotkeyBlocker()
    {
        CollectHotkeys();
        return m_isHotkeyBlocker;
    }

    public bool IsRaycastBlocker()
    {
        CollectHotkeys();
        return m_isRaycastBlocker;
    }

    public virtual bool IsHotkeysEnabled()
    {
        return m_isActive;
    }

    // While this context is the top raycast blocker, may the action hints of that context still work?
    public virtual bool IsTopOrBottomContext(BaseContext context)
    {
        return false;
    }

    protected virtual void OnActivate()
    {
    }

    protected virtual void OnDeactivate()
    {
    }

    // Escape pressed while this context is shown; true when it handled (consumed) it.
    protected virtual bool OnEscape()
    {
        return false;
    }

    protected virtual void OnDestroy()
    {
        HotkeyManager.UnregisterHotkeys(this);
        OnInputSuspended();
        m_isActive = false;
        if (m_owner != null)
            m_owner.Forget(this);
    }

    // ---- called by ContextOwner ----

    // Before the object is activated: owner and injected fields.
    internal void PrepareShow(ContextOwner contextOwner)
    {
        m_owner = contextOwner;
        DependencyInjector.MakeDependenciesInjected(this);
        InjectContextDependencies();
        NameProperties();
    }

    // After the object is activated.
    internal void ActivateByOwner()
    {
        m_isActive = true;
        ResumeInput();
        try
        {
            OnActivate();
        }
        finally
        {
            onActiveChanged?.Invoke(this);
        }
    }

    // Before the object is deactivated.
    internal void DeactivateByOwner()
    {
        if (!m_isActive)
            return;

        m_isActive = false;
        try
        {
            OnDeactivate();
        }
        finally
        {
            SuspendInput();
            onActiveChanged?.Invoke(this);
        }
    }

    // Another owner takes a shown context over (a state entered later shows it too).
    internal void SetOwner(ContextOwner contextOwner)
    {
        m_owner = contextOwner;
    }

    internal ContextOwner ownerOrNull
    {
        get { return m_owner; }
    }

    internal bool HandleEscape()
    {
        return OnEscape();
    }

    // Hotkeys and navigation of a shown context stop while its state is paused under a popup state, and come back.
    internal void SuspendInput()
    {
        HotkeyManager.UnregisterHotkeys(this);
        OnInputSuspended();
    }

    internal void ResumeInput()
    {
        if (!m_isActive)
            return;

        CollectHotkeys();
        HotkeyManager.RegisterHotkeys(this, m_hotkeys);
        OnInputResumed();
    }

    internal virtual void OnInputSuspended()
    {
    }

    internal virtual void OnInputResumed()
    {
    }

    // ---- internals ----

    private void CollectHotkeys()
    {
        if (m_hotkeys != null)
            return;

        m_hotkeys = new List<HotkeyManager.HotKeyAction>();
        HotkeyManager.CollectHotkeys(this, m_hotkeys, ref m_isHotkeyBlocker, ref m_isRaycastBlocker);

        // HotkeyManager reads the attributes of the class itself only. A modal subclass that re-declares just
        // [GameHotkeyBlocker] (the wait and info dialogs) still covers the screen as its base declared: without this
        // the hints of the screen under it would take its keys (B, A) away from it.
        if (m_isHotkeyBlocker && !GetType().IsDefined(typeof(RaycastBlockerAttribute), false))
        {
            for (Type t = GetType().BaseType; t != null && t != typeof(BaseContext); t = t.BaseType)
            {
                RaycastBlockerAttribute[] declared = (RaycastBlockerAttribute[])t.GetCustomAttributes(typeof(RaycastBlockerAttribute), false);
                if (declared.Length > 0)
                {
                    m_isRaycastBlocker = declared[0].isBlocker;
                    break;
                }
            }
        }
    }

    private BaseContext GetParentContext()
    {
        return transform.parent != null ? transform.parent.GetComponentInParent<BaseContext>(true) : null;
    }

    private void InjectContextDependencies()
    {
        foreach (FieldInfo field in DependencyInjector.GetFields(GetType(), s_contextDependencyFields, f => f.IsDefined(typeof(ContextDependencyAttribute), true)))
            field.SetValue(this, DependencyInjector.Resolve(field.FieldType));
    }

    // Gives every Property field its field name (Property.instanceName), once.
    private void NameProperties()
    {
        if (m_propertiesNamed)
            return;

        m_propertiesNamed = true;
        foreach (FieldInfo field in DependencyInjector.GetFields(GetType(), s_propertyFields, f => typeof(INamedProperty).IsAssignableFrom(f.FieldType)))
        {
            INamedProperty property = field.GetValue(this) as INamedProperty;
            if (property != null && string.IsNullOrEmpty(property.instanceName))
                property.instanceName = field.Name;
        }
    }
}
