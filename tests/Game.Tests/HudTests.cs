using System;
using System.Collections.Generic;
using DI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // A race loaded as the track selector loads it, and a gamepad driver for it (the HUD, camera and sound tests).
    public abstract class HudRaceScene : GameScene
    {
        protected static BaseRaceModeState race => (BaseRaceModeState)States.mainCurrent;

        // Boots, then loads the race as the track selector does: the last track in the mode last played there.
        protected void StartRace(int trackId, RaceMode mode, Action beforeLoad = null)
        {
            Boot();
            beforeLoad?.Invoke();
            var prefs = DependencyInjector.Resolve<GamePrefs>();
            prefs.globals.lastTrackId = trackId;
            prefs.stats.SetLastRaceModeForTrack(trackId, mode);
            States.State<LoadRaceState>().LoadLocalRace();
            Assert.True(Engine.RunUntil(() => States.mainCurrent is BaseRaceModeState, 600));
            Engine.RunFrames(5);
        }

        // A gamepad driver: steers toward the centre line ahead, keeps the speed.
        protected void Drive(float kmh, Func<bool> until, int maxFrames, float ahead = 20f)
        {
            if (m_pad == null)
                m_pad = Rewired.ReInput.controllers.ConnectJoystick("Gamepad", Rewired.JoystickKind.Gamepad);
            RaceCar car = race.userCar;
            var line = RaceTrack.instance.centerLine;
            bool done = Engine.RunUntil(() =>
            {
                line.ProjectPoint(car.transform.position, out float along, out float _);
                line.SamplePoint(along + ahead, out Vector3 target);
                Vector3 to = target - car.transform.position;
                float turn = Vector3.SignedAngle(car.transform.forward, to, Vector3.up) / 30f;
                m_pad.SetAxis("Left Stick X", Mathf.Clamp(turn, -1f, 1f));
                m_pad.SetAxis("Right Trigger", car.carX.speedKMH < kmh ? 1f : 0f);
                return until();
            }, maxFrames);
            m_pad.SetAxis("Left Stick X", 0f);
            m_pad.SetAxis("Right Trigger", 0f);
            Assert.True(done, "the car did not get there");
        }

        protected static T Widget<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }
    }

    public class HudTests : HudRaceScene
    {
        [Fact]
        public void A_drift_race_shows_loading_countdown_live_hud_finish_and_results_and_keeps_the_rewards()
        {
            var counts = new List<int>();
            var countAt = new List<float>();
            StartRace(12, RaceMode.Drift, () => GameEvents.OnRaceStartCountDown.Subscribe(GameEventFlag.Global, e =>
            {
                counts.Add(e.seconds);
                countAt.Add(RaceTrack.instance.Delta(race.checkpointManager.startLine.distance, race.userCar.positionOnSpline.distanceAlongCenterLine + race.userCar.lengthFront));
            }));
            var prefs = DependencyInjector.Resolve<GamePrefs>();
            RaceCar car = race.userCar;
            CheckpointManager cm = race.checkpointManager;
            int coins = prefs.money.coins, exp = prefs.playerProfile.exp;

            var loading = Top<UILoadingScreenContext>();
            Assert.Equal(new[] { "TEST GROUND", "Drift", "SPARK", "STOCK", "---", "---" },
                new[] { loading.trackName.value, loading.modeName.value, loading.carName.value, loading.profileName.value, loading.yourResult.value, loading.cup1Data.value });
            Assert.True(loading.loaded.value);
            Assert.NotEmpty(loading.hintName.value);
            Engine.RunSeconds(1f);
            Assert.Empty(counts);

            SoundController.ClearPlayed();
            Press(KeyCode.Escape);
            var hud = Top<HUD.UIRaceDriftModeContext>();
            Assert.Equal("0:03:00.000", Value(hud, "m_timer"));

            // rolling start: 3-2-1 as the car closes on the line, GO as it crosses it
            Drive(60, () => cm.IsStarted(car), 1000);
            Engine.RunFrames(2);
            Assert.Equal(new[] { 3, 2, 1, 0 }, counts);
            Assert.True(countAt[0] > countAt[1] && countAt[1] > countAt[2] && countAt[2] > 5f);
            Assert.InRange(countAt[3], -3f, 3f);
            Assert.Equal(new[] { SoundSample.UI_COUNTDOWN, SoundSample.UI_COUNTDOWN, SoundSample.UI_COUNTDOWN, SoundSample.UI_COUNTDOWN_FINAL },
                System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(System.Linq.Enumerable.Select(SoundController.playedSounds, p => p.sample), p => p != SoundSample.DefaultBtn)));

            // a drift: handbrake and full lock
            Drive(60, () => cm.GetForwardDistanceFromStart(car) > 40f, 500);
            m_pad.SetButton("A", true);
            m_pad.SetAxis("Left Stick X", 1f);
            m_pad.SetAxis("Right Trigger", 1f);
            Engine.RunSeconds(0.4f);
            m_pad.SetButton("A", false);
            var angles = Widget<UIHUDDriftAnglesContext>();
            var combo = Widget<UIRacePointsComboContext>();
            var speedometer = Widget<UIRaceSpeedometerContext>();
            var dc = car.GetComponent<DriftController>();
            Assert.True(Engine.RunUntil(() => dc.isDrift && (int)Value(angles, "m_angleNum") > 60, 200));
            Assert.InRange((int)Value(angles, "m_angleNum"), (int)Mathf.Clamp(dc.driftAngle, 0f, 120f) - 2, (int)Mathf.Clamp(dc.driftAngle, 0f, 120f) + 2);
            Assert.Equal(Mathf.FloorToInt(car.carX.speedKMH).ToString("000"), speedometer.speedUnit.text);
            Assert.Equal(car.carX.gear.ToString(), Value(speedometer, "m_gearStr"));
            Assert.Equal(car.carX.rpm >= 7000f, Value(speedometer, "m_gearLimitIndication"));
            // the drift being driven counts up on the HUD and the combo widget before it is banked; the spin that
            // ends it banks it and clears the combo widget
            Assert.True(Engine.RunUntil(() => dc.pointsAndExtraPoints > 0, 300));
            int driving = (int)Value(hud, "m_driftPoints");
            Assert.True(Engine.RunUntil(() => (int)Value(hud, "m_driftPoints") > driving, 20));
            Assert.Equal(0, race.currentDriftPoints);
            Assert.Equal(Value(hud, "m_driftPoints"), Value(combo, "m_driftProgress"));
            Assert.True(Engine.RunUntil(() => race.currentDriftPoints > 0, 300));
            Engine.RunFrames(30);
            Assert.Equal(race.currentDriftPoints, Value(hud, "m_driftPoints"));
            Assert.Equal(0, Value(combo, "m_driftProgress"));
            Assert.Equal(1f, (float)Value(combo, "m_dpProgressVisibility"), 2);
            var popups = Widget<UIDriftEventsContext>().GetComponentsInChildren<HUD.UIDriftEvent>(false);
            Assert.Single(popups);
            Assert.Contains("Backward", (string)Value(popups[0], "m_text"));

            Drive(60, () => cm.IsFinished(car), 6000);
            var finish = Top<UIFinishContext>();
            Assert.True((bool)Value(finish, "m_finish"));
            Engine.RunSeconds(5.5f);
            var result = Top<UIPostCombatContext>();
            var award = race.lastAward;
            Assert.Equal(award.raceDriftPoints, result.driftPoints.value);
            Assert.Equal(UIUtils.TimeToMSMString(cm.GetTotalTime(car, true)), result.raceTime.value);
            Assert.Equal(award.finishAward.ToString(), result.line1Cost.value);
            Assert.Equal(award.leftTimeAward.ToString(), result.line3Cost.value);
            Assert.Equal(award.totalAward, result.coinsReward.value);
            Assert.True(result.expReward.value > 0);
            Assert.Equal("Finish", result.caption.value);
            Assert.Equal(coins + result.coinsReward.value, prefs.money.coins);
            Assert.Equal(exp + result.expReward.value, prefs.playerProfile.exp);
            float miles = prefs.stats.carMileage[car.metaInfo.id];
            Assert.InRange(miles, 3 * RaceTrack.instance.length / 1609f, 4 * RaceTrack.instance.length / 1609f);

            // back in the garage, then the game started again from the save: rewards, record and mileage are kept
            int points = award.raceDriftPoints;
            result.GotoGarage();
            Assert.True(Engine.RunUntil(() => States.current is GarageGUIState, 600));
            Host.StartScene.Reset(dataPath);
            StartRace(12, RaceMode.Drift);
            prefs = DependencyInjector.Resolve<GamePrefs>();
            Assert.Equal(coins + result.coinsReward.value, prefs.money.coins);
            Assert.Equal(exp + result.expReward.value, prefs.playerProfile.exp);
            Assert.Equal(miles, prefs.stats.carMileage[car.metaInfo.id], 3);
            Assert.Equal(UIUtils.MakeViewBestDriftPoints(12), Top<UILoadingScreenContext>().yourResult.value);
            Assert.Contains(points.ToString(), Top<UILoadingScreenContext>().yourResult.value.Replace(" ", ""));
        }

        [Fact]
        public void A_time_attack_under_the_gold_norm_earns_the_gold_cup_with_its_coins_exp_and_stats()
        {
            StartRace(1, RaceMode.TimeAttack);
            var prefs = DependencyInjector.Resolve<GamePrefs>();
            int coins = prefs.money.coins, exp = prefs.playerProfile.exp;
            var loading = Top<UILoadingScreenContext>();
            Assert.Equal(new[] { "RED RING", "Time attack", "--:--.---", "1:15.000", "3 000", "1:25.000", "1 500", "1:40.000", "700" },
                new[] { loading.trackName.value, loading.modeName.value, loading.yourResult.value, loading.cup1Data.value, loading.cup1Cost.value,
                    loading.cup2Data.value, loading.cup2Cost.value, loading.cup3Data.value, loading.cup3Cost.value });
            Press(KeyCode.Escape);
            var hud = Top<HUD.UIRaceTimeModeContext>();
            var caps = hud.GetComponentInChildren<UICapsResultContext>();
            Assert.Equal("1:15.000", caps.goldLimit.value);

            RaceCar car = race.userCar;
            CheckpointManager cm = race.checkpointManager;
            Drive(90, () => cm.GetTotalTime(car, true) > 10f, 1000);
            Assert.Equal(UIUtils.TimeToMSMString(race.GetType().GetProperty("currentLapTime").GetValue(race) as float?), Value(hud, "m_time"));
            Assert.Equal(0, caps.cupsLevel.value);
            Drive(90, () => cm.IsFinished(car), 4000);
            Engine.RunSeconds(5.5f);

            var result = Top<UIPostCombatContext>();
            float time = cm.GetTotalTime(car, true).Value;
            Assert.True(time < 75f);
            Assert.Equal(new object[] { "Gold cup", 1, false, "3000", UIUtils.TimeToMSMString(time) },
                new object[] { result.caption.value, result.cupIndex.value, result.raceFail.value, result.line2Cost.value, result.raceTime.value });
            Assert.Equal(1, result.GetComponentInChildren<UICapsResultContext>().cupsLevel.value);
            var expSettings = DependencyInjector.Resolve<DB.BaseModel>().GetSingle<DB.Meta.GlobalGameSettings>().expSettings;
            Assert.Equal(expSettings.gold, result.expByCups.value);
            Assert.Equal(exp + result.expReward.value, prefs.playerProfile.exp);
            Assert.Equal(coins + result.coinsReward.value, prefs.money.coins);
            StatsManager.GetStat(StatsManager.EStats.CupsGold, out int golds);
            Assert.Equal(1, golds);
            Assert.Equal(1, prefs.stats.cups1);
            Assert.Equal(result.raceTime.value, UIUtils.TimeToMSMString(UIUtils.GetRaceResult(1, RaceMode.TimeAttack).GetBestLapTime()));

            // a second run, ended without a cup, shows only its own experience
            exp = prefs.playerProfile.exp;
            result.OnRetryClick();
            Engine.RunFrames(10);
            race.ForceFinishRace();
            Engine.RunFrames(5);
            result = Top<UIPostCombatContext>();
            Assert.Equal(0, result.expByCups.value);
            Assert.Equal(result.expReward.value, result.expByRace.value);
            Assert.Equal(exp + result.expReward.value, prefs.playerProfile.exp);
        }

        [Fact]
        public void Escape_pauses_the_race_in_the_menu_that_resumes_opens_settings_and_photo_mode_restarts_and_finishes_it()
        {
            StartRace(12, RaceMode.Freeride);
            Press(KeyCode.Escape);
            RaceCar car = race.userCar;
            CheckpointManager cm = race.checkpointManager;
            Drive(60, () => cm.GetTotalTime(car, true) > 3f, 1000);
            m_pad.SetAxis("Right Trigger", 1f);

            Press(KeyCode.Escape);
            var menu = Top<UIInGameMenuContext>();
            Assert.IsType<InGameMenuState>(States.current);
            Assert.True(menu.isFinishRace.value && menu.isRestartVisible.value);
            Vector3 held = car.transform.position;
            float? time = cm.GetTotalTime(car, true);
            Engine.RunSeconds(1f);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(FMODUnity.RuntimeManager.anyBusPaused);
            Assert.Equal(held, car.transform.position);
            Assert.Equal(time, cm.GetTotalTime(car, true));

            // the menu's buttons by the arrows and Return
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Assert.IsType<FreerideRaceModeState>(States.current);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(FMODUnity.RuntimeManager.anyBusPaused);
            Assert.True(Vector3.Distance(held, car.transform.position) > 1f);

            Press(KeyCode.Escape);
            Press(KeyCode.X);
            Assert.IsType<UISettingsContext>(top);
            Press(KeyCode.Backspace);
            Assert.IsType<UIInGameMenuContext>(top);

            ((UIInGameMenuContext)top).OnPhotoSessionClick();
            Engine.RunFrames(5);
            Assert.IsType<UIPhotoModeContext>(top);
            Assert.Equal(CameraSwitch.ECameraType.PhotoSession, CameraSwitch.instance.cameraType);
            Press(KeyCode.Backspace);
            Assert.IsType<UIInGameMenuContext>(top);

            ((UIInGameMenuContext)top).OnRestartClick();
            Engine.RunFrames(2);
            Assert.IsType<FreerideRaceModeState>(States.current);
            Assert.Null(cm.GetTotalTime(car, true));
            Assert.InRange(RaceTrack.instance.Delta(cm.startLine.distance, car.positionOnSpline.distanceAlongCenterLine), 20f, 30f);
            Assert.True(UnityEngine.Object.FindObjectOfType<UICountDownContext>().isActive);
            Drive(60, () => cm.GetTotalTime(car, true) > 2f, 1000);
            Engine.RunSeconds(1.5f);

            Press(KeyCode.Escape);
            for (int i = 0; i < 4; i++)
                Press(KeyCode.DownArrow);
            // Resume, Restart, Photo, then past the vote button (hidden out of a vote room)
            Assert.Equal("EndRace", Top<UIInGameMenuContext>().selectedItem.name);
            Press(KeyCode.Return);
            var result = Top<UIPostCombatContext>();
            Assert.Equal("Training", result.caption.value);
            Assert.False(result.hasReward.value);
        }

        [Fact]
        public void The_halloween_event_adds_time_per_pumpkin_times_out_and_shows_its_results()
        {
            StartRace(12, RaceMode.HalloweenEvent);
            var prefs = DependencyInjector.Resolve<GamePrefs>();
            int exp = prefs.playerProfile.exp;
            var hw = (HalloweenEventState)race;
            Assert.Equal("Halloween event", Top<UILoadingScreenContext>().modeName.value);
            Assert.False(Top<UILoadingScreenContext>().visibleCups.value);
            Press(KeyCode.Escape);
            CheckpointManager cm = race.checkpointManager;
            Drive(60, () => hw.pumpkinCount > 0, 1000);
            float spent = cm.GetTotalTime(race.userCar, true).Value;
            Assert.Equal(60f + hw.eventSettings.incTimerX1 - spent, hw.timeLeft.Value, 1);
            Assert.Equal(UIUtils.TimeToHMSMString(hw.timeLeft), Value(top, "m_timer"));

            m_pad.SetButton("A", true);
            Assert.True(Engine.RunUntil(() => race.isRaceOver, 4000));
            var banner = Top<UIFinishContext>();
            Assert.False((bool)Value(banner, "m_timeIsOut"));
            Engine.RunSeconds(1.1f);
            Assert.True((bool)Value(banner, "m_timeIsOut"));
            Assert.False((bool)Value(banner, "m_finish"));
            Engine.RunSeconds(5f);
            var result = Top<UIPostCombatCustomEventContext>();
            Assert.Equal(new object[] { 1, "Out of time", true, UIUtils.TimeToMSMString(60f + hw.eventSettings.incTimerX1) },
                new object[] { result.pumpkinsCount.value, result.caption.value, result.isTimeout.value, result.raceTime.value });
            Assert.True(result.expByRace.value > 0);
            Assert.Equal(exp + result.expByRace.value, prefs.playerProfile.exp);
            Assert.Equal(1, prefs.eventsData.pumpkinsCount);
        }

        [Fact]
        public void Wrong_way_hint_bar_toasts_and_the_elimination_count_show_on_the_race_hud()
        {
            StartRace(12, RaceMode.Drift);
            Press(KeyCode.Escape);
            RaceCar car = race.userCar;
            CheckpointManager cm = race.checkpointManager;
            var hud = Top<HUD.UIRaceDriftModeContext>();
            Drive(40, () => cm.GetTotalTime(car, true) > 1f, 1000);
            Drive(40, () => (bool)Value(hud, "m_wrongWay"), 1000, -20f);
            Assert.True(car.positionOnSpline.speedAlongTrack < -2f);
            Assert.Equal(0f, (float)Value(Widget<UIRacePointsComboContext>(), "m_dpProgressVisibility"));
            Drive(40, () => !(bool)Value(hud, "m_wrongWay"), 1000);

            bool resetAsked = false;
            HUD.UIRaceHintsContext.ShowHints(race.contextOwner, new[]
            {
                new ActionHintData { hint = "Reset car", type = GameInput.ActionType.ResetCar, action = () => resetAsked = true },
                new ActionHintData { hint = "Watch", type = GameInput.ActionType.NavAdditional0BtnX, action = () => { } }
            });
            var hints = Array.FindAll(HUD.UIRaceHintsContext.activeInstance.GetComponentsInChildren<Binding.Components.ActionElementBinding>(false), h => h.hint.value != null);
            Assert.Equal(new[] { "Reset car", "Watch" }, Array.ConvertAll(hints, h => h.hint.value));
            hints[0].OnClick();
            Engine.RunFrames(10);
            Assert.True(resetAsked);

            bool waiting = true;
            var toasts = HUD.UINotifications.instance;
            toasts.Add("Player joined", Color.yellow);
            toasts.Add("Waiting for the host", Color.white, () => waiting);
            for (int i = 0; i < 10; i++)
                toasts.Add("Toast " + i, Color.white);
            var list = (Binding.ListProperty)PrefabRecipes.GetField(toasts, "m_list");
            Assert.Equal(10, list.count);
            Engine.RunSeconds(9f);
            Assert.Equal(0, list.count);
            toasts.Add("Waiting for the host", Color.white, () => waiting);
            Engine.RunSeconds(9f);
            Assert.Equal(1, list.count);
            waiting = false;
            Engine.RunSeconds(3f);
            Assert.Equal(0, list.count);

            var elimination = race.contextOwner.Add<UIEliminationCountdownContext>();
            int eliminated = 0;
            elimination.onFinishedEvent += () => eliminated++;
            Engine.RunFrames(2);
            Assert.Equal(0, eliminated);
            elimination.Play();
            var seen = new List<int>();
            Engine.RunUntil(() => { int c = (int)Value(elimination, "m_count"); if (!seen.Contains(c)) seen.Add(c); return eliminated > 0; }, 300);
            Assert.Equal(new[] { 3, 2, 1, 0, -1 }, seen);
            Assert.False(elimination.isActive);
            Engine.RunFrames(5);
            Assert.Equal(1, eliminated);

            Press(KeyCode.Escape);
            ((UIInGameMenuContext)top).OnEndRaceClick();
            Assert.True(Engine.RunUntil(() => States.current is GarageGUIState, 300));
        }
    }
}
