/*
 * Builds a modal dialog with one button per DialogButtonData entry, each instantiated from a
 * DialogButton prefab, and moves a highlight across the buttons through indexNavigation.
 * BuildDialog destroys the old button objects and rebuilds the list. It then subscribes
 * UpdateSelection once and resets the index to -1. Activation sets the index to 0 at the end of
 * the frame, which highlights the first button. An open chat is hidden while the dialog is active
 * and reopened on deactivation. Left and right hotkeys clamp the index, confirm clicks the
 * highlighted button, and cancel invokes actionCancel.
 */
using UnityEngine;
using Binding.Base;
using GameInput;
using System.Collections.Generic;
using System.Collections;
using Binding;

public class DialogButtonData
{
    public string text;
    public System.Action action;
}

[RaycastBlocker(true)]
[GameHotkeyBlocker(true)]
public class UIBaseDialogContext : BaseBindingBehaviourTarget
{
    public readonly Property<string> title = new Property<string>(null);
    public readonly Property<bool> allowClose = new Property<bool>(false);
    public readonly Property<int> indexNavigation = new IntProperty();
    public System.Action actionCancel;

    public List<DialogButton> buttons { get; } = new List<DialogButton>();

    public Transform btnsContainer;

    /// <summary>
    /// Remembers whether chat was open at activation, so OnDeactivate reopens it only in that case.
    /// </summary>
    private bool m_isActiveChat;

    public void BuildDialog(DialogButtonData[] data)
    {
        if (btnsContainer == null)
        {
            GameLog.Print(AlertLevel.Error, "UI", "Not found btns container for dialog " + gameObject.name);
            return;
        }

        if (data == null)
        {
            GameLog.Print(AlertLevel.Error, "UI", "Data is empty for " + gameObject.name);
            return;
        }

        // Destroy is deferred to the end of the frame, so the list is cleared first to drop
        // references to the old buttons. Children are then removed back to front.
        buttons.Clear();

        for (int i = btnsContainer.childCount - 1; i >= 0; i--)
        {
            Destroy(btnsContainer.GetChild(i).gameObject);
        }
        // Always load DialogButton from Resources folder
        var prefabBtn = Resources.Load<GameObject>("Prefabs/UI/_UGUI_/Elements/DialogButton");

        foreach (var btnData in data)
        {
            var btnGui = Instantiate(prefabBtn, btnsContainer).GetComponent<DialogButton>();
            // Instances without a DialogButton component are skipped, so buttons can hold fewer
            // entries than data.
            if (btnGui == null)
                continue;

            btnGui.SetData(this, btnData);

            buttons.Add(btnGui);
        }

        // Unsubscribing before subscribing keeps repeated BuildDialog calls from stacking
        // handlers.
        indexNavigation.OnValueChanged -= UpdateSelection;
        indexNavigation.OnValueChanged += UpdateSelection;
        // -1 fails UpdateSelection's range check, so no button is highlighted until activation
        // sets the index to 0.
        indexNavigation.value = -1;
        BringForwardByDepth();
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        if (UICommon.chat)
        {
            m_isActiveChat = UICommon.chat.isActive;
            if (m_isActiveChat)
                UICommon.chat.SetActive(false);
        }
        StartCoroutine(DefferedUpdateVisualSelection());
    }

    IEnumerator DefferedUpdateVisualSelection()
    {
        // Deferring to the end of the frame highlights the first button after activation has
        // finished.
        yield return new WaitForEndOfFrame();
        indexNavigation.value = 0;
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();

        m_gameManager.isUnityUIActive = true;

        if (UICommon.chat && m_isActiveChat)
            UICommon.chat.SetActive(true);
    }

    private void UpdateSelection()
    {
        // Out-of-range indices, such as the -1 reset, leave the current highlight unchanged.
        if (indexNavigation.value < 0 || indexNavigation.value >= buttons.Count)
            return;

        foreach (var btn in buttons)
        {
            btn.selected.value = false;
        }

        buttons[indexNavigation.value].selected.value = true;
    }

    #region NAVIGATION
    [GameHotkey(ActionType.NavLeft)]
    public virtual void NavigateLeft()
    {
        indexNavigation.value--;
        // From index 0 the value briefly becomes -1, which UpdateSelection ignores, and is then
        // set back to 0.
        if (indexNavigation.value < 0)
        {
            indexNavigation.value = 0;
        }
    }

    [GameHotkey(ActionType.NavRight)]
    public virtual void NavigateRight()
    {
        indexNavigation.value++;
        // From the last index the value briefly goes past the range and is clamped back. With no
        // buttons it ends at -1.
        if (indexNavigation.value >= buttons.Count)
        {
            indexNavigation.value = buttons.Count - 1;
        }
    }

    [GameHotkey(ActionType.NavSelectBtnA, true, false)]
    public virtual void OnClickOk()
    {
        if (indexNavigation.value >= 0 && indexNavigation.value < buttons.Count)
            buttons[indexNavigation.value].OnClick();
    }

    [GameHotkey(ActionType.NavCancelBtnB)]
    public virtual void OnClickCancel()
    {           
        // Cancel does nothing here except invoke actionCancel.
        actionCancel.SafeCall();
    }
    #endregion
}
