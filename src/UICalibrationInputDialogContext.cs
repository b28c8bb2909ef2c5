/*
 * Edits the calibration of one axis input bind. SetBindData supplies the bind item. Each frame,
 * Update reads the axis raw value, widens min and max while calibration mode is on, and writes the
 * results into the bind. UpdateBindData then copies the bind into the bindable properties the
 * dialog shows. The bind holds axis values scaled by 1000, while the element keeps unscaled
 * values, so the manual min and max dialogs multiply by 0.001 when writing back. Bottom hints are
 * rebuilt whenever calibration mode changes, because the X hint text depends on it.
 */
using System;
using Binding;
using Binding.Base;

[GameHotkeyBlocker(true)]
public class UICalibrationInputDialogContext : BaseBindingBehaviourTarget
{
    UIInputBindsSettingsContext m_bindsContext;
    InputSettingsListItem m_itemCalibration;
    public GameInput.InputManager input { get; } = GameInput.InputManager.instance;

    public Action onDeactivate;

    public Property<string> titleElement = new StringProperty();
    public Property<bool> calibrationMode = new BoolProperty(false);
    public Property<bool> invert = new BoolProperty();
    public Property<float> min = new FloatProperty();
    public Property<float> max = new FloatProperty();

    public Property<float> currentValue = new FloatProperty();
    public Property<float> currentNormalizedValue = new FloatProperty();

    protected override void OnActivate()
    {
        base.OnActivate();
        UpdateBottomPanel();
        m_bottomPanelContext.BringForwardByDepth();
    }

    protected override void OnDeactivate()
    {
        onDeactivate.SafeCall();

        base.OnDeactivate();
    }

    private void Update()
    {
        // Does nothing until SetBindData provides an item whose bind has an axis element.
        var itemBind = m_itemCalibration?.bind;
        if (itemBind?.elementAxis != null)
        {
            var bind = itemBind;
            var element = bind.elementAxis;
            var currentValue = element.GetRAWValueAsFloat();

            bind.setPropsMode = true;
            bind.invert = element.invert;
            // Values are scaled to thousandths: a raw value of 0.5234 is stored as Round(523.4).
            bind.currentAxis = MathTools.Round(currentValue * 1000f);
            // During calibration the element's range only grows. For example, min 0.1 and a raw
            // value of -0.2 give min -0.2.
            if (bind.calibrationMode)
            {
                element.minValue = UnityEngine.Mathf.Min(element.minValue, currentValue);
                element.maxValue = UnityEngine.Mathf.Max(element.maxValue, currentValue);
            }
            bind.minAxis = MathTools.Round(element.minValue * 1000f);
            bind.maxAxis = MathTools.Round(element.maxValue * 1000f);
            bind.currentNormalizedAxis = element.GetCurvedValue(bind.action);
            bind.setPropsMode = false;
            UpdateBindData();
        }
    }

    private void UpdateBottomPanel()
    {
        var actions = new System.Collections.Generic.List<ActionHintData>();

        actions.AddRange(new[] {
            new ActionHintData
            {
                hint = LocalizationKeys.nav_hint_goto_back.Localized(),
                type = GameInput.ActionType.NavCancelBtnB,
                action = NavCancel
            },
            new ActionHintData
            {
                hint = LocalizationKeys.nav_hint_input_settings_calibration_inversion.Localized(),
                type = GameInput.ActionType.NavAdditional1BtnY,
                action = NavInversion
            }
        });

        // The X hint reads begin or end depending on calibrationMode. Both versions call
        // SwitchCalibration.
        actions.Add(calibrationMode.value
            ? new ActionHintData
            {
                hint = LocalizationKeys.nav_hint_input_settings_calibration_end.Localized(),
                type = GameInput.ActionType.NavAdditional0BtnX,
                action = SwitchCalibration
            }
            : new ActionHintData
            {
                hint = LocalizationKeys.nav_hint_input_settings_calibration_begin.Localized(),
                type = GameInput.ActionType.NavAdditional0BtnX,
                action = SwitchCalibration
            });

        ShowBottomPanel(actions.ToArray());
    }

    public void ShowMinDialog()
    {
        // Manual entry is refused while calibrating, since Update keeps rewriting the range each
        // frame.
        if (calibrationMode.value)
        {
            GUICommonGodVoice.ShowText(LocalizationKeys.input_settings_calibration_warning.Localized());
            return;
        }
        BindData itemBind = m_itemCalibration?.bind;
        // The entered integer is in thousandths: typing 250 stores minAxis 250 and sets the
        // element's minValue to 0.25.
        UIMessageBox.ShowInputDialog(LocalizationKeys.input_settings_input_min_value_text.Localized(), itemBind.minAxis.ToString(), null, UnityEngine.UI.InputField.ContentType.IntegerNumber,
            () => { }, LocalizationKeys.Cancel.Localized(),
            (string number) => { itemBind.minAxis = Convert.ToSingle(number); m_itemCalibration.bind.elementAxis.minValue = itemBind.minAxis * 0.001f; UpdateBindData(); },
            LocalizationKeys.Ok.Localized());
    }

    public void ShowMaxDialog()
    {
        if (calibrationMode.value)
        {
            GUICommonGodVoice.ShowText(LocalizationKeys.input_settings_calibration_warning.Localized());
            return;
        }
        BindData itemBind = m_itemCalibration?.bind;
        // Uses the same scaling as the minimum: entering 900 sets the element's maxValue to 0.9.
        UIMessageBox.ShowInputDialog(LocalizationKeys.input_settings_input_max_value_text.Localized(), itemBind.maxAxis.ToString(), null, UnityEngine.UI.InputField.ContentType.IntegerNumber,
            () => { }, LocalizationKeys.Cancel.Localized(),
            (string number) => { itemBind.maxAxis = Convert.ToSingle(number); m_itemCalibration.bind.elementAxis.maxValue = itemBind.maxAxis * 0.001f; UpdateBindData(); },
            LocalizationKeys.Ok.Localized());
    }

    public void SetBindData(UIInputBindsSettingsContext context, InputSettingsListItem item)
    {
        m_bindsContext = context;
        m_itemCalibration = item;
        // Refreshes the shown properties immediately instead of waiting for the next Update.
        UpdateBindData();
    }

    void UpdateBindData()
    {
        var itemBind = m_itemCalibration?.bind;
        if (itemBind?.elementAxis != null)
        {
            var bind = itemBind;
            ApplyTitleLocalization(bind.baseElement.elementId);
            calibrationMode.value = bind.calibrationMode;
            invert.value = bind.invert;
            min.value = bind.minAxis;
            max.value = bind.maxAxis;
            currentValue.value = bind.currentAxis;
            currentNormalizedValue.value = bind.currentNormalizedAxis;
        }
    }

    void ApplyTitleLocalization(string bindName)
    {
        if (string.IsNullOrEmpty(bindName)) return;
        // Builds a key from the element id, so "Left Stick X" becomes "bind_left_stick_x". The
        // localized text is used when that key exists; otherwise the raw id is shown.
        var locName = "bind_" + bindName.Replace(' ', '_').ToLower();
        if (LocalizationService.IsKeyExist(locName))
            bindName = new LocalizationKeys.Key(locName).Localized();
        titleElement.value = bindName;
    }

    public void SwitchCalibration()
    {
        if (m_itemCalibration?.bind != null)
        {
            // After the item's Calibration call, the properties and hints are read again, because
            // the X hint depends on calibrationMode.
            m_itemCalibration.Calibration();
            UpdateBindData();
            UpdateBottomPanel();
        }
    }

    public void NavCancel()
    {
        // Leaving while calibrating first calls SwitchCalibration to end calibration, then hides.
        if (calibrationMode.value)
        {
            SwitchCalibration();
        }

        Hide();
    }

    public void NavInversion()
    {
        if (m_itemCalibration != null)
        {
            var bind = m_itemCalibration.bind;
            // Inversion is flipped on both the bind and its axis element. The shown invert
            // property follows on the next Update through UpdateBindData.
            bind.invert = !bind.invert;
            bind.elementAxis.invert = bind.invert;
        }
    }
}
