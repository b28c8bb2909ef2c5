using System.Linq;
using DI;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The settings hub, its pages, the credits and the console, opened as the game opens them.
    public class SettingsTests : GameScene
    {
        // Buttons of the settings panel, top down.
        private const int Game = 0, Sounds = 1, Graphics = 2, Input = 3, Dlc = 4, Credits = 6, Exit = 7;

        private static UIGeneralSettingsContext page
        {
            get { return Top<UIGeneralSettingsContext>(); }
        }

        // The SETTINGS tab of the main menu's top panel, then the panel's button by keys.
        private static void OpenFromMainMenu(int button)
        {
            Top<UIMainMenuContext>().OnSwitchToSettings();
            Engine.RunFrames(5);
            for (int i = 0; i < button; i++)
                Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
        }

        private static string[] Rows()
        {
            return page.gameSettingsList.items.Select(i => i.GetCurrentValueTitle()).ToArray();
        }

        // Left or Right on each row from the top.
        private static void ChangeRows(params KeyCode[] keys)
        {
            foreach (KeyCode key in keys)
            {
                Press(key);
                Press(KeyCode.DownArrow);
            }
        }

        private static void AnswerOk()
        {
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
        }

        [Fact]
        public void Settings_open_from_the_main_menu_and_the_pause_menu_through_their_button_panels()
        {
            Boot();
            OpenFromMainMenu(Game);
            Assert.Equal(LocalizationKeys.settings_game_lang.Localized(), page.gameSettingsList.items[0].title);
            Press(KeyCode.Escape);
            Assert.Equal(2, Top<UIMainMenuContext>().indexCategory.value);

            OpenFromMainMenu(Graphics);
            Assert.True(page.graphicsSettings.value);
            Press(KeyCode.Escape);
            OpenFromMainMenu(Input);
            Assert.IsType<UIInputSettingsContext>(top);
            Press(KeyCode.Escape);
            OpenFromMainMenu(Dlc);
            Assert.Equal("webpage:https://store.steampowered.com/dlc/" + SteamUtils.GetAppID().m_AppId, SteamStandIn.overlayActivations.Last().ToString());

            InGameMenuState.Show();
            Engine.RunFrames(5);
            Press(KeyCode.X);
            Assert.IsType<UISettingsContext>(top);
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Assert.Equal(LocalizationKeys.settings_sound_music.Localized(), page.gameSettingsList.items[0].title);
            Press(KeyCode.Escape);
            Assert.IsType<UISettingsContext>(top);
        }

        [Fact]
        public void Game_settings_are_saved_on_back_and_read_back_after_the_restart_the_language_change_offers()
        {
            Boot();
            OpenFromMainMenu(Game);
            Assert.Equal(new[] { "English", "On", "Off", "On", "On", "On", "Off", "On", "km/h", "Auto hide", "Right stick", "On" }, Rows());
            ChangeRows(KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.LeftArrow,
                KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.LeftArrow);
            PrefsModels.GlobalModel globals = prefs.globals;

            Press(KeyCode.Escape);
            Assert.False(globals.camDynamic || globals.showGhost || globals.showMinimap || globals.showPrimiumStatus || globals.chatSingleplayer
                         || globals.speedKmh || globals.crossPlatformPlay);
            Assert.True(globals.camCockpit && globals.isRearviewMirrorVisible);
            Assert.Equal(PrefsModels.GlobalModel.InclinometerMode.Off, globals.inclinometerMode);
            Assert.Equal(0, globals.cameraOrbitStick);
            UIBaseDialogContext question = Assert.IsAssignableFrom<UIBaseDialogContext>(top);
            Assert.Equal(LocalizationKeys.apply_changes_and_restart.Localized(), question.title.value);

            AnswerOk();
            Assert.True(Engine.RunUntil(() => States.current is GarageGUIState, 3000));
            Engine.RunFrames(10);
            Assert.NotSame(globals, prefs.globals);
            Assert.Equal(SystemLanguage.German, LocalizationService.languageMeta.languageType);
            OpenFromMainMenu(Game);
            Assert.Equal("Sprache", page.gameSettingsList.items[0].title);
            Assert.Equal(new[] { "Deutsch", "Aus", "An", "Aus", "Aus", "Aus", "An", "Aus", "mph", "Aus", "Linker Stick", "Aus" }, Rows());
        }

        [Fact]
        public void Graphics_settings_apply_and_are_saved_with_a_restart_that_applies_the_rest()
        {
            Boot();
            GraphicsQuality graphics = DependencyInjector.Resolve<GraphicsQuality>();
            float fov = GameConsole.Float["r_fov"];
            OpenFromMainMenu(Graphics);
            Assert.Equal(new[] { "1920x1080", "On" }, Rows().Take(2));

            // resolution, fullscreen, FOV, cockpit FOV, smoke, vsync; then the overall slider to the top
            ChangeRows(KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.LeftArrow);
            Assert.Equal(fov + 1, GameConsole.Float["r_fov"]);
            Assert.Equal(0, graphics.smokeLevel);
            Assert.Equal(0, QualitySettings.vSyncCount);
            Press(KeyCode.RightArrow);
            Assert.Equal(new[] { "Very high", "Very high", "Very high", "Very high", "On", "Very high", "High", "High", "High" }, Rows().Skip(7));

            Press(KeyCode.Escape);
            UIBaseDialogContext question = Assert.IsAssignableFrom<UIBaseDialogContext>(top);
            Assert.Equal(LocalizationKeys.apply_changes_and_restart.Localized(), question.title.value);
            Assert.Equal(1920, Screen.width);
            AnswerOk();
            Assert.True(Engine.RunUntil(() => States.current is GarageGUIState, 3000));

            Assert.Equal(new[] { 1600, 900 }, new[] { Screen.width, Screen.height });
            Assert.False(Screen.fullScreen);
            Assert.Equal(8, QualitySettings.antiAliasing);
            Assert.Equal(ShadowQuality.All, QualitySettings.shadows);
            Assert.Equal(3, graphics.settings.qualityLevel);
            Assert.Equal(3, prefs.graphics.lod);

            // the next launch applies the saved settings at the start and keeps the FOV
            Reboot();
            Assert.Equal(new[] { 1600, 900 }, new[] { Screen.width, Screen.height });
            Assert.Equal(8, QualitySettings.antiAliasing);
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.Equal((fov + 1).ToString(), PlayerPrefs.GetString("r_fov"));
        }

        [Fact]
        public void Graphics_back_asks_for_a_restart_only_when_an_item_marked_for_it_changed()
        {
            Boot();
            OpenFromMainMenu(Graphics);
            Press(KeyCode.Escape);
            Assert.IsType<UIMainMenuContext>(top);

            OpenFromMainMenu(Graphics);
            Press(KeyCode.LeftArrow);
            Press(KeyCode.Escape);
            Assert.IsAssignableFrom<UIBaseDialogContext>(top);
            Assert.Equal("1600 x 900", DependencyInjector.Resolve<GraphicsQuality>().resolution.ToString());
        }

        [Fact]
        public void Sound_volumes_are_saved_and_applied_now_and_at_the_next_launch()
        {
            Boot();
            OpenFromMainMenu(Sounds);
            Assert.Equal(new[] { "60", "80" }, Rows());
            ChangeRows(KeyCode.RightArrow, KeyCode.LeftArrow);
            Assert.Equal(0.79f, SoundController.soundFXVolume, 3);
            Assert.Equal(0.61f, SoundController.musicVolume, 3);
            Press(KeyCode.Escape);
            Assert.Equal(0.61f, prefs.globals.musicVolume, 3);
            Assert.Equal(0.79f, prefs.globals.soundFXVolume, 3);

            SoundController.SetSoundFXVolume(1f); // a new process starts at full volume
            SoundController.SetMusicVolume(1f);
            Reboot();
            Assert.Equal(0.79f, SoundController.soundFXVolume, 3);
            Assert.Equal(0.61f, SoundController.musicVolume, 3);
            OpenFromMainMenu(Sounds);
            Assert.Equal(new[] { "61", "79" }, Rows());
        }

        [Fact]
        public void Credits_scroll_by_themselves_loop_and_up_down_change_speed_and_direction()
        {
            Boot();
            OpenFromMainMenu(Credits);
            ScrollRect scroll = Assert.IsType<UICreditsListContext>(top).GetComponentInChildren<ScrollRect>();
            float Step(KeyCode key)
            {
                float before = scroll.verticalNormalizedPosition;
                Engine.SetKey(key, true);
                Engine.RunFrames(5);
                Engine.SetKey(key, false);
                Engine.RunFrames(1);
                return before - scroll.verticalNormalizedPosition;
            }

            Assert.Equal(0.12f, Step(KeyCode.None), 3);
            Assert.Equal(0.32f, Step(KeyCode.UpArrow), 3);
            Assert.Equal(-0.28f, Step(KeyCode.DownArrow), 3);

            // past the end (-0.14) the credits start over at the top (1.13)
            float previous = scroll.verticalNormalizedPosition, restart = float.NaN;
            for (int i = 0; i < 100 && float.IsNaN(restart); i++)
            {
                Engine.Frame();
                if (scroll.verticalNormalizedPosition > previous)
                    restart = scroll.verticalNormalizedPosition;
                previous = scroll.verticalNormalizedPosition;
            }
            Assert.Equal(1.13f, restart, 2);

            Press(KeyCode.Escape);
            Assert.Equal(2, Top<UIMainMenuContext>().indexCategory.value);
        }

        [Fact]
        public void The_console_runs_typed_commands_with_history_completion_and_filter_and_locks_the_input()
        {
            Boot();
            Top<UIMainMenuContext>().OnSwitchToSettings();
            UIConsoleUGUIContext.Toggle(owner);
            Engine.RunFrames(2);
            UIConsoleUGUIContext console = Assert.IsType<UIConsoleUGUIContext>(top);
            TMP_InputField line = console.GetComponentInChildren<TMP_InputField>();
            Text log = console.GetComponentInChildren<Text>();
            Assert.True(GameInput.InputManager.IsInputLocked());

            foreach (string command in new[] { "r_fov 75", "r_fov" })
            {
                Engine.TypeText(command);
                Engine.RunFrames(1);
                Press(KeyCode.Return);
            }
            Assert.Same(console, top);
            Assert.Equal(75f, GameConsole.Float["r_fov"]);
            Assert.EndsWith("> r_fov 75\n> r_fov\nr_fov = 75", log.text.Replace("\r", ""));
            Assert.Equal("", line.text);

            Press(KeyCode.UpArrow);
            Assert.Equal("r_fov", line.text);
            Press(KeyCode.UpArrow);
            Assert.Equal("r_fov 75", line.text);
            Press(KeyCode.DownArrow);
            Assert.Equal("r_fov", line.text);

            line.text = "";
            Engine.TypeText("r_fov_c");
            Engine.RunFrames(1);
            Press(KeyCode.Tab);
            Assert.Equal("r_fov_cockpit ", line.text);

            line.text = "";
            Engine.TypeText(">75");
            Engine.RunFrames(2);
            Assert.Equal("> r_fov <b>75</b>\nr_fov = <b>75</b>", log.text.Replace("\r", ""));

            Press(KeyCode.Escape);
            Assert.IsType<UIMainMenuContext>(top);
            Assert.False(GameInput.InputManager.IsInputLocked());
        }

        [Fact]
        public void Exit_and_the_discord_link_of_the_settings_panel_ask_first()
        {
            Boot();
            OpenFromMainMenu(Exit);
            UIBaseDialogContext question = Assert.IsAssignableFrom<UIBaseDialogContext>(top);
            Assert.Equal(LocalizationKeys.exit_question.Localized(), question.title.value);
            Press(KeyCode.Escape);
            Assert.IsType<UIMainMenuContext>(top);
            Assert.False(Engine.quitRequested);

            Press(KeyCode.UpArrow);
            Press(KeyCode.UpArrow);
            Press(KeyCode.Return);
            question = Assert.IsAssignableFrom<UIBaseDialogContext>(top);
            Assert.Equal(LocalizationKeys.prevention_discord_message.Localized(), question.title.value);
            Assert.Null(Application.lastOpenedURL);
            AnswerOk();
            Assert.Equal("https://discord.gg/exampleinvite", Application.lastOpenedURL);

            Press(KeyCode.DownArrow);
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            AnswerOk();
            Assert.True(Engine.quitRequested);
        }
    }
}
