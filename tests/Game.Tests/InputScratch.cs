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
            top.owner.HideStackAndPush<UIInputSettingsContext>();
            Engine.RunFrames(3);
            Press(KeyCode.Return);
            Press(KeyCode.Return);
            Press(KeyCode.I);
            o.WriteLine("after I top " + top.GetType().Name);
            var f = typeof(HotkeyManager).GetField("m_ownerStack", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            foreach (var c in (System.Collections.IList)f.GetValue(null)) o.WriteLine(" owner " + c);
            var hk = typeof(HotkeyManager).GetField("m_activeHotkeys", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            foreach (var a in (System.Collections.IList)hk.GetValue(null)) {
                var t = a.GetType().GetField("type").GetValue(a);
                var nodes = (System.Collections.IList)a.GetType().GetField("nodes").GetValue(a);
                foreach (var n in nodes) o.WriteLine(" hk " + t + " " + n.GetType().GetField("owner").GetValue(n) + " el " + n.GetType().GetField("elementOwner").GetValue(n));
            }
            o.WriteLine("locked " + InputManager.IsInputLocked());
            Press(KeyCode.Return);
            o.WriteLine("top " + top.GetType().Name + " ts " + Time.timeScale + " sleeping " + HotkeyManager.IsSleeping());
            Engine.PressKey(KeyCode.Escape);
            for (int i = 0; i < 40; i++) { Engine.RunFrames(1); o.WriteLine(i + " top " + top.GetType().Name + " sleeping " + HotkeyManager.IsSleeping() + " t " + Time.unscaledTime); }
        }
    }
}
