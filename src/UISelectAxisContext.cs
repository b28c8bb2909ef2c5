/*
 * Lists every axis InputManager reports, grouped by controller, with live readings, and hands the
 * chosen axis to the caller. Callers open it through the static Show, which pushes the context and
 * stores a callback. OnDeactivate invokes that callback with SelectedAxisList, which stays null
 * unless SelectAxis ran before the screen was hidden.
 */
using UnityEngine;
using System.Collections;
using GameInput;

[RaycastBlocker]
[GameHotkeyBlocker]
public class UISelectAxisContext : Binding.Base.BaseBindingBehaviourTarget {
    public AxisInputList list;

    public AxisListItem SelectedAxisList { get; private set; }

    private System.Action<AxisListItem> m_closeAction;

    #region Overriden

    protected override void OnActivate() {
        base.OnActivate();

        list.Clear();

        int key = 0;
        foreach (var pair in InputManager.instance.GetAxises()) {
            var controller = pair.Key;
            foreach (var axis in pair.Value) {
                // Incremented before use, so rows are numbered from "1" and the count runs on
                // across controllers instead of restarting.
                key++;
                list.AddItem(new AxisListItem(this, key.ToString(), axis.name, axis.axis, controller), false);
            }
        }

        StartCoroutine(BuildList());

        ShowBottomPanel(new ActionHintData { hint = LocalizationKeys.nav_hint_exit.Localized(), type = ActionType.NavCancelBtnB, action = NavCancel });

        BringForwardByDepth();
    }

    protected override void OnDeactivate() {
        // The field is cleared before the call, so the callback fires at most once per Show even
        // if it opens or closes this screen again.
        var closeAction = m_closeAction;
        m_closeAction = null;
        closeAction.Call(SelectedAxisList);

        list.Clear();
        base.OnDeactivate();
    }

    private IEnumerator BuildList() {
        yield return new WaitForEndOfFrame();
        list.RecalcList();
    }

    private void Update() {
        foreach (var item in list.items) {
            if (item.axis != null) {
                // The axis value is scaled by 1000 before rounding and cast to int. The same
                // number is also stored as the normalized reading.
                item.currentAxis = (int)MathTools.Round(item.axis.value * 1000, 0.1f, MathTools.RoundMode.HalfUp);
                item.currentNormalizedAxis = item.currentAxis;
            }
        }

        list.UpdateList();
    }

    #endregion

    public void NavCancel() {
        Hide();
    }

    [GameHotkey(ActionType.NavSelectBtnA)]
    public void Ok() {
        // The check skips an index of -1 or one past the end.
        if (list.selectedIndex >= 0 && list.selectedIndex < list.GetCount()) {
            SelectAxis(list.items[list.selectedIndex]);
        }
    }

    [GameHotkey(ActionType.NavDown)]
    public void SelectedDown() {
        list.selectedIndex++;
        if (list.selectedIndex >= list.GetCount()) {
            list.selectedIndex = list.GetCount() - 1;
        }
    }

    [GameHotkey(ActionType.NavUp)]
    public void SelectedUp() {
        list.selectedIndex--;
        if (list.selectedIndex < 0) {
            list.selectedIndex = 0;
        }
    }
    #region CALLBACKS

    /// <summary>
    /// Storing the choice before Hide lets OnDeactivate pass it to the callback.
    /// </summary>
    public void SelectAxis(AxisListItem axisList) {
        SelectedAxisList = axisList;
        Hide();
    }

    public void OnClickClose() {
        Hide();
    }

    #endregion

    #region Static

    /// <summary>
    /// A null owner is only logged. Otherwise the screen is pushed and the previous selection is
    /// cleared, so an older choice isn't reported to the new callback.
    /// </summary>
    public static void Show(ContextOwner owner, System.Action<AxisListItem> closeSelection) {
        if (owner == null) {
            UIUtils.LogNullReference("UISelectAxisContext.Show", "owner");
            return;
        }

        var context = owner.HideStackAndPush<UISelectAxisContext>();
        context.SelectedAxisList = null;
        context.m_closeAction = closeSelection;
    }

    #endregion
}
