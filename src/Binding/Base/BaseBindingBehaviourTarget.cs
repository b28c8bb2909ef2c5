using System.Collections.Generic;
using Binding.Components;
using DI;
using UnityEngine;

namespace Binding.Base
{
    // The base of the screens: a context whose Property fields views bind to, with the shared top and bottom panels
    // and keyboard/gamepad navigation between its ElementNavigate controls (driven by NavigationInputModule).
    public class BaseBindingBehaviourTarget : BaseContext
    {
        [Dependency]
        protected GameManager m_gameManager;

        protected UITopPanelContext m_topPanelContext;
        protected UIBottomPanelContext m_bottomPanelContext;

        private readonly List<ElementNavigate> m_selectableControls = new List<ElementNavigate>();
        private GameObject m_selectedItem;
        private ElementNavigate m_selectedNavigate;

        public GameObject selectedItem
        {
            get { return m_selectedItem; }
            set
            {
                // one control selected at a time: selecting another deselects the previous one
                ElementNavigate previous = selectedNavigate;
                m_selectedItem = value;
                m_selectedNavigate = value != null ? value.GetComponent<ElementNavigate>() : null;
                if (previous != null && previous != m_selectedNavigate && previous.selected)
                    previous.Deselect(false);
            }
        }

        public GameObject hoveredItem { get; set; }

        // The screen's view state (which layout of the screen shows), set by the screen itself.
        public int state { get; set; }

        public ElementNavigate selectedNavigate
        {
            get { return m_selectedItem != null ? m_selectedNavigate : null; }
        }

        // Draw above the other contexts (last sibling under the canvas).
        public void BringForwardByDepth()
        {
            transform.SetAsLastSibling();
        }

        // ---- panels ----

        public void ShowTopPanel(ETopPanelState state, string title = null, params HeaderActionData[] actions)
        {
            m_topPanelContext = UITopPanelContext.Show(owner);
            if (m_topPanelContext != null)
                m_topPanelContext.ShowPanel(state, title, actions);
        }

        public void HideTopPanel()
        {
            ContextOwner contextOwner = owner;
            if (contextOwner != null && contextOwner.IsActive<UITopPanelContext>())
                contextOwner.Hide<UITopPanelContext>();
        }

        public void ShowBottomPanel(params ActionHintData[] actions)
        {
            ContextOwner contextOwner = owner;
            if (contextOwner != null)
                PrepareHintTemplate(contextOwner.Preload<UIBottomPanelContext>());
            m_bottomPanelContext = UIBottomPanelContext.Show(contextOwner, actions ?? new ActionHintData[0]);
        }

        public void HideBottomPanel()
        {
            ContextOwner contextOwner = owner;
            if (contextOwner != null && contextOwner.IsActive<UIBottomPanelContext>())
                contextOwner.Hide<UIBottomPanelContext>();
        }

        // The panels this screen shows keep their action hints working while the screen is a raycast blocker.
        public override bool IsTopOrBottomContext(BaseContext context)
        {
            return context != null && (context == m_topPanelContext || context == m_bottomPanelContext);
        }

        // The bottom panel copies its hints from the GameObject in prefabHint, which a prefab would give an
        // ActionElementBinding; with no prefab files the engine leaves an empty object there, so it gets one here.
        private static void PrepareHintTemplate(UIBottomPanelContext panel)
        {
            if (panel != null && panel.prefabHint != null && panel.prefabHint.GetComponent<ActionElementBinding>() == null)
                panel.prefabHint.AddComponent<ActionElementBinding>();
        }

        // ---- navigation ----

        public void RegisterSelectableControl(ElementNavigate control)
        {
            if (control != null && !m_selectableControls.Contains(control))
                m_selectableControls.Add(control);
        }

        public void UnregisterSelectableControl(ElementNavigate control)
        {
            m_selectableControls.Remove(control);
            if (control != null && m_selectedNavigate == control)
            {
                // the control stays selected itself: shown again, it selects itself again (ElementNavigate.OnEnable)
                m_selectedItem = null;
                m_selectedNavigate = null;
            }
        }

        // May NavigationInputModule move the selection of this context?
        public virtual bool IsAllowNavigation()
        {
            return m_selectableControls.Count > 0;
        }

        // Moves the selection to the neighbour in that direction; with nothing selected, selects the first control.
        public virtual void SelectionMove(NavigateDirection direction)
        {
            ElementNavigate current = selectedNavigate;
            if (current == null || !current.isActiveAndEnabled)
            {
                ElementNavigate first = FirstSelectableControl();
                if (first != null)
                    first.Select(true);
                return;
            }

            if (current.Move(direction) == current)
                OnFailedMoveSelection(direction);
        }

        public void SubmitCurrentSelected()
        {
            ElementNavigate current = selectedNavigate;
            if (current != null)
                current.Submit();
        }

        // The selection could not move that way (no neighbour): screens use it to switch pages.
        protected virtual void OnFailedMoveSelection(NavigateDirection direction)
        {
        }

        internal override void OnInputSuspended()
        {
            NavigationInputModule module = NavigationInputModule.existingInstance;
            if (module != null)
                module.UnregisterContext(this);
        }

        internal override void OnInputResumed()
        {
            NavigationInputModule.instance.RegisterContext(this);
        }

        private ElementNavigate FirstSelectableControl()
        {
            foreach (ElementNavigate control in m_selectableControls)
            {
                if (control != null && control.isActiveAndEnabled)
                    return control;
            }
            return null;
        }
    }
}
