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
    // Issue 6: reading input, hotkeys and the input screens, driven by the keyboard the host feeds and by devices the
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

            Engine.Reset();
            Host.StartScene.Reset(dataPath);
            File.WriteAllText(PlayerCfg(), "{\"devices\":{\"Keyboard#1\":{\"buttons\":[{\"bindType\"");
            Boot();
            Hold(KeyCode.W, true);
            Assert.Equal(1f, input.GetActionValue(ActionType.Accelerate));
            Assert.Equal("W", input.GetActionBinds(ActionType.Accelerate));
        }
    }
}
