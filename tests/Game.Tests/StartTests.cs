using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The start, the states and GameManager's services.
    public class StartTests : GameScene
    {
        private readonly List<string> m_entered = new List<string>();

        private void RecordStates()
        {
            States.onStateActivate += s => m_entered.Add(s.GetType().Name);
        }

        [Fact]
        public void Boot_shows_the_splash_with_its_status_prepares_the_player_then_the_main_menu_and_the_splash_fades()
        {
            Host.StartScene.Build();
            RecordStates();
            Engine.RunFrames(1);
            UIStartScreen splash = Object.FindObjectOfType<UIStartScreen>();
            Assert.True(UIStartScreen.IsShow);
            Assert.Equal(LocalizationKeys.start_status_platform.Localized().ToUpper(), splash.labelStatus.text);

            Assert.True(Engine.RunUntil(() => States.current is GarageGUIState, 3000));
            Assert.Equal(new[] { "StartState", "GarageGUIState" }, m_entered);
            Assert.Equal(LocalizationKeys.start_status_ready.Localized().ToUpper(), splash.labelStatus.text);
            Assert.True(prefs.isReady);
            Assert.NotNull(GameOverlay.Overlay.instance.player);
            Assert.IsType<UIMainMenuContext>(top);

            Engine.RunSeconds(1f);
            float alpha = splash.GetComponent<CanvasGroup>().alpha;
            Assert.True(alpha > 0f && alpha < 1f, "the splash fades, alpha " + alpha);
            Engine.RunSeconds(2f);
            Assert.False(UIStartScreen.IsShow);
            Assert.Null(Object.FindObjectOfType<UIStartScreen>());

            Assert.True(TimeTracker.launchTime > 0 && TimeTracker.launchTime <= TimeTracker.timeInFrame);
        }

        [Fact]
        public void Escape_on_the_main_menu_asks_before_quitting()
        {
            Boot();
            Press(KeyCode.Escape);
            UIBaseDialogContext question = Assert.IsAssignableFrom<UIBaseDialogContext>(top);
            Assert.Equal(LocalizationKeys.exit_question.Localized(), question.title.value);
            Press(KeyCode.Escape);
            Assert.IsType<UIMainMenuContext>(top);
            Assert.False(Engine.quitRequested);

            Press(KeyCode.Escape);
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Assert.True(Engine.quitRequested);
        }

        // The end of the host's input quits as the engine does: the saves held away from the main menu are written.
        [Fact]
        public void At_the_end_of_the_hosts_input_the_game_quits_and_a_car_bought_in_the_garage_is_owned_at_the_next_start()
        {
            string shown = RunHost(new string[0], "Return", "Return", "Right", "Right", "Return", "Return");
            Assert.Contains("carName = \"Falcon\"", shown);
            Reboot();
            Assert.False(prefs.locks.GetCarLockState(2));
            Assert.Equal(18000, prefs.money.coins);
        }

        [Fact]
        public void The_pause_menu_stops_time_and_resuming_restores_the_time_scale()
        {
            Boot();
            Time.timeScale = 0.5f;
            GameManager manager = ((BaseGameState)States.current).gameManager;

            InGameMenuState.Show();
            InGameMenuState.Show();
            Engine.RunFrames(5);
            Assert.IsType<InGameMenuState>(States.current);
            Assert.IsType<GarageGUIState>(States.current.parent);
            Assert.IsType<UIInGameMenuContext>(top);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(manager.gamePaused);
            Assert.True(SoundController.instance.fxAudioPause);

            Press(KeyCode.Escape);
            Assert.IsType<GarageGUIState>(States.current);
            Assert.IsType<UIMainMenuContext>(top);
            Assert.Equal(0.5f, Time.timeScale);
            Assert.False(manager.gamePaused);
        }

        [Fact]
        public void Restart_goes_back_through_the_start_to_the_garage_and_reloads_the_saved_prefs()
        {
            Boot();
            PrefsModels.GlobalModel before = prefs.globals;
            before.showGhost = false;
            before.Save();
            before.speedKmh = false;
            RecordStates();

            GameManager.GameRestart();
            Engine.RunFrames(2);
            Assert.IsType<StartState>(States.current);
            Assert.True(UIStartScreen.IsShow);
            Assert.True(Engine.RunUntil(() => States.current is GarageGUIState, 3000));
            Engine.RunFrames(10);

            Assert.Equal(new[] { "StartState", "GarageGUIState" }, m_entered);
            Assert.IsType<UIMainMenuContext>(top);
            Assert.NotSame(before, prefs.globals);
            Assert.False(prefs.globals.showGhost);
            Assert.True(prefs.globals.speedKmh);
        }

        [Fact]
        public void Wiping_the_saved_data_makes_a_new_player_at_the_restart()
        {
            Boot();
            int startCoins = prefs.money.coins;
            prefs.money.coins = startCoins + 5000;
            prefs.globals.showGhost = false;
            prefs.globals.Save();
            PlayerPrefs.SetString("language", "German");

            GameManager.ClearAllGameData();
            GameManager.GameRestart();
            Assert.True(Engine.RunUntil(() => States.current is GarageGUIState, 3000));

            Assert.Equal(startCoins, prefs.money.coins);
            Assert.True(prefs.globals.showGhost);
            Assert.Equal(SystemLanguage.English, LocalizationService.languageMeta.languageType);
        }

        [Fact]
        public void The_steam_avatar_reaches_the_main_player_avatar_with_the_default_as_fallback_and_the_platform_icons()
        {
            SteamStandIn.SetAvatar(SteamStandIn.DefaultLocalSteamId, 2, 2, new byte[16]);
            Texture2D decoded = null;
            GameEventHandler<GameOverlay.Overlay.AvatarInfo> onDecoded = e => decoded = e.avatar;
            GameOverlay.Overlay.OnPlayerAvatarDecoded.Subscribe(GameEventFlag.Global, onDecoded);
            Boot();
            GameOverlay.Overlay.OnPlayerAvatarDecoded.Unsubscribe(onDecoded);

            Texture2D avatar = GameManager.mainPlayerAvatar;
            Assert.Same(decoded, avatar);
            Assert.NotNull(avatar);
            Assert.Same(avatar, Object.FindObjectOfType<UITopPanelContext>().avatar.value);

            Texture2D changed = null;
            GameManager.onMainPlayerAvatarChanged = t => changed = t;
            GameManager.mainPlayerAvatar = null;
            Assert.Same(GameManager.instance.defaultAvatar, GameManager.GetMainPlayerAvatarNotNull());
            GameOverlay.Overlay.OnPlayerAvatarDecoded.Raise(new GameOverlay.Overlay.AvatarInfo(GameOverlay.Overlay.playerId, avatar));
            Assert.Same(avatar, changed);
            GameManager.onMainPlayerAvatarChanged = null;

            Assert.Same(GameManager.instance.ps4Icon, GameManager.instance.GetPlatformIcon(GameOverlay.UserPlatform.Id.PS4));
            Assert.Same(GameManager.instance.xboxIcon, GameManager.instance.GetPlatformIcon(GameOverlay.UserPlatform.Id.Xbox));
            Assert.Same(GameManager.instance.steamIcon, GameManager.instance.GetPlatformIcon(GameOverlay.UserPlatform.Id.Steam));
        }

        [Fact]
        public void The_start_countdown_plays_its_sounds_and_raises_the_race_countdown_once_a_second()
        {
            Boot();
            UIStartContext countdown = owner.Push<UIStartContext>();
            List<int> raised = new List<int>();
            GameEvents.OnRaceStartCountDown.Subscribe(GameEventFlag.Global, e => raised.Add(e.seconds));
            SoundController.ClearPlayed();

            foreach (int seconds in new[] { 3, 3, 2, 1, 1, 0 })
                countdown.Play(seconds);
            countdown.Hide();
            owner.Push<UIStartContext>().Play(0);

            Assert.Equal(new[] { 3, 2, 1, 0, 0 }, raised);
            Assert.Equal(new[] { SoundSample.UI_321, SoundSample.UI_321, SoundSample.UI_321, SoundSample.UI_Ready, SoundSample.UI_Ready },
                SoundController.playedSounds.Select(s => s.sample));
        }
    }
}
