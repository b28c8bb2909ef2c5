/*
 * Top-level settings screen. It shows a title and hints, then at end of frame finds the child
 * buttons panel, makes itself the panel's owner, selects the first navigable button and listens
 * for top-context changes. When this screen is on top again the panel re-registers for navigation.
 * Back pops the owner stack.
 */
using System.Collections;
using UnityEngine;
using GameInput;

[GameHotkeyBlocker]
public class UISettingsContext : Binding.Base.BaseBindingBehaviourTarget {
    private UISettingsButtonsPanelContext m_settingsBtnsPanel;
    private ElementNavigate[] m_settingsNavigates;

    #region Overriden

    protected override void OnActivate() {
        base.OnActivate();

        BringForwardByDepth();

        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.screen_title_settings.Localized());

        ShowBottomPanel(
            new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = ActionType.NavCancelBtnB, action = NavigateCancel },
            new ActionHintData { hint = LocalizationKeys.nav_hint_select.Localized(), type = ActionType.NavSelectBtnA, action = OnSelect }
        );

        StartCoroutine(DeferredCall());
    }

    private void OnSelect() {
        if (m_settingsBtnsPanel != null) {
            m_settingsBtnsPanel.SubmitCurrentSelected();
        }
    }

    protected override void OnDeactivate() {
        HideTopPanel();
        HideBottomPanel();

        base.OnDeactivate();
    }
    #endregion

    private IEnumerator DeferredCall() {
        yield return new WaitForEndOfFrame();

        // Setup runs only until a panel is found. Later activations skip it, including the event
        // subscription, and are retried only while no panel exists.
        if (m_settingsBtnsPanel == null) {
            m_settingsBtnsPanel = GetComponentInChildren<UISettingsButtonsPanelContext>();

            if (m_settingsBtnsPanel) {
                m_settingsBtnsPanel.SetOwner(this);
            }

            // Called even when no panel was found; SelectFirstElement returns early in that case.
            SelectFirstElement(m_settingsBtnsPanel);

            owner.onTopContextChanged -= CheckTopContext;
            owner.onTopContextChanged += CheckTopContext;
        }
    }

    private void SelectFirstElement(BaseContext context) {
        if (!context) {
            return;
        }

        if (m_settingsNavigates == null) {
            m_settingsNavigates = m_settingsBtnsPanel.GetComponentsInChildren<ElementNavigate>();
        }

        if (m_settingsNavigates != null && m_settingsNavigates.Length > 0) {
            // The current selection is cleared first, so only the first button stays selected.
            if (selectedItem != null) {
                selectedNavigate.Deselect(true);
            }
            m_settingsNavigates[0].Select(true);
        }
    }

    private void CheckTopContext(BaseContext prevContext) {
        // Re-registers the panel whenever this screen becomes the top context again, for example
        // after a category screen is popped.
        if (owner.topContext == this && m_settingsBtnsPanel != null) {
            m_settingsBtnsPanel.RegisterPanel();
        }
    }

    #region ButtonsCallback

    public void OnClickCancel() {
        owner.Pop();
    }

    #endregion

    #region ActionNavigationCallbacks

    public void NavigateCancel() {
        OnClickCancel();
    }

    #endregion

    #region Static

    /// <summary>
    /// A null owner is only logged. Otherwise the current stack is hidden and this screen is
    /// pushed.
    /// </summary>
    public static void Show(ContextOwner owner) {
        if (owner == null) {
            UIUtils.LogNullReference("UISettingsContext.Show", "owner");
            return;
        }

        owner.HideStackAndPush<UISettingsContext>();
    }
    #endregion
}
