/*
 * Screen for viewing and editing input bindings of one controller. BuildSettingsList picks the
 * controller and, one frame later, builds one row per bindable action. Dual-valued actions get a
 * row for each direction. Rows call back into TryBind, ClearItem and the dialog methods, and each
 * change refreshes the rows' bind labels. The bottom hint panel is rebuilt whenever the selection
 * or the list changes, since some hints depend on the selected row. Bindings are saved through
 * InputManager when the screen deactivates. The screen closes if the edited controller
 * disconnects.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using Rewired.ControllerExtensions;
using GameInput;
using UnityEngine;
using Binding;
using Binding.Base;

[RaycastBlocker]
[GameHotkeyBlocker]
public class UIInputBindsSettingsContext : BaseBindingBehaviourTarget
{
    private Controller m_controller;
    private List<Action> m_actions;
    [SerializeField]
    private SettingsInputList m_list;
    /// <summary>
    /// Together with m_LastListItemToBind and m_lastDupTime, remembers the last bind attempt that
    /// collided with another action, so a repeat press can confirm it.
    /// </summary>
    private BindButtonElement m_lastDup;
    private InputSettingsListItem m_LastListItemToBind = null;
    private float m_lastDupTime = 0;

    public Controller controller => m_controller;
    public InputManager input { get; } = InputManager.instance;

    public readonly Property<string> deviceName = new StringProperty();

    protected override void OnActivate()
    {
        base.OnActivate();

        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.settings_category_steer_title.Localized());
        UpdateBottomPanel();

        ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
        // Removing the handler before adding it keeps a single subscription across repeated
        // activations.
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
    }

    protected override void OnDeactivate()
    {
        InputManager.instance.Save();

        base.OnDeactivate();
    }

    void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        // Reacts only while the screen is active, and only when the disconnect matches both the
        // type and the id of the edited controller.
        if (isActive && m_controller.type == args.controllerType && m_controller.id == args.controllerId)
        {
            var ds = m_controller.GetExtension<IDualShock4Extension>();
            var deviceName = args.name;
            if (ds != null)
                deviceName = LocalizationKeys.ps4_dualshock_gamepad_name.Localized();
            UIMessageBox.ShowDialog(LocalizationKeys.input_settings_device_disconnect.LocalizedFormat(deviceName), () => Hide(), new DialogButtonData { text = LocalizationKeys.Ok.Localized(), action = () => Hide() });
        }
    }

    IEnumerator BuildList()
    {
        // Delays the rebuild until the end of the current frame.
        yield return new WaitForEndOfFrame();
        RebuildList();
    }

    void RebuildList()
    {
        if (m_list == null)
            return;

        m_list.Clear();

        if (m_actions is null)
            m_actions = input.GetActions().Where(x => !Action.IsSystemAction(x.actionType) && x.actionType != ActionType.None).ToList();

        foreach (var action in m_actions)
        {
            if (action.valueType == ActionValueType.Dual)
            {
                // A dual action gets two rows, one for each direction. For example, an action type
                // Turn becomes "TurnL" with positive buttons hidden and "TurnR" with negative
                // buttons hidden.
                m_list.AddItem(new InputSettingsListItem(this, action, action.actionType + "L", ButtonDisplayMode.EXCLUDE_POSITIVE), false);
                m_list.AddItem(new InputSettingsListItem(this, action, action.actionType + "R", ButtonDisplayMode.EXCLUDE_NEGATIVE), false);
            }
            else
            {
                m_list.AddItem(new InputSettingsListItem(this, action, action.actionType.ToString(), ButtonDisplayMode.ALL), false);
            }
        }

        m_list.RecalcList();
        m_list.selectedIndex = 0;
        m_list.ScrollTo(0);
        UpdateBottomPanel();
    }

    private void UpdateBottomPanel()
    {
        // The back hint is always first. Reset, bind and remove are added only when rows exist.
        // The additional-axis hint is always last.
        var hintsList = new List<ActionHintData>()
        {
            new ActionHintData()
            {
                hint = LocalizationKeys.nav_hint_goto_back.Localized(),
                type = ActionType.NavCancelBtnB,
                action = NavCancel
            }
        };

        if (m_list.GetCount() > 0)
        {
            hintsList.AddRange(new ActionHintData[]
            {
                new ActionHintData()
                {
                    hint = LocalizationKeys.nav_hint_input_settings_advanced_reset.Localized(),
                    type = ActionType.NavDPadLeft,
                    action = NavReset
                },
                new ActionHintData()
                {
                    hint = LocalizationKeys.nav_hint_input_settings_bind.Localized(),
                    type = ActionType.NavSelectBtnA,
                    action = NavSelect
                },
                new ActionHintData()
                {
                    hint = LocalizationKeys.nav_hint_input_settings_remove_bind.Localized(),
                    type = ActionType.NavAdditional0BtnX,
                    action = NavRemoveBind
                }
            });

            // Calibration is offered only when the selected row's bind has an axis element.
            if (m_list[m_list.selectedIndex].bind?.elementAxis != null)
            {
                hintsList.Add(new ActionHintData()
                {
                    hint = LocalizationKeys.nav_hint_input_settings_calibration.Localized(),
                    type = ActionType.NavAdditional1BtnY,
                    action = NavCalibration
                });
            }
        }

        hintsList.Add(new ActionHintData()
        {
            hint = LocalizationKeys.allowed_axises.Localized(),
            type = ActionType.NavDPadRight,
            action = NavAdditionalAxis,
        });

        ShowBottomPanel(hintsList.ToArray());
    }

    public void BuildSettingsList(Controller newController)
    {
        if (newController == null)
        {
            GameLog.Print(AlertLevel.Error, "UI", "Controller for settings is empty!");
            return;
        }

        m_controller = newController;
        // The metadata name is replaced with a localized name for DualShock 4 pads.
        deviceName.value = ControllerMetaInfoManager.Name(m_controller);
        if (m_controller.GetExtension<IDualShock4Extension>() != null)
            deviceName.value = LocalizationKeys.ps4_dualshock_gamepad_name.Localized();

        StartCoroutine(BuildList());
    }

    public void SelectItem(InputSettingsListItem listItem)
    {
        for (int i = 0; i < m_list.GetCount(); i++)
        {
            // Matches by reference. If no row matches, the selection stays unchanged.
            if (m_list[i] == listItem)
            {
                m_list.selectedIndex = i;
                return;
            }
        }
    }

    public BindState TryBind(InputSettingsListItem listItem, ControllerPollingInfo pollInfo)
    {
        if (listItem is null)
            return BindState.Failed;

        var bindElement = listItem.bind?.baseElement;

        // Polling the element already bound to this row, on the same device type, toggles the bind
        // off instead of rebinding it.
        var unbind = bindElement is not null
            && bindElement.IsBindElementName(pollInfo.elementIdentifierName)
            && bindElement.deviceInfo is not null
            && bindElement.deviceInfo.type == pollInfo.controllerType;

        var change = false;
        if (unbind)
        {
            input.RemoveElement(pollInfo.controller, pollInfo.elementType, listItem.action.actionType, pollInfo.elementIdentifierName);
            PollItem(null);
            change = true;
        }
        else
        {
            if (pollInfo.elementType == ControllerElementType.Button)
            {
                var bindType = listItem.IsNegative() ? BindButtonType.Negative : BindButtonType.Positive;
                var dupBindElement = input.GetBind(controller, pollInfo.elementType, pollInfo.elementIdentifierName, listItem.IsNegative()) as BindButtonElement;

                // A collision means the polled button is already bound to another action, or to
                // the other direction of a dual action.
                var diffAction = dupBindElement != null && (dupBindElement.bindedAction != listItem.action.actionType || dupBindElement.bindType != bindType);
                // To confirm, the same row must receive the same colliding element between 0.1 and
                // 3 seconds after the first attempt. For example, a first press at t=10.0 returns
                // Busy and a repeat at t=10.5 binds. A repeat at t=13.5 returns Busy again and
                // restarts the window.
                var canBind = m_LastListItemToBind == listItem && m_lastDup == dupBindElement && Time.unscaledTime > m_lastDupTime + 0.1f && Time.unscaledTime < m_lastDupTime + 3f;
                if (diffAction && !canBind)
                {
                    m_lastDupTime = Time.unscaledTime;
                    m_lastDup = dupBindElement;
                    m_LastListItemToBind = listItem;
                    return BindState.Busy;
                }

                input.SetBind(pollInfo.controller, pollInfo.elementType, listItem.action, pollInfo.elementIdentifierName, listItem.IsNegative());
                PollItem(null);
                change = true;
            }
            // Axes are always bound without the negative flag and skip the duplicate check.
            // Element types other than button and axis leave change false and return Failed.
            if (pollInfo.elementType == ControllerElementType.Axis)
            {
                input.SetBind(controller, pollInfo.elementType, listItem.action, pollInfo.elementIdentifierName, false);
                PollItem(null);
                change = true;
            }
        }

        if (change)
        {
            UpdateItems();
            return BindState.Success;
        }
        return BindState.Failed;
    }

    public void PollItem(InputSettingsListItem listItem)
    {
        // Opens the polling dialog only for a non-null item.
        if (listItem != null)
            ShowPollingDialog(listItem);
    }

    public void UpdateItems()
    {
        foreach (var item in m_list.items)
        {
            item.UpdateBindsName();
        }
        UpdateList();
    }
    public void UpdateList()
    {
        m_list.UpdateList();
    }

    public void ClearItem(InputSettingsListItem item)
    {
        if (item?.bind is null)
            return;

        // The element type passed to RemoveElement comes from the bind's class: BindButtonElement
        // means Button, and anything else means Axis.
        input.RemoveElement(controller, item.bind.baseElement is BindButtonElement ? ControllerElementType.Button : ControllerElementType.Axis, item.action.actionType, item.bind.baseElement.elementName);

        if (controller.type == ControllerType.Keyboard)
        {
            // For keyboard settings, the same element is also removed from the mouse. NavReset
            // likewise treats keyboard and mouse as one device pair.
            input.RemoveElement(ReInput.controllers.Mouse, item.bind.baseElement is BindButtonElement ? ControllerElementType.Button : ControllerElementType.Axis, item.action.actionType, item.bind.baseElement.elementName);
        }

        item.UpdateBindsName();
        UpdateList();
    }

    public void ShowPollingDialog(InputSettingsListItem listItem)
    {
        owner.Push<UIPollingInputDialogContext>().SetData(this, listItem);
    }

    public void ShowCalibrationDialog(InputSettingsListItem listItem)
    {
        if (listItem?.bind?.elementAxis is null)
            return;

        var context = owner.Push<UICalibrationInputDialogContext>();
        context.SetBindData(this, listItem);
        // Unsubscribing first avoids duplicate handlers. The bottom panel is refreshed when the
        // calibration dialog closes.
        context.onDeactivate -= UpdateBottomPanel;
        context.onDeactivate += UpdateBottomPanel;
    }

    public void NavCancel()
    {
        Hide();
    }

    [GameHotkey(ActionType.NavUp, allowZeroMagnitude: true)]
    public void NavigationUp()
    {
        // Stops at the first row.
        if (m_list.GetCount() > 0 && m_list.selectedIndex > 0)
        {
            m_list.selectedIndex--;
            UpdateBottomPanel();
        }
    }

    [GameHotkey(ActionType.NavDown, allowZeroMagnitude: true)]
    public void NavigationDown()
    {
        // Stops at the last row. With an empty list, 0 + 1 < 0 is false, so nothing happens.
        if (m_list.selectedIndex + 1 < m_list.GetCount())
        {
            m_list.selectedIndex++;
            UpdateBottomPanel();
        }
    }

    public void NavReset()
    {
        // The empty callback belongs to Cancel. The reset runs only on OK.
        UIMessageBox.ShowQuestion(LocalizationKeys.settings_input_reset_question.Localized(), () => { }, LocalizationKeys.Cancel.Localized(), () =>
        {
            PollItem(null);

            // Keyboard and mouse are always reset together, whichever of the two is being edited.
            if (m_controller.type == ControllerType.Keyboard || m_controller.type == ControllerType.Mouse)
            {
                InputManager.instance.DeviceReset(ReInput.controllers.Mouse);
                InputManager.instance.DeviceReset(ReInput.controllers.Keyboard);
            }
            else
            {
                InputManager.instance.DeviceReset(m_controller);
            }

            // Rows are rebuilt from the cached actions so they show the defaults, and the
            // selection returns to the first row.
            RebuildList();
        }
        , LocalizationKeys.Ok.Localized());
    }

    public void NavSelect()
    {
        if (m_list.GetCount() > 0)
        {
            // Hands the selected row to its own PollBind.
            m_list[m_list.selectedIndex].PollBind();
        }
    }

    public void NavAdditionalAxis()
    {
        m_list[m_list.selectedIndex].ShowAxis();
    }

    public void NavCalibration()
    {
        if (m_list.GetCount() > 0)
            ShowCalibrationDialog(m_list[m_list.selectedIndex]);
    }

    public void NavRemoveBind()
    {
        if (m_list.GetCount() > 0)
        {
            // Hands the selected row to its own ClearBind.
            m_list[m_list.selectedIndex].ClearBind();
        }
    }
}
