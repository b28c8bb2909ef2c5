/*
 * Handles the settings panel buttons, each opening a settings category, credits, an invite link,
 * the DLC overlay or an exit prompt. Most of them act through the owner of a parent context, which
 * SetOwner supplies or a lazy lookup among parent components finds. The panel registers with
 * NavigationInputModule on Start and on each RegisterPanel call, and unregisters on destroy.
 */
using Binding;
using Binding.Base;
using GameInput;
using UnityEngine;

public class UISettingsButtonsPanelContext : BaseBindingBehaviourTarget {
    public readonly BoolProperty standaloneBuild = new BoolProperty();

    [System.NonSerialized]
    private BaseBindingBehaviourTarget m_parentContext;
    /// <summary>
    /// Looks up the nearest BaseBindingBehaviourTarget among the parents once and caches it;
    /// SetOwner replaces the cached value.
    /// </summary>
    protected BaseBindingBehaviourTarget parentContext {
        get {
            if (m_parentContext == null) {
                m_parentContext = GetComponentInParent<BaseBindingBehaviourTarget>();
            }
            return m_parentContext;
        }
    }

    public void SetOwner(BaseBindingBehaviourTarget parentCtxParam) {
        m_parentContext = parentCtxParam;
        SetPlatformView();
    }

    private void SetPlatformView() {
        standaloneBuild.value = true;
    }

    #region NavigationProcess

    public void RegisterPanel() {
        // Unregistering first keeps a single registration when this runs again, as it does each
        // time the settings screen returns to the top.
        UnregisterPanel();
        NavigationInputModule.instance.RegisterContext(this);
    }

    public void UnregisterPanel() {
        NavigationInputModule.instance.UnregisterContext(this);
    }

    private void Start() {
        RegisterPanel();
    }

    protected override void OnDestroy() {
        UnregisterPanel();

        base.OnDestroy();
    }
    #endregion

    #region BUTTON_CALLBACK
    public void GoToGameSettings() {
        // The check reads the cached field, not the lazy property. These buttons act only after
        // SetOwner or an earlier parentContext read has filled it.
        if (m_parentContext != null) {
            UIGeneralSettingsContext.ShowSettings(parentContext.owner, ETypeSettings.Game);
        }
    }

    public void GoToSoundsSettings() {
        if (m_parentContext != null) {
            UIGeneralSettingsContext.ShowSettings(parentContext.owner, ETypeSettings.Sounds);
        }
    }

    public void GoToGraphicsSettings() {
        if (m_parentContext != null) {
            UIGeneralSettingsContext.ShowSettings(parentContext.owner, ETypeSettings.Graphics);
        }
    }

    public void GoToInputSettings() {
        if (m_parentContext != null) {
            parentContext.owner.HideStackAndPush<UIInputSettingsContext>();
        }
    }

    public void GoToDLC() {
        // Does something only when the active overlay is the Steam overlay type.
        GameOverlay.SteamOverlay overlay = GameOverlay.Overlay.instance as GameOverlay.SteamOverlay;
        if (overlay != null) {
            overlay.ShowDLCList();
        }
    }

    public void GoToDiscord() {
        // Asks first. Cancel does nothing, and Yes opens the invite link through
        // Application.OpenURL.
        UIMessageBox.ShowQuestion(LocalizationKeys.prevention_discord_message.Localized(), () => { }, LocalizationKeys.Cancel.Localized(), () => { Application.OpenURL("https://discord.gg/exampleinvite"); }, LocalizationKeys.Yes.Localized());
    }

    public void GoToCredits() {
        if (parentContext != null) {
            parentContext.owner.HideStackAndPush<UICreditsListContext>();
        }
    }

    public void GoToExit() {
        // Returns silently when the main menu has exit disabled. Otherwise the game quits only
        // after the player confirms.
        if (UIMainMenuContext.IsExitDisabled()) {
            return;
        }

        UIMessageBox.ShowQuestion(LocalizationKeys.exit_question.Localized(),
            () => { },
            LocalizationKeys.Cancel.Localized(),
            KeepAliveManager.Quit,
            LocalizationKeys.Exit.Localized());

    }

    /// <summary>
    /// When navigation can't move further inside the panel, the direction is passed to the main
    /// menu context so focus can leave it. Under any other parent it is ignored.
    /// </summary>
    protected override void OnFailedMoveSelection(NavigateDirection direction) {
        var mm_context = m_parentContext as UIMainMenuContext;
        if (mm_context != null) {
            mm_context.OnFailedMoveByNavigation(direction);
        }
    }

    #endregion
}
