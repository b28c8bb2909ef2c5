using System;
using System.Collections.Generic;
using DI;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class HudTests : GameScene
    {
        private readonly ITestOutputHelper m_out;
        public HudTests(ITestOutputHelper o) { m_out = o; }

        private static BaseRaceModeState race => (BaseRaceModeState)States.mainCurrent;

        // Boots, then loads the race as the track selector does: the last track in the mode last played there.
        private void StartRace(int trackId, RaceMode mode, Action beforeLoad = null)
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

        private Rewired.Joystick m_pad;

        // A gamepad driver: steers toward the centre line ahead, keeps the speed.
        private void Drive(float kmh, Func<bool> until, int maxFrames, float drift = 0f)
        {
            if (m_pad == null)
                m_pad = Rewired.ReInput.controllers.ConnectJoystick("Gamepad", Rewired.JoystickKind.Gamepad);
            RaceCar car = race.userCar;
            var line = RaceTrack.instance.centerLine;
            bool done = Engine.RunUntil(() =>
            {
                line.ProjectPoint(car.transform.position, out float along, out float _);
                line.SamplePoint(along + 20f, out Vector3 target);
                Vector3 to = target - car.transform.position;
                float turn = Vector3.SignedAngle(car.transform.forward, to, Vector3.up) / 30f + drift;
                m_pad.SetAxis("Left Stick X", Mathf.Clamp(turn, -1f, 1f));
                m_pad.SetAxis("Right Trigger", car.carX.speedKMH < kmh ? 1f : 0f);
                return until();
            }, maxFrames);
            m_pad.SetAxis("Left Stick X", 0f);
            m_pad.SetAxis("Right Trigger", 0f);
            Assert.True(done, "the car did not get there");
        }

        private static T Widget<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        private static object Value(object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (f != null)
                {
                    object v = f.GetValue(target);
                    var p = v != null ? v.GetType().GetProperty("value") : null;
                    return p != null ? p.GetValue(v) : v;
                }
            }
            throw new ArgumentException(field);
        }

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
            Engine.SetKey(KeyCode.W, true);
            Engine.RunSeconds(1f);
            Engine.SetKey(KeyCode.W, false);
            Assert.Equal(0f, car.carX.speedKMH, 1);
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
            Assert.True(Engine.RunUntil(() => race.currentDriftPoints > 0, 300));
            Engine.RunFrames(30);
            Assert.Equal(race.currentDriftPoints, Value(hud, "m_driftPoints"));
            Assert.Equal(race.currentDriftPoints, Value(combo, "m_driftProgress"));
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

            // the game started again from the save: rewards, record and mileage are kept
            int points = award.raceDriftPoints;
            Host.StartScene.Reset(dataPath);
            StartRace(12, RaceMode.Drift);
            prefs = DependencyInjector.Resolve<GamePrefs>();
            Assert.Equal(coins + result.coinsReward.value, prefs.money.coins);
            Assert.Equal(exp + result.expReward.value, prefs.playerProfile.exp);
            Assert.Equal(miles, prefs.stats.carMileage[car.metaInfo.id], 3);
            Assert.Equal(UIUtils.MakeViewBestDriftPoints(12), Top<UILoadingScreenContext>().yourResult.value);
            Assert.Contains(points.ToString(), Top<UILoadingScreenContext>().yourResult.value.Replace(" ", ""));
        }
    }
}
