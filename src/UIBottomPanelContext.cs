/*
 * Shows a row of input-action hints, each an ActionElementBinding instantiated from a prefab and
 * recycled through AEBPool. The pool first reuses any hint whose GameObject is inactive and only
 * then instantiates a new one. Clear calls Release on every pooled hint instead of destroying it.
 * Show takes the owner's active panel or adds one, clears it, adds one hint per ActionHintData and
 * brings the panel forward.
 */
using System;
using System.Collections.Generic;
using Binding;
using Binding.Components;
using UnityEngine;

public class AEBPool
{
    /// <summary>
    /// Holds every hint instantiated so far. Allocation reuses entries whose GameObject is
    /// inactive.
    /// </summary>
    List<ActionElementBinding> m_hints = new List<ActionElementBinding>(10);

    public ActionElementBinding AllocateNext(GameObject prefabHint, Transform hintsContainer)
    {
        for (var i = 0; i < m_hints.Count; i++)
        {
            var hint = m_hints[i];
            if (!hint.gameObject.activeSelf)
            {
                hint.gameObject.SetActive(true);
                return hint;
            }
        }

        // When no inactive hint exists, a new one is instantiated. If the prefab lacks
        // ActionElementBinding, the instance is not pooled and null is returned.
        var eleBinding = UnityEngine.Object.Instantiate(prefabHint, hintsContainer).GetComponent<ActionElementBinding>();
        if (eleBinding != null)
        {
            m_hints.Add(eleBinding);
            return eleBinding;
        }
        return null;
    }

    public void Clear()
    {
        foreach(var hint in m_hints)
        {
            hint.Release();
        }
    }

    public void ReleaseElement(ActionElementBinding hint)
    {
        hint.Release();
    }

    public ActionElementBinding GetElement(GameInput.ActionType typeAction)
    {
        // Inactive hints are ignored. Returns the first active hint for the action type, or null.
        return m_hints.Find(x => x.actionType == typeAction && x.gameObject.activeInHierarchy);
    }
}

public class UIBottomPanelContext : Binding.Base.BaseBindingBehaviourTarget
{
    AEBPool m_aebPool = new AEBPool();

    public GameObject prefabHint;

    [SerializeField]
    private Transform hintsContainer;

    public static UIBottomPanelContext Show(ContextOwner owner, ActionHintData[] actions)
    {
        if (owner == null)
        {
            UIUtils.LogNullReference("UIBottomPanelContext.Show", "owner");
            return null;
        }

        // Reusing the active instance keeps one panel per owner. Its old hints are cleared before
        // the new ones are added.
        var context = owner.IsActive<UIBottomPanelContext>() ? owner.Get<UIBottomPanelContext>() : owner.Add<UIBottomPanelContext>();

        if (context != null)
        {
            context.Clear();

            foreach (var action in actions)
            {
                context.AddElement(action.hint, action.type, action.action);
            }

            context.BringForwardByDepth();
        }

        return context;
    }

    private ActionElementBinding InstantiateHint(string hint, GameInput.ActionType actionType, Action action)
    {
        // Without a prefab no hint is created and null is returned.
        if (prefabHint == null)
        {
            return null;
        }

        var eleBinding = m_aebPool.AllocateNext(prefabHint, hintsContainer);
        if(eleBinding!=null)
        {
            eleBinding.SetData(hint, actionType, action);
        }

        return eleBinding;
    }

    public void Clear()
    {
        m_aebPool.Clear();
    }

    public void RemoveElement(ActionElementBinding hint)
    {
        m_aebPool.ReleaseElement(hint);
    }

    public ActionElementBinding AddElement(string hintText, GameInput.ActionType typeAction, Action action)
    {
        return InstantiateHint(hintText, typeAction, action);
    }

    public ActionElementBinding GetElement(GameInput.ActionType typeAction)
    {
        return m_aebPool.GetElement(typeAction);
    }
}
