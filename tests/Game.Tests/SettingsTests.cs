using System.Linq;
using DI;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class SettingsTests : GameScene
    {
        private readonly ITestOutputHelper m_out;

        public SettingsTests(ITestOutputHelper output)
        {
            m_out = output;
        }

        private void Dump(string what)
        {
            m_out.WriteLine(what + ": state " + States.current + " top " + top + " ts " + Time.timeScale);
            var d = top as UIBaseDialogContext;
            if (d != null) m_out.WriteLine("  dialog " + d.title.value + " : " + string.Join("|", d.buttons.Select(b => (b.selected.value ? "*" : "") + b.text.value)));
            var gs = top as UIGeneralSettingsContext;
            if (gs != null)
                foreach (var item in gs.gameSettingsList.items) m_out.WriteLine("  " + item.title + " = " + item.GetCurrentValueTitle());
        }

        [Fact]
        public void Explore_console()
        {
            Boot();
            var owner = ((BaseGameState)States.current).contextOwner;
            UIConsoleUGUIContext.Toggle(owner);
            Engine.RunFrames(3);
            Dump("console");
            m_out.WriteLine("locked " + GameInput.InputManager.IsInputLocked());
            Engine.TypeText("r_fov 75");
            Engine.RunFrames(2);
            Press(KeyCode.Return);
            Dump("after cmd");
            m_out.WriteLine("fov " + GameConsole.Float["r_fov"] + " display: " + string.Join(" / ", GameConsole.display));
            var hist = (UnityEngine.UI.Text)typeof(UIConsoleUGUIContext).GetField("m_textHistory", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(top);
            var line = (TMPro.TMP_InputField)typeof(UIConsoleUGUIContext).GetField("m_commandLine", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(top);
            m_out.WriteLine("history text: " + hist.text + " | line '" + line.text + "'");
            Engine.TypeText("r_fov");
            Engine.RunFrames(2);
            Press(KeyCode.Return);
            m_out.WriteLine("history text: " + hist.text + " | line '" + line.text + "'");
            Press(KeyCode.UpArrow);
            m_out.WriteLine("up: line '" + line.text + "'");
            Press(KeyCode.UpArrow);
            m_out.WriteLine("up: line '" + line.text + "'");
            Press(KeyCode.DownArrow);
            m_out.WriteLine("down: line '" + line.text + "'");
            line.text = "";
            Engine.TypeText("r_fov_c");
            Engine.RunFrames(2);
            Press(KeyCode.Tab);
            m_out.WriteLine("tab: line '" + line.text + "'");
            line.text = "";
            Engine.TypeText(">75");
            Engine.RunFrames(3);
            m_out.WriteLine("filter: " + hist.text);
            Press(KeyCode.Escape);
            Dump("esc");
            m_out.WriteLine("locked " + GameInput.InputManager.IsInputLocked());
        }

        [Fact]
        public void Explore_graphics()
        {
            Boot();
            Top<UIMainMenuContext>().OnSwitchToSettings();
            Engine.RunFrames(10);
            Press(KeyCode.DownArrow);
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            var gq = DependencyInjector.Resolve<GraphicsQuality>();
            m_out.WriteLine($"screen {Screen.width}x{Screen.height} fs {Screen.fullScreen} res list {string.Join(",", gq.supportedResolutionList)} vsync {QualitySettings.vSyncCount} fov {GameConsole.Float["r_fov"]}");
            Dump("graphics");
            Press(KeyCode.LeftArrow); Press(KeyCode.DownArrow); // resolution
            Press(KeyCode.LeftArrow); Press(KeyCode.DownArrow); // fullscreen
            Press(KeyCode.RightArrow); Press(KeyCode.DownArrow); // fov
            Press(KeyCode.RightArrow); Press(KeyCode.DownArrow); // fov cockpit
            Press(KeyCode.LeftArrow); Press(KeyCode.DownArrow); // smoke
            Press(KeyCode.LeftArrow); Press(KeyCode.DownArrow); // vsync
            Dump("changed");
            m_out.WriteLine($"vsync {QualitySettings.vSyncCount} fov {GameConsole.Float["r_fov"]} {GameConsole.Float["r_fov_cockpit"]} smoke {gq.smokeLevel}");
            Press(KeyCode.RightArrow); // overall
            Dump("overall");
            Press(KeyCode.Escape);
            Dump("esc");
            m_out.WriteLine($"saved aa {gq.antiAliasing} fs {gq.fullscreen} res {gq.resolution} quality {gq.settings.qualityLevel}");
            Press(KeyCode.RightArrow);
            Dump("right");
            Press(KeyCode.Return);
            Dump("return");
            Engine.RunUntil(() => States.current is GarageGUIState, 3000);
            m_out.WriteLine($"after restart screen {Screen.width}x{Screen.height} fs {Screen.fullScreen} aa {QualitySettings.antiAliasing} shadows {QualitySettings.shadows} vsync {QualitySettings.vSyncCount}");
            m_out.WriteLine($"saved aa {gq.antiAliasing} fs {gq.fullscreen} res {gq.resolution} quality {gq.settings.qualityLevel} smoke {gq.smokeLevel}");
        }

        [Fact]
        public void Explore_game()
        {
            Boot();
            Top<UIMainMenuContext>().OnSwitchToSettings();
            Engine.RunFrames(10);
            Press(KeyCode.Return);
            Dump("game");
            KeyCode[] flips = { KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.LeftArrow };
            foreach (var k in flips) { Press(k); Press(KeyCode.DownArrow); }
            Dump("changed");
            Press(KeyCode.Escape);
            Dump("esc");
            Engine.RunFrames(10);
            Dump("esc+10");
            var g = DependencyInjector.Resolve<GamePrefs>().globals;
            m_out.WriteLine($"ghost {g.showGhost} kmh {g.speedKmh} minimap {g.showMinimap} prem {g.showPrimiumStatus} chat {g.chatSingleplayer} mirror {g.isRearviewMirrorVisible} dyn {g.camDynamic} cock {g.camCockpit} incl {g.inclinometerMode} orbit {g.cameraOrbitStick} cross {g.crossPlatformPlay}");
            Press(KeyCode.RightArrow);
            Dump("right");
            Press(KeyCode.Return);
            Dump("return");
            Engine.RunUntil(() => States.current is GarageGUIState, 3000);
            Engine.RunFrames(10);
            Dump("restarted");
            g = DependencyInjector.Resolve<GamePrefs>().globals;
            m_out.WriteLine($"ghost {g.showGhost} kmh {g.speedKmh} minimap {g.showMinimap} prem {g.showPrimiumStatus} chat {g.chatSingleplayer} mirror {g.isRearviewMirrorVisible} dyn {g.camDynamic} cock {g.camCockpit} incl {g.inclinometerMode} orbit {g.cameraOrbitStick} cross {g.crossPlatformPlay}");
            m_out.WriteLine(LocalizationKeys.Ok.Localized() + " " + LocalizationService.languageMeta.title);
            Top<UIMainMenuContext>().OnSwitchToSettings();
            Engine.RunFrames(10);
            Press(KeyCode.Return);
            Dump("game again");
        }
    }
}
