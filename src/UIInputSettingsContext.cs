/*
 * Runs the input settings screen, which has two categories chosen through switcherActions: a
 * device list built from the controllers Rewired reports, and an advanced list of driving-input
 * options. On activation it fills both lists, subscribes to InputManager device add/remove events
 * and selects category 0. On deactivation it unsubscribes and calls InputManager.instance.Save.
 * Each frame Update highlights the device row of the last active controller. Advanced edits are
 * written straight into InputManager.settings.Params, except steering assist, which goes to the
 * global prefs. categoryIndex routes the hotkey navigation handlers to whichever list is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using Binding;
using Rewired;
using GameInput;

[RaycastBlocker]
[GameHotkeyBlocker]
public class UIInputSettingsContext : Binding.Base.BaseBindingBehaviourTarget {
    [DI.Dependency]
    protected GamePrefs m_prefs;

    protected PrefsModels.GlobalModel m_globals;
    private SettingsDevicesList m_devicesList;
    private Controller m_lastController;

    public SettingsGameList advancedSettingsList;
    private SwitchListSettingsItem m_gearboxType;
    private SwitchListSettingsItem m_clutchType;
    private SwitchListSettingsItem m_steeringAssist;
    private SwitchListSettingsItem m_steeringAngle;
    /// <summary>
    /// Enum values of ESteeringWheelAngle in GetValues order. Position i matches entry i of
    /// m_steeringAngle's list, so the switch index maps back to an angle.
    /// </summary>
    private ESteeringWheelAngle[] m_steerAngleValue;
    private ToggleListSettingsItem m_vibration;
    private TrackListSettingsItem m_feedback;
    private TrackListSettingsItem m_steeringDeadzone;
    private TrackListSettingsItem m_steeringLinearity;
    private TrackListSettingsItem m_accLinearity;
    private TrackListSettingsItem m_breakLinearity;
    private TrackListSettingsItem m_handbrakeLinearity;
    private TrackListSettingsItem m_clutchLinearity;
    private TrackListSettingsItem m_cursorAcceleration;

    public SwitcherActions switcherActions = new SwitcherActions();
    /// <summary>
    /// 0 is the device list and 1 is the advanced list. SwitchCategoryTo builds hints only for
    /// these two values.
    /// </summary>
    public Binding.Base.Property<int> categoryIndex = new IntProperty(0);
    public BoolProperty showDeviceTypeTitle = new BoolProperty();

    #region Overriden

    protected override void OnActivate() {
        base.OnActivate();

        // The background context is added only when it isn't already active, so reopening doesn't
        // add a second one.
        if (!owner.IsActive<UIBackgroundContext>()) {
            owner.Add<UIBackgroundContext>();
        }

        BringForwardByDepth();

        m_globals = m_prefs.globals;

        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.settings_category_steer_title.Localized());

        switcherActions.ClearActions();
        switcherActions.AddActions(
            new HeaderActionData { text = LocalizationKeys.input_settings_devices_category.Localized(), action = SwitchToDevicesCategory },
            new HeaderActionData { text = LocalizationKeys.input_settings_devices_advanced.Localized(), action = SwitchToDevicesAdvanced }
        );

        // Selecting the first header and switching explicitly keeps the highlighted tab and
        // categoryIndex in step.
        switcherActions.Select(0);
        SwitchToDevicesCategory();

        UpdateListFromControllers();

        // Removing before adding means repeated activation never leaves more than one subscription
        // per event.
        InputManager.instance.onDeviceAdd -= OnControllerConnected;
        InputManager.instance.onDeviceAdd += OnControllerConnected;
        InputManager.instance.onDeviceRemove -= OnControllerDisconnected;
        InputManager.instance.onDeviceRemove += OnControllerDisconnected;

        showDeviceTypeTitle.value = true;

        // Rebuilt on every activation, so the rows reload whatever Params hold now.
        BuildAdvancedInputSettings();

        BringForwardByDepth();
    }

    /// <summary>
    /// Rebuilds the device list from scratch. It finds the list among children on first use, clears
    /// it, adds every Rewired controller except mice, and leaves the selection reset to
    /// RefreshDevicesList.
    /// </summary>
    private void UpdateListFromControllers() {
        if (m_devicesList == null) {
            m_devicesList = GetComponentInChildren<SettingsDevicesList>();
        }

        m_devicesList?.Clear();

        foreach (var controller in Rewired.ReInput.controllers.Controllers) {
            AddControllerToSettingsList(controller);
        }

        // Recalculating rows and resetting the selection wait until end of frame, after this
        // frame's AddItem calls.
        StartCoroutine(RefreshDevicesList());
    }

    protected override void OnDeactivate() {
        owner.Hide<UIBackgroundContext>();

        // Saving happens before the handlers are removed. It is the point at which the advanced
        // Params edits made here are handed to InputManager.
        InputManager.instance.Save();

        InputManager.instance.onDeviceAdd -= OnControllerConnected;
        InputManager.instance.onDeviceRemove -= OnControllerDisconnected;

        base.OnDeactivate();
    }

    /// <summary>
    /// Highlights the row of the last active controller. Mice get no row, so while the mouse is
    /// last active the keyboard row is marked instead. Otherwise a row matches only when both its
    /// id and its type equal the controller's.
    /// </summary>
    private void Update() {
        Controller lastController = Rewired.ReInput.controllers.GetLastActiveController();

        if (lastController.type == ControllerType.Mouse) {
            if (m_lastController != lastController) {
                foreach (SettingsDeviceItemViewModel item in m_devicesList.items) {
                    item.deviceActived = item.controller.type == ControllerType.Keyboard;
                }

                m_devicesList.UpdateList();
            }
        } else if (m_lastController != lastController) {
            foreach (SettingsDeviceItemViewModel item in m_devicesList.items) {
                item.deviceActived = item.controller.id == lastController.id && item.controller.type == lastController.type;
            }

            m_devicesList.UpdateList();
        }

        AdvancedUpdate();
    }
    #endregion

    /// <summary>
    /// At end of frame it recalculates the list, then puts both the scroll position and the
    /// selection on the first row.
    /// </summary>
    private System.Collections.IEnumerator RefreshDevicesList() {
        yield return new WaitForEndOfFrame();

        m_devicesList.RecalcList();
        m_devicesList.ScrollTo(0);
        m_devicesList.selectedIndex = 0;
    }

    /// <summary>
    /// Hides the current stack, pushes the bindings screen and passes it this controller to build
    /// from.
    /// </summary>
    public void ShowBinds(Controller controller) {
        owner.HideStackAndPush<UIInputBindsSettingsContext>().BuildSettingsList(controller);
    }

    private void OnControllerConnected(Controller controller) {
        AddControllerToSettingsList(controller);
        m_devicesList.RecalcList();

        // After 2 seconds TimeController runs UpdateNames, which refreshes the names of all rows,
        // not just the new one.
        TimeController.AddCallback(2f, UpdateNames);
    }

    private void UpdateNames() {
        if (m_devicesList != null) {
            foreach (var item in m_devicesList.items) {
                item.UpdateDeviceName();
            }
        }
    }

    private void AddControllerToSettingsList(Controller controller) {
        // Mouse activity is shown on the keyboard row by Update instead of on a row of its own.
        if (controller.type == ControllerType.Mouse) {
            return;
        }

        m_devicesList.AddItem(new SettingsDeviceItemViewModel(this, controller), false);
    }

    /// <summary>
    /// Rebuilds the list from the controllers still reported. It then also looks for a row holding
    /// the disconnected controller by reference and removes it if found.
    /// </summary>
    private void OnControllerDisconnected(Controller controller) {
        UpdateListFromControllers();

        int result = -1;

        // This is a linear search by reference. result stays -1 when no row holds this controller,
        // and then nothing is removed.
        for (int i = 0; i < m_devicesList.GetCount(); i++) {
            if (m_devicesList[i].controller == controller) {
                result = i;
                break;
            }
        }

        if (result >= 0) {
            m_devicesList.RemoveItem(result);
            m_devicesList.RecalcList();
        }
    }

    #region NavigationProcess

    /// <summary>
    /// Stores the category and shows its bottom-panel hints. Category 0 offers back and
    /// open-device; category 1 offers back and reset on D-pad left. Any other index leaves data
    /// null, logs an error naming the property and keeps the old hints, even though categoryIndex
    /// has already changed.
    /// </summary>
    public void SwitchCategoryTo(int index) {
        categoryIndex.value = index;

        ActionHintData[] data = null;

        switch (categoryIndex.value) {
            case 0:
                data = new ActionHintData[] {
                    new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = ActionType.NavCancelBtnB, action = NavCancel },
                    new ActionHintData { hint = LocalizationKeys.nav_hint_goto_device_settings.Localized(), type = ActionType.NavSelectBtnA, action = NavSelect },
                };
                break;
            case 1:
                data = new ActionHintData[] {
                    new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = ActionType.NavCancelBtnB, action = NavCancel },
                    new ActionHintData { hint = LocalizationKeys.nav_hint_reset.Localized(), type = ActionType.NavDPadLeft, action = ResetAdditional },
                };
                AdvancedUpdate();
                break;
        }

        if (data == null) {
            Debug.LogError("UIInputSettingsContext >>> Check property values of " + categoryIndex.instanceName + " in prefab");
            return;
        }

        ShowBottomPanel(data);
    }

    public void SwitchToDevicesCategory() {
        SwitchCategoryTo(0);
    }

    public void SwitchToDevicesAdvanced() {
        SwitchCategoryTo(1);
    }

    public void SwitchPrevPage() {
        switcherActions.OnPrevPage();
    }

    public void SwitchNextPage() {
        switcherActions.OnNextPage();
    }

    /// <summary>
    /// Hides this screen. When the current main state is the garage, it also tells that state's
    /// main menu context to return to the settings view.
    /// </summary>
    public void NavCancel() {
        Hide();

        GarageGUIState state = States.mainCurrent as GarageGUIState;
        if (state != null) {
            UIMainMenuContext context = state.contextOwner.Get<UIMainMenuContext>();
            if (context != null) {
                context.OnSwitchToSettings();
            }
        }
    }

    /// <summary>
    /// Acts only in the device category, where it triggers the selected row's OnMissClick.
    /// </summary>
    public void NavSelect() {
        if (categoryIndex.value > 0) {
            return;
        }

        m_devicesList[m_devicesList.selectedIndex].OnMissClick();
    }

    #endregion

    [GameHotkey(ActionType.NavNextPage)]
    public void OnSwitchNextPage() {
        switcherActions.OnNextPage();
    }

    [GameHotkey(ActionType.NavPrevPage)]
    public void OnSwitchPrevPage() {
        switcherActions.OnPrevPage();
    }

    #region NavigationControl

    /// <summary>
    /// Bound to NavDown. In the device list it moves the selection one row forward, clamped to the
    /// last row. Example: with 3 rows and row 2 selected, the index becomes 3 and is clamped back
    /// to 2. In the advanced list NavigateAdvancedUp does the same.
    /// </summary>
    [GameHotkey(ActionType.NavDown, ignoreOnPopup = true)]
    public void NavigateListUp() {
        switch (categoryIndex.value) {
            case 0:
                m_devicesList.selectedIndex++;

                if (m_devicesList.selectedIndex >= m_devicesList.GetCount()) {
                    m_devicesList.selectedIndex = m_devicesList.GetCount() - 1;
                }

                break;
            case 1:
                NavigateAdvancedUp();
                break;
        }
    }

    /// <summary>
    /// Bound to NavUp. It moves the selection one row back, clamped at 0; the advanced list does
    /// this in NavigateAdvancedDown.
    /// </summary>
    [GameHotkey(ActionType.NavUp, ignoreOnPopup = true)]
    public void NavigateListDown() {
        switch (categoryIndex.value) {
            case 0:
                m_devicesList.selectedIndex--;

                if (m_devicesList.selectedIndex < 0) {
                    m_devicesList.selectedIndex = 0;
                }

                break;
            case 1:
                NavigateAdvancedDown();
                break;
        }
    }

    /// <summary>
    /// Left and right change values only in the advanced category; the device list ignores them.
    /// </summary>
    [GameHotkey(ActionType.NavLeft, ignoreOnPopup = true)]
    public void NavigateLeft() {
        switch (categoryIndex.value) {
            case 1:
                NavigateAdvancedLeft();
                break;
        }
    }

    [GameHotkey(ActionType.NavRight, ignoreOnPopup = true)]
    public void NavigateRight() {
        switch (categoryIndex.value) {
            case 1:
                NavigateAdvancedRight();
                break;
        }
    }

    #endregion

    #region AdditionalAdvanced
    /// <summary>
    /// Clears and refills the advanced list from the current InputManager.settings.Params. Each
    /// item is created and gets its change handler only on the first call. Later calls reuse the
    /// same object and only reload its value, so handlers are never attached twice. Items are added
    /// in a fixed order, which is also the row order used by selectedIndex.
    /// </summary>
    public void BuildAdvancedInputSettings() {
        advancedSettingsList.Clear();

        InputSettings.Parameters setting = InputManager.settings.Params;

        if (m_gearboxType == null) {
            m_gearboxType = new SwitchListSettingsItem { title = LocalizationKeys.settings_input_gearbox_type.Localized() };
            m_gearboxType.list.AddRange(new string[] { LocalizationKeys.settings_input_gearbox_auto.Localized(), LocalizationKeys.settings_input_gearbox_manual.Localized() });
            m_gearboxType.onChangeValue += OnAutomaticGearboxChange;
        }

        // Index 0 is the automatic entry and 1 the manual one. OnAutomaticGearboxChange maps index
        // 0 back to true; the clutch uses the same scheme.
        m_gearboxType.index = setting.automaticGearboxEnabled ? 0 : 1;
        advancedSettingsList.AddItem(m_gearboxType, false);

        if (m_clutchType == null) {
            m_clutchType = new SwitchListSettingsItem { title = LocalizationKeys.settings_input_clutch_type.Localized() };
            m_clutchType.list.AddRange(new string[] { LocalizationKeys.settings_input_clutch_auto.Localized(), LocalizationKeys.settings_input_clutch_manual.Localized() });
            m_clutchType.onChangeValue += OnAutomaticClutchChange;
        }

        m_clutchType.index = setting.automaticClutchEnabled ? 0 : 1;
        advancedSettingsList.AddItem(m_clutchType, false);

        if (m_steeringAssist == null) {
            m_steeringAssist = new SwitchListSettingsItem { title = LocalizationKeys.settings_controls_st_assist.Localized() };
            m_steeringAssist.list.AddRange(new string[] { LocalizationKeys.control_off.Localized(), LocalizationKeys.steering_assist_v2.Localized(), LocalizationKeys.steering_assist_v1.Localized() });
            m_steeringAssist.onChangeValue += OnSteerAssistentChange;
        }

        // The enum is cast straight to a list index. Its values must therefore be 0, 1 and 2, in
        // the order off, v2, v1, for the right entry to show.
        m_steeringAssist.index = (int)m_prefs.globals.steeringAssistent;
        advancedSettingsList.AddItem(m_steeringAssist, false);

        if (m_steeringAngle == null) {
            m_steeringAngle = new SwitchListSettingsItem { title = LocalizationKeys.settings_game_steer_w_angle.Localized() };
            // GetValues returns the values sorted by their underlying numbers. Each angle's
            // integer value is added as a list entry.
            m_steerAngleValue = (ESteeringWheelAngle[])System.Enum.GetValues(typeof(ESteeringWheelAngle));
            foreach (ESteeringWheelAngle value in m_steerAngleValue) {
                m_steeringAngle.list.Add((int)value);
            }
            m_steeringAngle.onChangeValue += OnChangeSteeringAngle;
        }

        // Finds the position of the saved angle; if no value matches, index keeps what it held
        // before. Example: if the saved angle is the third array value, index becomes 2.
        for (int i = 0; i < m_steerAngleValue.Length; i++) {
            if (m_steerAngleValue[i] == setting.steeringWheelAngle) {
                m_steeringAngle.index = i;
                break;
            }
        }

        advancedSettingsList.AddItem(m_steeringAngle, false);

        if (m_vibration == null) {
            m_vibration = new ToggleListSettingsItem { title = LocalizationKeys.settings_input_vibration.Localized() };
            m_vibration.onChangeValue += OnVibrationChange;
        }

        m_vibration.value = setting.vibrationEnabled;
        advancedSettingsList.AddItem(m_vibration, false);

        if (m_feedback == null) {
            // Slider from 0 to 1 in 0.1 steps, shown with one decimal place, so 0.7 reads "0.7".
            m_feedback = new TrackListSettingsItem(0, 1, 0.1f, "{0:F1}") { title = LocalizationKeys.settings_input_feedback.Localized() };
            m_feedback.onChangeValue += OnFeedbackChange;
        }

        m_feedback.value = setting.forceFeedback;
        advancedSettingsList.AddItem(m_feedback, false);

        if (m_steeringDeadzone == null) {
            m_steeringDeadzone = new TrackListSettingsItem(0, 1, 0.1f, "{0:F1}") { title = LocalizationKeys.settings_input_wheeldeadzone.Localized() };
            // The deadzone and all the linearity sliders share OnLinearityChange, which writes
            // every slider back at once.
            m_steeringDeadzone.onChangeValue += OnLinearityChange;
        }

        m_steeringDeadzone.value = setting.steeringDeadzone;
        advancedSettingsList.AddItem(m_steeringDeadzone, false);

        if (m_steeringLinearity == null) {
            m_steeringLinearity = new TrackListSettingsItem(0, 1, 0.1f, "{0:F1}") { title = LocalizationKeys.settings_input_wheelLinearity.Localized() };
            m_steeringLinearity.onChangeValue += OnLinearityChange;
        }

        m_steeringLinearity.value = setting.steeringLinearity;
        advancedSettingsList.AddItem(m_steeringLinearity, false);

        if (m_accLinearity == null) {
            m_accLinearity = new TrackListSettingsItem(0, 1, 0.1f, "{0:F1}") { title = LocalizationKeys.settings_input_accLinearity.Localized() };
            m_accLinearity.onChangeValue += OnLinearityChange;
        }

        m_accLinearity.value = setting.accLinearity;
        advancedSettingsList.AddItem(m_accLinearity, false);

        if (m_breakLinearity == null) {
            m_breakLinearity = new TrackListSettingsItem(0, 1, 0.1f, "{0:F1}") { title = LocalizationKeys.settings_input_brakeLinearity.Localized() };
            m_breakLinearity.onChangeValue += OnLinearityChange;
        }

        m_breakLinearity.value = setting.brakeLinearity;
        advancedSettingsList.AddItem(m_breakLinearity, false);

        if (m_handbrakeLinearity == null) {
            m_handbrakeLinearity = new TrackListSettingsItem(0, 1, 0.1f, "{0:F1}") { title = LocalizationKeys.settings_input_handbrakeLinearity.Localized() };
            m_handbrakeLinearity.onChangeValue += OnLinearityChange;
        }

        m_handbrakeLinearity.value = setting.handbrakeLinearity;
        advancedSettingsList.AddItem(m_handbrakeLinearity, false);

        if (m_clutchLinearity == null) {
            m_clutchLinearity = new TrackListSettingsItem(0, 1, 0.1f, "{0:F1}") { title = LocalizationKeys.settings_input_clutchLinearity.Localized() };
            m_clutchLinearity.onChangeValue += OnLinearityChange;
        }

        m_clutchLinearity.value = setting.clutchLinearity;
        advancedSettingsList.AddItem(m_clutchLinearity, false);

        if (m_cursorAcceleration == null) {
            m_cursorAcceleration = new TrackListSettingsItem(0, 1, 0.1f, "{0:F1}") { title = LocalizationKeys.settings_input_cursoracceleration.Localized() };
        }

        // Row layout is recalculated once, after every row is added. The selection goes to the
        // first row only when the list has one.
        advancedSettingsList.RecalcList();

        if (advancedSettingsList.GetCount() > 0) {
            advancedSettingsList.selectedIndex = 0;
        }
    }

    private void AdvancedUpdate() {

    }

    /// <summary>
    /// Steering assist lives in the global prefs, not in input Params, so it is saved immediately.
    /// The Params options are left to the Save call in OnDeactivate.
    /// </summary>
    private void OnSteerAssistentChange() {
        m_prefs.globals.steeringAssistent = (PrefsModels.GlobalModel.SteeringAssist)m_steeringAssist.index;
        m_prefs.globals.Save();

        advancedSettingsList.UpdateList();
    }

    /// <summary>
    /// Gearbox and clutch changes also raise GameEvents.GameSettingsInputUpdate. The vibration,
    /// feedback, angle and linearity handlers only write Params.
    /// </summary>
    private void OnAutomaticGearboxChange() {
        InputManager.settings.Params.automaticGearboxEnabled = m_gearboxType.index == 0;
        GameEvents.GameSettingsInputUpdate();

        advancedSettingsList.UpdateList();
    }

    private void OnAutomaticClutchChange() {
        InputManager.settings.Params.automaticClutchEnabled = m_clutchType.index == 0;
        GameEvents.GameSettingsInputUpdate();

        advancedSettingsList.UpdateList();
    }

    private void OnVibrationChange() {
        InputManager.settings.Params.vibrationEnabled = m_vibration.value;
        advancedSettingsList.UpdateList();
    }

    private void OnFeedbackChange() {
        InputManager.settings.Params.forceFeedback = m_feedback.value;
        advancedSettingsList.UpdateList();
    }

    /// <summary>
    /// Copies every slider value, force feedback included, into Params no matter which slider
    /// moved. After any one change Params therefore match all the sliders.
    /// </summary>
    private void OnLinearityChange() {
        InputSettings.Parameters setting = InputManager.settings.Params;

        setting.forceFeedback = m_feedback.value;
        setting.steeringDeadzone = m_steeringDeadzone.value;
        setting.steeringLinearity = m_steeringLinearity.value;
        setting.accLinearity = m_accLinearity.value;
        setting.brakeLinearity = m_breakLinearity.value;
        setting.clutchLinearity = m_clutchLinearity.value;
        setting.handbrakeLinearity = m_handbrakeLinearity.value;

        advancedSettingsList.UpdateList();
    }

    private void OnChangeSteeringAngle() {
        // The switch index is a position in m_steerAngleValue, so it maps back to the enum value
        // listed in BuildAdvancedInputSettings.
        InputManager.settings.Params.steeringWheelAngle = m_steerAngleValue[m_steeringAngle.index];
        advancedSettingsList.UpdateList();
    }

    /// <summary>
    /// Resets Params and rebuilds the list so every row shows the restored values. The steering
    /// assist row is reloaded from the global prefs, not from Params.
    /// </summary>
    public void ResetAdditional() {
        InputManager.settings.Params.Reset();
        BuildAdvancedInputSettings();
    }

    #region AdvancedNavigate

    /// <summary>
    /// Moves one row forward, clamped to the last row. An empty list gets -1, which the left/right
    /// handlers treat as no selection.
    /// </summary>
    private void NavigateAdvancedUp() {
        if (advancedSettingsList == null) {
            return;
        }

        if (advancedSettingsList.GetCount() == 0) {
            advancedSettingsList.selectedIndex = -1;
            return;
        }

        advancedSettingsList.selectedIndex++;

        if (advancedSettingsList.selectedIndex >= advancedSettingsList.GetCount()) {
            advancedSettingsList.selectedIndex = advancedSettingsList.GetCount() - 1;
        }
    }

    /// <summary>
    /// Moves one row back, clamped at 0; an empty list gets -1 as in NavigateAdvancedUp.
    /// </summary>
    private void NavigateAdvancedDown() {
        if (advancedSettingsList == null) {
            return;
        }

        if (advancedSettingsList.GetCount() == 0) {
            advancedSettingsList.selectedIndex = -1;
            return;
        }

        advancedSettingsList.selectedIndex--;

        if (advancedSettingsList.selectedIndex < 0) {
            advancedSettingsList.selectedIndex = 0;
        }

    }

    /// <summary>
    /// Steps the selected row to its previous value. With selectedIndex -1 nothing changes, but the
    /// list still redraws.
    /// </summary>
    private void NavigateAdvancedLeft() {
        if (advancedSettingsList == null) {
            return;
        }

        if (advancedSettingsList.selectedIndex > -1) {
            advancedSettingsList.items[advancedSettingsList.selectedIndex].PrevValue();
        }

        advancedSettingsList.UpdateList();
    }

    private void NavigateAdvancedRight() {
        if (advancedSettingsList == null) {
            return;
        }

        if (advancedSettingsList.selectedIndex > -1) {
            advancedSettingsList.items[advancedSettingsList.selectedIndex].NextValue();
        }

        advancedSettingsList.UpdateList();
    }

    #endregion
    #endregion
}
