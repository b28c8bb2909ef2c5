using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using GameInput;
using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Reading input, hotkeys and the input screens, driven by the keyboard the host feeds and by devices the
    // tests plug in (Rewired stand-in).
    public class InputTests : GameScene
    {
        private readonly List<string> m_exceptions = new List<string>();

        public InputTests()
        {
            Application.logMessageReceived += OnLog;
        }

        public override void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            base.Dispose();
        }

        private void OnLog(string text, string stack, LogType type)
        {
            if (type == LogType.Exception)
                m_exceptions.Add(text + "\n" + stack);
        }

        private static InputManager input => InputManager.instance;

        // The cfg is named by the signed-in Steam user.
        private string PlayerCfg()
        {
            using (var md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (var b in md5.ComputeHash(Encoding.UTF8.GetBytes(Steamworks.SteamStandIn.localSteamId.ToString())))
                    sb.Append(b.ToString("x2"));
                return Path.Combine(dataPath, "input_" + sb + ".cfg");
            }
        }

        private static void Hold(KeyCode key, bool down, int frames = 1)
        {
            Engine.SetKey(key, down);
            Engine.RunFrames(frames);
        }

        [Fact]
        public void Actions_follow_the_keyboard_and_a_gamepad_and_the_cfg_is_saved_when_the_game_quits()
        {
            Boot();
            Hold(KeyCode.W, true);
            Assert.Equal(1f, input.GetActionValue(ActionType.Accelerate));
            Assert.True(input.IsActionPressed(ActionType.Accelerate));
            Assert.Equal(GameInput.DeviceType.Keyboard, input.lastActionDevice);
            Engine.RunFrames(1);
            Assert.False(input.IsActionPressed(ActionType.Accelerate));
            Assert.True(input.IsActionHold(ActionType.Accelerate));
            Hold(KeyCode.W, false);
            Assert.True(input.IsActionReleased(ActionType.Accelerate));
            Assert.Equal(0f, input.GetActionValue(ActionType.Accelerate));

            Hold(KeyCode.A, true);
            Assert.Equal(-1f, input.GetActionValue(ActionType.Turn));
            Hold(KeyCode.D, true);
            Assert.Equal(0f, input.GetActionValue(ActionType.Turn));
            Hold(KeyCode.A, false);
            Hold(KeyCode.D, false);
            // NavUp falls back to its D-pad twin (Keypad 8 on the keyboard).
            Hold(KeyCode.Keypad8, true);
            Assert.True(input.IsActionHold(ActionType.NavUp));
            Hold(KeyCode.Keypad8, false);

            Joystick pad = ReInput.controllers.ConnectJoystick("Xbox One For Windows", JoystickKind.Gamepad);
            Engine.RunFrames(1);
            Assert.Equal("Xbox One For Windows#1", input.activeControllers[pad]);
            pad.SetAxis("Right Trigger", 1f);
            pad.SetAxis("Left Stick X", -0.5f);
            Engine.RunFrames(2);
            Assert.Equal(1f, input.GetActionValue(ActionType.Accelerate));
            Assert.Equal(GameInput.DeviceType.Gamepad, input.lastActionDevice);
            Assert.Same(pad, input.lastController);
            Assert.Equal(-0.5f, input.GetActionValue(ActionType.Turn), 3);
            InputManager.settings.Params.steeringDeadzone = 0.2f;
            Engine.RunFrames(1);
            Assert.Equal(-0.375f, input.GetActionValue(ActionType.Turn), 3);
            pad.ReleaseAll();

            Press(KeyCode.Escape);
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Assert.True(Engine.quitRequested);
            string cfg = File.ReadAllText(PlayerCfg());
            Assert.Contains("\"Xbox One For Windows#1\"", cfg);
            Assert.Contains("\"steeringDeadzone\":0.2", cfg);
            Assert.Empty(m_exceptions);
        }

        [Fact]
        public void A_bind_changed_in_the_players_cfg_is_in_force_after_boot_and_a_broken_cfg_falls_back_to_the_defaults()
        {
            File.WriteAllText(PlayerCfg(), "{\"devices\":{\"Keyboard#1\":{\"buttons\":[{\"bindType\":0,\"bindedAction\":"
                + (int)ActionType.Accelerate + ",\"elementName\":\"I\"}],\"axises\":[]}},\"Params\":{\"accLinearity\":0.5}}");
            Boot();
            Hold(KeyCode.W, true);
            Assert.Equal(0f, input.GetActionValue(ActionType.Accelerate));
            Hold(KeyCode.W, false);
            Hold(KeyCode.I, true);
            Assert.Equal(1f, input.GetActionValue(ActionType.Accelerate));
            Assert.Equal(0.5f, InputManager.settings.Params.accLinearity);
            Assert.Equal("I", input.GetActionBinds(ActionType.Accelerate));
            Hold(KeyCode.I, false);

            Host.StartScene.Reset(dataPath);
            File.WriteAllText(PlayerCfg(), "{\"devices\":{\"Keyboard#1\":{\"buttons\":[{\"bindType\"");
            Boot();
            Hold(KeyCode.W, true);
            Assert.Equal(1f, input.GetActionValue(ActionType.Accelerate));
            Assert.Equal("W", input.GetActionBinds(ActionType.Accelerate));
        }
    
        // The SETTINGS tab of the main menu, then the panel's fourth button (Input) by keys.
        private static UIInputSettingsContext OpenInputSettings()
        {
            Top<UIMainMenuContext>().OnSwitchToSettings();
            Engine.RunFrames(5);
            for (int i = 0; i < 3; i++)
                Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            return Top<UIInputSettingsContext>();
        }

        private static SettingsDevicesList Devices(UIInputSettingsContext screen)
        {
            return screen.GetComponentInChildren<SettingsDevicesList>();
        }

        [Fact]
        public void The_device_list_of_the_input_settings_follows_plugging_and_the_last_active_device()
        {
            Boot();
            UIInputSettingsContext screen = OpenInputSettings();
            SettingsDevicesList devices = Devices(screen);
            Assert.Single(devices.items);
            Assert.Equal("Keyboard", devices[0].deviceName);
            Assert.True(devices[0].deviceActived);
            Press(KeyCode.Return);
            Assert.IsType<UIInputBindsSettingsContext>(top);
            Press(KeyCode.Escape);
            Assert.Same(screen, top);

            Joystick pad = ReInput.controllers.ConnectJoystick("Xbox One For Windows", JoystickKind.Gamepad);
            Engine.RunFrames(2);
            Assert.Equal(2, devices.GetCount());
            Assert.Equal("Xbox One For Windows", devices[1].deviceName);
            Assert.Equal("Gamepad", devices[1].deviceType);
            pad.SetAxis("Right Stick X", 0.5f);
            Engine.RunFrames(2);
            Assert.True(devices[1].deviceActived);
            Assert.False(devices[0].deviceActived);

            Press(KeyCode.DownArrow);
            Assert.Equal(1, devices.selectedIndex);
            ReInput.controllers.DisconnectJoystick(pad);
            Engine.RunFrames(2);
            Assert.Single(devices.items);
            Assert.Same(ReInput.controllers.Keyboard, devices[0].controller);
            Assert.Same(screen, top);
            Assert.Empty(m_exceptions);
        }

        [Fact]
        public void The_advanced_input_settings_change_the_parameters_and_are_saved_when_the_screen_closes()
        {
            Boot();
            int inputUpdates = 0;
            GameEvents.OnGameSettingsInputUpdate.Subscribe(GameEventFlag.Global, e => inputUpdates++);
            UIInputSettingsContext screen = OpenInputSettings();
            Press(KeyCode.PageDown);
            Assert.Equal(1, screen.categoryIndex.value);

            // gearbox, clutch, assist, wheel angle, vibration, force, dead zone, then the five linearities
            KeyCode[] change = { KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.LeftArrow,
                KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.LeftArrow };
            foreach (KeyCode key in change)
            {
                Press(key);
                Press(KeyCode.DownArrow);
            }
            InputSettings.Parameters p = InputManager.settings.Params;
            Assert.False(p.automaticGearboxEnabled);
            Assert.False(p.automaticClutchEnabled);
            Assert.Equal(2, inputUpdates);
            Assert.Equal(PrefsModels.GlobalModel.SteeringAssist.AssistV1, DI.DependencyInjector.Resolve<GamePrefs>().globals.steeringAssistent);
            Assert.Equal(ESteeringWheelAngle.Angle720, p.steeringWheelAngle);
            Assert.False(p.vibrationEnabled);
            Assert.Equal(0.9f, p.forceFeedback, 3);
            Assert.Equal(0.1f, p.steeringDeadzone, 3);
            Assert.Equal(new[] { 0.9f, 0.9f, 0.9f, 0.9f, 0.9f },
                new[] { p.steeringLinearity, p.accLinearity, p.brakeLinearity, p.handbrakeLinearity, p.clutchLinearity }, new FloatNear());
            Press(KeyCode.Escape);
            Assert.IsType<UIMainMenuContext>(top);

            // Next launch: the cfg and the globals bring the values back; Reset on the screen restores the defaults.
            Reboot();
            p = InputManager.settings.Params;
            Assert.False(p.automaticGearboxEnabled);
            Assert.Equal(ESteeringWheelAngle.Angle720, p.steeringWheelAngle);
            Assert.Equal(0.9f, p.clutchLinearity, 3);
            Assert.Equal(PrefsModels.GlobalModel.SteeringAssist.AssistV1, DI.DependencyInjector.Resolve<GamePrefs>().globals.steeringAssistent);
            screen = OpenInputSettings();
            Press(KeyCode.PageDown);
            Assert.Equal(1, ((SwitchListSettingsItem)screen.advancedSettingsList[0]).index);
            Press(KeyCode.Keypad4);
            Assert.True(InputManager.settings.Params.automaticGearboxEnabled);
            Assert.Equal(0, ((SwitchListSettingsItem)screen.advancedSettingsList[0]).index);
            Assert.True(((ToggleListSettingsItem)screen.advancedSettingsList[4]).value);
            Assert.Empty(m_exceptions);
        }

        // Return on the device list opens the binds of the selected device.
        private static UIInputBindsSettingsContext OpenBinds(int device = 0)
        {
            UIInputSettingsContext screen = OpenInputSettings();
            Devices(screen).selectedIndex = device;
            Press(KeyCode.Return);
            return Top<UIInputBindsSettingsContext>();
        }

        private static SettingsInputList Rows(UIInputBindsSettingsContext binds)
        {
            return (SettingsInputList)PrefabRecipes.GetField(binds, "m_list");
        }

        [Fact]
        public void A_typed_key_reaches_the_top_screens_hotkey_once_and_a_held_key_repeats()
        {
            Boot();
            SettingsInputList rows = Rows(OpenBinds());
            Assert.Equal(15, rows.GetCount());
            Press(KeyCode.DownArrow, 30);
            Assert.Equal(1, rows.selectedIndex);

            // Held: the first repeat after 0.3 s, then every 0.08 s.
            var times = new List<float>();
            Engine.SetKey(KeyCode.DownArrow, true);
            float down = Time.unscaledTime + Time.fixedDeltaTime;
            for (int i = 0; i < 35; i++)
            {
                int before = rows.selectedIndex;
                Engine.RunFrames(1);
                if (rows.selectedIndex != before)
                    times.Add(Time.unscaledTime);
            }
            Engine.SetKey(KeyCode.DownArrow, false);
            Engine.RunFrames(2);
            Assert.InRange(times.Count, 5, 6);
            Assert.InRange(times[1] - down, 0.299f, 0.321f);
            for (int i = 2; i < times.Count; i++)
                Assert.InRange(times[i] - times[i - 1], 0.079f, 0.101f);

            // A gamepad stick presses past 0.8 and releases under 0.6; its D-pad stands in for the stick.
            Joystick pad = ReInput.controllers.ConnectJoystick("Xbox One For Windows", JoystickKind.Gamepad);
            int at = rows.selectedIndex;
            pad.SetAxis("Left Stick Y", -1f);
            Engine.RunFrames(3);
            pad.SetAxis("Left Stick Y", -0.7f);
            Engine.RunFrames(3);
            pad.SetAxis("Left Stick Y", -0.9f);
            Engine.RunFrames(3);
            Assert.Equal(at + 1, rows.selectedIndex);
            pad.SetAxis("Left Stick Y", -0.5f);
            Engine.RunFrames(3);
            pad.SetAxis("Left Stick Y", -0.9f);
            Engine.RunFrames(3);
            pad.SetAxis("Left Stick Y", 0f);
            pad.SetButton("D-Pad Down", true);
            Engine.RunFrames(3);
            Assert.Equal(at + 3, rows.selectedIndex);
            Assert.Empty(m_exceptions);
        }

        [Fact]
        public void Hotkeys_of_a_screen_are_blocked_under_a_dialog_and_while_an_input_field_has_focus()
        {
            Boot();
            UIInputBindsSettingsContext binds = OpenBinds();
            SettingsInputList rows = Rows(binds);
            Press(KeyCode.Keypad4);
            Assert.IsAssignableFrom<UIBaseDialogContext>(top);
            Press(KeyCode.DownArrow);
            Assert.Equal(0, rows.selectedIndex);
            Press(KeyCode.Escape);
            Assert.Same(binds, top);
            Press(KeyCode.DownArrow);
            Assert.Equal(1, rows.selectedIndex);

            var field = new GameObject("field", typeof(RectTransform)).AddComponent<TMPro.TMP_InputField>();
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(field.gameObject);
            Assert.True(field.isFocused);
            Press(KeyCode.DownArrow);
            Assert.Equal(1, rows.selectedIndex);
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            Press(KeyCode.DownArrow);
            Assert.Equal(2, rows.selectedIndex);
            Assert.Empty(m_exceptions);
        }

        private static string Bound(SettingsInputList rows, int row)
        {
            rows[row].UpdateBindsName();
            return rows[row].GetElementName();
        }

        [Fact]
        public void Binding_a_key_by_pressing_it_with_refusal_of_a_busy_key_clearing_and_device_reset()
        {
            Boot();
            SettingsInputList rows = Rows(OpenBinds());
            Assert.Equal("W", Bound(rows, 0));
            Assert.DoesNotContain(rows.items, r => r.title.StartsWith("input_action_"));

            // Accelerate: Return opens the polling dialog, the next key pressed is bound.
            Press(KeyCode.Return);
            Assert.IsType<UIPollingInputDialogContext>(top);
            Press(KeyCode.I);
            Assert.IsType<UIInputBindsSettingsContext>(top);
            Assert.True(HotkeyManager.IsSleeping());
            Engine.RunSeconds(0.3f);
            Assert.Equal("I", Bound(rows, 0));
            Hold(KeyCode.W, true);
            Assert.Equal(0f, input.GetActionValue(ActionType.Accelerate));
            Hold(KeyCode.W, false);

            // Escape leaves the bind as it was.
            Press(KeyCode.Return);
            Assert.IsType<UIPollingInputDialogContext>(top);
            Press(KeyCode.Escape);
            Assert.IsType<UIInputBindsSettingsContext>(top);
            Assert.Equal("I", Bound(rows, 0));
            Engine.RunSeconds(0.5f);

            // Brake on D (bound to steering right): refused, refused again too soon (0.04 s) and too late (3.1 s),
            // taken on a second press 0.5 s after the last.
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            var dialog = Top<UIPollingInputDialogContext>();
            var busy = (Binding.Base.Property<string>)PrefabRecipes.GetField(dialog, "replaceText");
            Press(KeyCode.D, 2);
            Assert.NotEqual("", busy.value);
            Press(KeyCode.D, 2);
            Engine.RunSeconds(3.1f);
            Press(KeyCode.D, 2);
            Assert.Same(dialog, top);
            Assert.Equal("S", Bound(rows, 1));
            Engine.RunSeconds(0.5f);
            Press(KeyCode.D);
            Assert.IsType<UIInputBindsSettingsContext>(top);
            Assert.Equal("D", Bound(rows, 1));
            Engine.RunSeconds(0.5f);
            Assert.Equal("", Bound(rows, 3));
            Hold(KeyCode.D, true);
            Assert.Equal(1f, input.GetActionValue(ActionType.Brake));
            Assert.Equal(0f, input.GetActionValue(ActionType.Turn));
            Hold(KeyCode.D, false);

            // The left half of steering takes a key of its own.
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Press(KeyCode.J);
            Assert.Equal("J", Bound(rows, 2));
            Hold(KeyCode.J, true);
            Assert.Equal(-1f, input.GetActionValue(ActionType.Turn));
            Hold(KeyCode.J, false);
            Engine.RunSeconds(0.5f);
            Press(KeyCode.UpArrow);

            // X clears the selected bind.
            Press(KeyCode.X);
            Assert.Equal("", Bound(rows, 1));
            Assert.Equal("NONE", input.GetActionBinds(ActionType.Brake));

            // Reset (DPad left) asks first; OK brings the defaults back.
            Press(KeyCode.Keypad4);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Assert.IsType<UIInputBindsSettingsContext>(top);
            Assert.Equal("W", input.GetActionBinds(ActionType.Accelerate));
            Assert.Equal("S", input.GetActionBinds(ActionType.Brake));
            Assert.Equal("W", Bound(rows, 0));
            Assert.Empty(m_exceptions);
        }

        [Fact]
        public void Calibrating_a_wheel_axis_records_its_range_and_inverts_it_and_another_axis_can_be_picked()
        {
            Boot();
            Joystick wheel = ReInput.controllers.ConnectJoystick("Thrustmaster T300RS", JoystickKind.Wheel, false);
            Engine.RunFrames(2);
            SettingsInputList rows = Rows(OpenBinds(1));
            Assert.Equal("Wheel", Bound(rows, 2));
            Press(KeyCode.DownArrow);
            Press(KeyCode.DownArrow);

            // Y opens the calibration of the selected axis; X starts and ends recording.
            Press(KeyCode.Y);
            var calibration = Top<UICalibrationInputDialogContext>();
            Press(KeyCode.X);
            Assert.True(calibration.calibrationMode.value);
            wheel.SetAxis("Wheel", -0.8f);
            Engine.RunFrames(2);
            wheel.SetAxis("Wheel", 0.6f);
            Engine.RunFrames(2);
            Press(KeyCode.X);
            Assert.False(calibration.calibrationMode.value);
            Assert.Equal(-800f, calibration.min.value);
            Assert.Equal(600f, calibration.max.value);
            Assert.Equal(1f, input.GetActionValue(ActionType.Turn), 3);
            wheel.SetAxis("Wheel", -0.1f);
            Engine.RunFrames(2);
            Assert.Equal(0f, input.GetActionValue(ActionType.Turn), 3);

            Press(KeyCode.Y);
            Assert.True(calibration.invert.value);
            wheel.SetAxis("Wheel", 0.6f);
            Engine.RunFrames(2);
            Assert.Equal(-1f, input.GetActionValue(ActionType.Turn), 3);
            Press(KeyCode.Escape);
            Assert.IsType<UIInputBindsSettingsContext>(top);

            // DPad right lists every axis with its live value; Return binds the selected one (Accelerate on the clutch pedal).
            Press(KeyCode.UpArrow);
            Press(KeyCode.UpArrow);
            Press(KeyCode.Keypad6);
            var picker = Top<UISelectAxisContext>();
            int clutch = picker.list.items.FindIndex(a => a.device == wheel && a.title == "Clutch");
            wheel.SetAxis("Clutch", 0.25f);
            Engine.RunFrames(2);
            Assert.Equal(250, picker.list[clutch].currentAxis);
            Assert.Equal(-1, picker.list.selectedIndex);
            for (int i = 0; i <= clutch; i++)
                Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Assert.IsType<UIInputBindsSettingsContext>(top);
            Assert.Equal("Clutch", Bound(rows, 0));
            wheel.SetAxis("Clutch", 1f);
            Engine.RunFrames(2);
            Assert.Equal(1f, input.GetActionValue(ActionType.Accelerate));
            Assert.Empty(m_exceptions);
        }

        [Fact]
        public void The_input_overlay_shows_the_action_values_against_the_car_on_r_input()
        {
            Boot();
            Top<UIMainMenuContext>().GoToTraining();
            Engine.RunFrames(3);
            Press(KeyCode.Return);
            Assert.True(Engine.RunUntil(() => States.current is BaseRaceState, 3000));
            ContextOwner owner = ((BaseGameState)States.current).contextOwner;
            // Shown once by the race it registers r_input and hides while the cvar is off.
            Assert.False(owner.IsActive<UIInputOverlayContext>());
            // The command typed in the console, which the console key opens and closes.
            System.Action<string> command = line =>
            {
                Press(KeyCode.BackQuote);
                Assert.True(owner.IsActive<UIConsoleUGUIContext>());
                Engine.TypeText(line);
                Engine.RunFrames(1);
                Press(KeyCode.Return);
                Press(KeyCode.BackQuote);
                Assert.False(owner.IsActive<UIConsoleUGUIContext>());
            };

            command("r_input 1");
            Engine.SetKey(KeyCode.W, true);
            Engine.SetKey(KeyCode.D, true);
            Engine.RunFrames(10);
            Assert.True(owner.IsActive<UIInputOverlayContext>());
            var overlay = owner.Get<UIInputOverlayContext>();
            Assert.Equal(1f, overlay.accel.value);
            Assert.Equal(1f, overlay.steer.value);
            Assert.Equal(1f, overlay.accelI.value);
            Assert.True(overlay.steerLI.value > 0f);
            Assert.False(overlay.momentVisible.value);
            Engine.SetKey(KeyCode.W, false);
            Engine.SetKey(KeyCode.D, false);

            command("r_input 0");
            Assert.False(owner.IsActive<UIInputOverlayContext>());
            Assert.Empty(m_exceptions);
        }

        private class FloatNear : IEqualityComparer<float>
        {
            public bool Equals(float a, float b) { return Mathf.Abs(a - b) < 0.001f; }
            public int GetHashCode(float f) { return 0; }
        }
}
}
