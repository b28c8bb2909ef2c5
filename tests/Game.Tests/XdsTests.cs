using System;
using System.Collections.Generic;
using DI;
using Rewired;
using SyncMultiplayer;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    // Judged XDS runs on the test ground (5 sector gates on a 60 m circle), started as the track selector
    // starts them and driven with a gamepad through the game's input.
    public class XdsTests : GameScene
    {
        private const int TestGround = 12;
        private readonly ITestOutputHelper m_out;

        public XdsTests(ITestOutputHelper output)
        {
            m_out = output;
        }

        private static XDSRaceModeState xds => (XDSRaceModeState)States.mainCurrent;
        private static RaceCar car => xds.userCar;
        private static DriftControllerXDS judge => xds.judge;

        private void Log(string what)
        {
            var o = judge != null ? judge.output : default;
            m_out.WriteLine($"{what}: {Time.time:0.00}s {car.carX.speedKMH:0} km/h fwd={xds.checkpointManager.GetForwardDistanceFromStart(car):0} sec={o.drift_cur_sector} st={o.drift_state} ang={judge?.driftAngle:0} score={judge?.score:0.0} inRace={judge?.inRace} dq={xds.disqualifyReason} top={top?.GetType().Name}");
        }

        private void StartXds(TrackLayout.Data.TrackLayoutData layout = null)
        {
            Boot();
            m_pad = ReInput.controllers.ConnectJoystick("pad", JoystickKind.Gamepad);
            var prefs = DependencyInjector.Resolve<GamePrefs>();
            prefs.globals.lastTrackId = TestGround;
            prefs.globals.lastCarId = 1;
            prefs.stats.SetLastRaceModeForTrack(TestGround, RaceMode.XDS);
            if (layout != null)
                States.State<LoadRaceState>().LoadLocalRace(layout);
            else
                States.State<LoadRaceState>().LoadLocalRace();
            Assert.True(Engine.RunUntil(() => States.mainCurrent is XDSRaceModeState, 300), "the XDS race did not load");
            Engine.RunFrames(5);
        }

        private static float forward => xds.checkpointManager.GetForwardDistanceFromStart(car);

        private static string Text(object target, string field)
        {
            return (string)Value(target, field);
        }

        // Follows the circle with a light right steer, throws the car sideways past `atForward` metres and holds it.
        private void DriveUpAndThrow(float atForward = 30f, float steer = 0.5f)
        {
            Pad(0.15f);
            Assert.True(Engine.RunUntil(() => forward > atForward, 1500), "the car did not get to " + atForward);
            Pad(steer, 1f, true);
            Engine.RunFrames(15);
            Pad(steer);
        }

        private void DriveToResult()
        {
            Assert.True(Engine.RunUntil(() => xds.isRaceOver, 2000), "the run did not end");
            Engine.RunFrames(5);
            Log("result");
        }

        [Fact]
        public void A_run_after_the_car_pick_and_countdown_is_judged_by_sector_and_pays_its_reward()
        {
            StartXds();
            var prefs = DependencyInjector.Resolve<GamePrefs>();
            int coins = prefs.money.coins;
            int exp = prefs.playerProfile.exp;

            // The car pick: the catalog lists the cars; a double click on the starter car picks it and goes on.
            var pick = Assert.IsType<UIXDSPreCombatContext>(top);
            var catalog = UnityEngine.Object.FindObjectOfType<UICarsCatalogContext>();
            Assert.True(catalog.isActive);
            // a car the player does not own is refused with its reason, and the pick stays
            foreach (var (id, reason) in new[] { (2, "Buy for 12 000"), (4, "Reach level 3 to unlock this."), (8, "This content needs a subscription.") })
            {
                System.Linq.Enumerable.First(System.Linq.Enumerable.SelectMany(catalog.lines, l => l), i => i.id == id).OnDoubleClick();
                Engine.RunFrames(2);
                Assert.Equal(reason, Assert.IsAssignableFrom<UIBaseDialogContext>(top).title.value);
                Press(KeyCode.Escape);
                Assert.Same(pick, top);
                Assert.Equal(1, prefs.globals.lastCarId);
            }
            var spark = catalog.lines[0][0];
            Assert.Equal(1, spark.id);
            spark.OnDoubleClick();
            Engine.RunFrames(2);
            Assert.False(pick.isActive);
            Assert.Equal(1, prefs.globals.lastCarId);
            Assert.IsType<UICountDownContext>(top);
            Assert.True(judge.awaitingStart);

            // The rolling countdown: the run starts when the car crosses the start line, not before.
            var counts = new List<int>();
            GameEvents.OnRaceStartCountDown.Subscribe(GameEventFlag.Race, e => counts.Add(e.seconds));
            Pad(0.15f);
            Assert.True(Engine.RunUntil(() => judge.inRace, 600));
            Assert.Equal(new[] { 3, 2, 1, 0 }, counts);
            Assert.True(forward >= 0f && forward < 5f, "started at " + forward);

            DriveUpAndThrow();
            var info = UIXDSInfoContext.instance;
            Assert.True(Engine.RunUntil(() => judge.output.drift_cur_sector == 2, 600));
            Engine.RunFrames(20);
            Log("sector 2");
            // The panel: the angle bar (angle / 80 degrees on its side), the target angle, the sector list.
            float bar = Mathf.Clamp(judge.driftAngle / 80f, -1f, 1f);
            Assert.True(Mathf.Abs(judge.driftAngle) > 25f);
            Assert.Equal(Mathf.Abs(bar), info.posAngle.value + info.negAngle.value, 3);
            Assert.Equal(40f, judge.output.driftang_tar);
            Assert.True(info.isTarAngleVisible.value);
            Assert.Equal(5, info.sectorsInfo.count);
            var s1 = judge.sectors[0].info;
            Assert.Equal((s1.mid_score * s1.max_scores).ToString("0.0") + "/25.0", Text(info.sectorsInfo[0], "points"));
            Assert.True(s1.mid_score > 30f && s1.mid_score <= 100f, "sector 1 " + s1.mid_score);

            DriveToResult();
            // The score: each sector's mid score x its weight x the share of its clip zones passed.
            float sum = 0f;
            for (int i = 0; i < judge.sectors.Length - 1; i++)
            {
                var sector = judge.sectors[i];
                Assert.Equal(0.25f, sector.info.max_scores, 3);
                Assert.False(sector.isDiscarded);
                sum += sector.info.mid_score * sector.info.max_scores * sector.TokenZonesPercent();
            }
            Assert.Equal(sum, judge.score, 2);
            Assert.True(judge.score > 30f && judge.score < 100f, "score " + judge.score);
            Assert.Equal(judge.score, xds.firstResult);

            // The result: run 1 of 2 as the leader; the sectors with their points; the track's reward for >= 30.
            var result = Assert.IsType<UIXDSPostCombatContext>(top);
            Assert.Equal(judge.score.ToString("0.00"), result.firstTotalResult.value);
            Assert.Equal(LocalizationKeys.xds_ui_leader.Localized(), result.playerRole.value);
            var rows = result.resultListNode.GetComponentsInChildren<Binding.Base.BaseBindingBehaviourTarget>();
            Assert.Equal(5, rows.Length);
            Assert.Equal(judge.sectors[1].GetFinalScores().ToString("0.00"), Text(rows[1], "points"));
            Assert.Equal(judge.score.ToString("0.00"), Text(rows[4], "points"));
            Assert.Equal("", Text(rows[4], "discard"));
            Assert.Equal("500", result.coinsReward.value);
            Assert.Equal(coins + 500, prefs.money.coins);
            int raceExp = int.Parse(result.expReward.value);
            Assert.True(raceExp >= 20, "exp " + raceExp);
            Assert.Equal(exp + raceExp, prefs.playerProfile.exp);
        }

        // Picks the preselected car (the prefs' last car) and drives a whole clean run.
        private void CleanRun()
        {
            DriveUpAndThrow();
            DriveToResult();
            Assert.Equal(DisqualifyReason.Unknown, xds.disqualifyReason);
        }

        // A car's place and the judge's angle each physics step (the judge's own drift angle for the player's car,
        // the leader's angle it was given for a chaser).
        private class Probe : MonoBehaviour
        {
            public Transform target;
            public bool leaderAngle;
            public readonly List<Vector3> path = new List<Vector3>();
            public readonly List<float> angles = new List<float>();

            private void FixedUpdate()
            {
                path.Add(target.position);
                angles.Add(leaderAngle ? judge.output.driftang_tar : Mathf.Abs(judge.driftAngle));
            }
        }

        private static Probe Watch(Transform target, bool leaderAngle = false)
        {
            var probe = new GameObject("probe").AddComponent<Probe>();
            probe.target = target;
            probe.leaderAngle = leaderAngle;
            return probe;
        }

        [Fact]
        public void Continue_drives_run_two_and_sums_both_a_third_run_stays_behind_the_subscription_retry_starts_over()
        {
            StartXds();
            DependencyInjector.Resolve<GamePrefs>().globals.lastCarId = 1;
            Assert.IsType<UIXDSPreCombatContext>(top).OnContinueClick();
            var run1Probe = Watch(car.transform);
            CleanRun();
            float run1 = judge.score;
            var result = Assert.IsType<UIXDSPostCombatContext>(top);
            UnityEngine.Object.Destroy(run1Probe);

            // Run 2: the ghost of run 1 leads from the spawn, the player waits behind it at twice the judge's minimum gap.
            result.OnContinueClick();
            var leader = xds.ghostController.leader;
            Assert.NotNull(leader);
            Assert.NotSame(car, leader);
            Assert.Same(leader, judge.tandemLeader);
            Assert.False(judge.isSelfTandemLeader);
            Assert.Equal(2f * (car.lengthFront + leader.lengthRear + 1f), (leader.transform.position - car.transform.position).magnitude, 0.1f);
            var leaderProbe = Watch(leader.transform, true);
            Engine.RunFrames(2);
            Assert.False(xds.firstRace);
            Assert.Equal(run1, xds.firstResult);
            Assert.True(judge.awaitingStart);
            DriveUpAndThrow(30f, 0.6f);

            // The chaser's points factor follows its gap to the leader: x1.03 close, falling with the 5th power
            // over 100 m (the allowed gap closes from twice the minimum over the run's first seconds).
            Assert.True(Engine.RunUntil(() => judge.output.drift_cur_sector == 4, 1500));
            Engine.RunFrames(150);
            float gap = (car.transform.position - leader.transform.position).magnitude;
            float byGap = Mathf.Clamp01(1f - (gap - (car.lengthFront + leader.lengthRear + 1f)) / 100f);
            Assert.Equal(1.03f * Mathf.Max(0.1f, Mathf.Pow(byGap, 5)), judge.tandemFactor, 0.02f);
            Assert.InRange(judge.tandemFactor, 0.3f, 0.9f);
            DriveToResult();

            // The leader drove run 1 again: its path, and the angle the judge took from it, are run 1's.
            int steps = Mathf.Min(run1Probe.path.Count, leaderProbe.path.Count);
            Assert.True(steps > 600, "steps " + steps);
            for (int i = 0; i < steps; i++)
            {
                Assert.True((run1Probe.path[i] - leaderProbe.path[i]).magnitude < 0.05f, "off run 1's path at " + i);
                if (run1Probe.angles[i] > 20f && leaderProbe.angles[i] > 0f)
                    Assert.Equal(run1Probe.angles[i], leaderProbe.angles[i], 0.5f);
            }
            float run2 = judge.score;
            Assert.NotEqual(run1, run2);
            result = Assert.IsType<UIXDSPostCombatContext>(top);
            Assert.Equal(LocalizationKeys.xds_ui_chaser.Localized(), result.playerRole.value);
            Assert.Equal(run1.ToString("0.00"), result.firstTotalResult.value);
            Assert.Equal(run2.ToString("0.00"), result.secondTotalResult.value);
            Assert.Equal((run1 + run2).ToString("0.00"), result.totalResult.value);

            // A new pair after run 2 needs the subscription: the stand-in answers not subscribed, a dialog says so.
            result.OnContinueClick();
            Engine.RunFrames(5);
            Assert.IsAssignableFrom<UIBaseDialogContext>(top);
            Assert.False(xds.firstRace);
            Assert.True(xds.isRaceOver);

            Press(KeyCode.Escape);
            Assert.IsType<UIXDSPostCombatContext>(top).OnRetryClick();
            Engine.RunFrames(2);
            Assert.True(xds.firstRace);
            Assert.Equal(0f, xds.firstResult);
            Assert.True(judge.awaitingStart);
            Assert.Equal(-23f, forward, 0);
        }

        [Fact]
        public void A_late_initiation_discards_a_sector_brake_or_speed_up_in_a_speed_control_zone_disqualify_the_leader_not_the_chaser()
        {
            // The test ground with a second speed-control zone (270-290 m, sector 4), one where the speed may not rise.
            var layout = TrackLayout.Behaviours.TrackLayoutController.LoadLayoutFile("test_ground");
            layout.clipZones = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Append(layout.clipZones,
                new TrackLayout.Data.ClipZoneData { type = "SpeedControl", distance = 270f, length = 20f, width = 120f, bias = 0.5f, pointsFactor = -1f, sector = 3 }));
            StartXds(layout);
            DependencyInjector.Resolve<GamePrefs>().globals.lastCarId = 1;
            Assert.IsType<UIXDSPreCombatContext>(top).OnContinueClick();
            var discards = new List<DisqualifyReason>();
            judge.onSectorDiscard += discards.Add;

            // Not sideways within 1.5 s of the initiation gate (37.7 m): the first sector is discarded, the run goes on.
            DriveUpAndThrow(85f);
            Assert.True(Engine.RunUntil(() => judge.output.drift_cur_sector == 3, 800));
            Log("sector 3");
            Assert.Equal(DisqualifyReason.InitiationFailedByTime, judge.sectors[0].discardReason);
            Assert.Equal(new[] { DisqualifyReason.InitiationFailed }, discards);
            Assert.Equal(0f, judge.sectors[0].GetFinalScores());
            Assert.True(judge.sectors[1].GetFinalScores() > 5f);
            Assert.True(judge.inRace);
            Assert.Equal(DisqualifyReason.Unknown, xds.disqualifyReason);

            // The speed-control zone (200-225 m) forbids the brake: the run is disqualified at once.
            Assert.True(Engine.RunUntil(() => forward > 205f, 400));
            Pad(0.5f, 0f, false, 0.6f);
            Engine.RunFrames(5);
            Log("braked");
            Assert.Equal(DisqualifyReason.BrakeUse, xds.disqualifyReason);
            Assert.True(xds.isRaceOver);
            Assert.Equal(0f, judge.score);
            var result = Assert.IsType<UIXDSPostCombatContext>(top);
            var rows = result.resultListNode.GetComponentsInChildren<Binding.Base.BaseBindingBehaviourTarget>();
            Assert.Equal(LocalizationKeys.xds_rsn_.AddLocalized("initiationfailedbytime"), Text(rows[0], "discard"));
            Assert.Equal(LocalizationKeys.xds_rsn_.AddLocalized("brakeuse"), Text(rows[2], "discard"));
            Assert.Equal(LocalizationKeys.xds_rsn_.AddLocalized("brakeuse"), Text(rows[4], "discard"));
            Assert.Equal("0", result.coinsReward.value);
            Assert.Equal(0f, xds.firstResult);

            // Again: drifting on through both zones (the speed falling) is fine; speeding up in the second disqualifies.
            result.OnRetryClick();
            Engine.RunFrames(2);
            DriveUpAndThrow();
            Assert.True(Engine.RunUntil(() => forward > 278f, 1500));
            Assert.True(judge.inRace);
            Pad(0.15f);
            Assert.True(Engine.RunUntil(() => xds.isRaceOver, 100));
            Log("sped up");
            Assert.Equal(DisqualifyReason.AccelerateUse, xds.disqualifyReason);

            // After a clean run 1, run 2 as the chaser: no drift in a sector only discards it, the brake in the zone
            // is no fault.
            Assert.IsType<UIXDSPostCombatContext>(top).OnRetryClick();
            Engine.RunFrames(2);
            CleanRun();
            Assert.IsType<UIXDSPostCombatContext>(top).OnContinueClick();
            Engine.RunFrames(2);
            Assert.False(judge.isSelfTandemLeader);
            discards.Clear();
            DriveUpAndThrow();
            Assert.True(Engine.RunUntil(() => judge.output.drift_cur_sector == 2, 800));
            Pad(0.15f);
            Assert.True(Engine.RunUntil(() => discards.Count > 0, 400), "no drift was not judged");
            Log("chaser straight");
            Assert.Equal(new[] { DisqualifyReason.NoDrift }, discards);
            Assert.Equal(DisqualifyReason.NoDrift, judge.sectors[judge.output.drift_cur_sector - 1].discardReason);
            Assert.True(judge.inRace);
            Assert.True(Engine.RunUntil(() => forward > 205f, 800));
            Pad(0.5f, 0f, false, 0.6f);
            Engine.RunFrames(5);
            Assert.True(judge.inRace);
            Pad(0.5f);
            DriveToResult();
            Assert.Equal(DisqualifyReason.Unknown, xds.disqualifyReason);
        }

        private void Disqualified(DisqualifyReason reason)
        {
            Assert.True(Engine.RunUntil(() => xds.isRaceOver, 1500), "not disqualified: " + reason);
            Log(reason.ToString());
            Assert.Equal(reason, xds.disqualifyReason);
            var result = Assert.IsType<UIXDSPostCombatContext>(top);
            Assert.Equal(0f, judge.score);
            result.OnRetryClick();
            Engine.RunFrames(2);
            Assert.True(judge.awaitingStart);
        }

        [Fact]
        public void Standing_still_reversing_slowing_down_spinning_leaving_the_road_not_drifting_or_hitting_a_wall_disqualify_the_run()
        {
            StartXds();
            DependencyInjector.Resolve<GamePrefs>().globals.lastCarId = 1;
            Assert.IsType<UIXDSPreCombatContext>(top).OnContinueClick();

            // No start: still standing 3 s after the countdown.
            Pad(0f, 0f);
            Disqualified(DisqualifyReason.StartFailed);

            // Backing away: the brake held at a standstill puts the gearbox in reverse.
            Pad(0f, 0f, false, 1f);
            Assert.True(Engine.RunUntil(() => car.carX.gear < 0 && car.carX.speedKMH > 5f, 200));
            Disqualified(DisqualifyReason.ReverseDrive);

            // Below the sector's minimum speed (40 km/h).
            DriveUpAndThrow();
            Assert.True(Engine.RunUntil(() => judge.output.drift_cur_sector == 2, 800));
            Pad(0f, 0f, false, 1f);
            Disqualified(DisqualifyReason.LowSpeed);

            // Past 130 degrees.
            DriveUpAndThrow(30f, 1f);
            Pad(1f, 1f, true);
            Disqualified(DisqualifyReason.CriticalAngle);

            // The leader straightened up in a sector: no drift.
            DriveUpAndThrow();
            Assert.True(Engine.RunUntil(() => judge.output.drift_cur_sector == 2, 800));
            Pad(0.15f);
            Disqualified(DisqualifyReason.NoDrift);

            // Into a wall at speed: the impact (relative speed x mass) is past 7 x the car's mass.
            DriveUpAndThrow();
            Assert.True(Engine.RunUntil(() => judge.output.drift_cur_sector == 2, 800));
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            wall.size = new Vector3(30f, 3f, 1f);
            wall.transform.rotation = Quaternion.LookRotation(car.carX.velocity.normalized, Vector3.up);
            wall.transform.position = car.transform.position + car.carX.velocity.normalized * 8f + Vector3.up * 1.5f;
            Disqualified(DisqualifyReason.CarCollide);
            UnityEngine.Object.Destroy(wall.gameObject);

            // Off the road with all four wheels.
            Pad(0f);
            Disqualified(DisqualifyReason.LostRoadContact);
        }
    }
}
