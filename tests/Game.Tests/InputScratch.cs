using GameInput;
using Rewired;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class InputScratch : GameScene
    {
        private readonly ITestOutputHelper o;
        public InputScratch(ITestOutputHelper o) { this.o = o; }

        [Fact]
        public void Explore()
        {
            Boot();
            var menu = Top<UIMainMenuContext>();
            menu.OnSwitchToSettings();
            Engine.RunFrames(3);
            o.WriteLine("panel: " + (menu.settingsBtnsPanel != null));
            menu.owner.HideStackAndPush<UIInputSettingsContext>();
            Engine.RunFrames(5);
            o.WriteLine(Host.ScreenPrinter.Print());
            var ctx = Top<UIInputSettingsContext>();
            var list = ctx.GetComponentInChildren<SettingsDevicesList>();
            o.WriteLine("devices " + list.GetCount() + " sel " + list.selectedIndex);
            var pad = ReInput.controllers.ConnectJoystick("Xbox One For Windows", JoystickKind.Gamepad);
            Engine.RunFrames(3);
            o.WriteLine("devices " + list.GetCount() + " sel " + list.selectedIndex);
            Press(KeyCode.DownArrow);
            o.WriteLine("devices " + list.GetCount() + " sel " + list.selectedIndex);
            ReInput.controllers.DisconnectJoystick(pad);
            Engine.RunFrames(3);
            o.WriteLine("devices " + list.GetCount() + " sel " + list.selectedIndex);
            Press(KeyCode.Return);
            Engine.RunFrames(3);
            o.WriteLine(Host.ScreenPrinter.Print());
        }
    }
}
