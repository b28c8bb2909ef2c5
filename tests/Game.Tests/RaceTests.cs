using System;
using System.Collections.Generic;
using DI;
using Rewired;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Trick = BaseDriftAchievement.AchievementType;

namespace Game.Tests
{
    // Single-player races on the test ground (DB track 12, a 60 m circle on a 120 m wide pad), started as the
    // track selector starts them (LoadRaceState.LoadLocalRace) and driven with a gamepad through the game's input.
    public class RaceTests : GameScene
    {
        private const int TestGround = 12;
        private readonly ITestOutputHelper m_out;
        private int m_fails;
        private readonly List<GameEvents.DriftPointsInfo> m_banked = new List<GameEvents.DriftPointsInfo>();

        public RaceTests(ITestOutputHelper output)
        {
            m_out = output;
            GameEvents.OnDriftPointsEarned += OnBanked;
        }

        public override void Dispose()
        {
            GameEvents.OnDriftPointsEarned -= OnBanked;
            base.Dispose();
        }

        private void OnBanked(GameEvents.DriftPointsInfo info)
        {
            m_banked.Add(info);
        }

        private static BaseRaceModeState race => (BaseRaceModeState)States.mainCurrent;
        private static RaceCar car => race.userCar;
        private static DriftController drift => car.GetComponent<DriftController>();

        private static int Tricks(Trick type)
        {
            int sum = 0;
            foreach (var order in UIDriftEventsContext.countersEvents)
                sum += order[(int)type];
            return sum;
        }

        private T StartRace<T>(RaceMode mode) where T : BaseRaceModeState
        {
            Boot();
            m_pad = ReInput.controllers.ConnectJoystick("pad", JoystickKind.Gamepad);
            UIDriftEventsContext.ResetStatsEvents();
            var prefs = DependencyInjector.Resolve<GamePrefs>();
            prefs.globals.lastTrackId = TestGround;
            prefs.stats.SetLastRaceModeForTrack(TestGround, mode);
            States.State<LoadRaceState>().LoadLocalRace();
            Assert.True(Engine.RunUntil(() => States.mainCurrent is T, 300), "the race did not load");
            if (mode != RaceMode.XDS)
                Press(KeyCode.Backspace);   // the loading screen's continue
            return (T)States.mainCurrent;
        }

        // Follows the circle with a light right steer up to `kmh`, then throws the car sideways (handbrake 0.3 s)
        // and holds `steer`; the steering assist keeps the slip near steer x 55 degrees.
        private void ThrowIntoDrift(float kmh, float steer)
        {
            Pad(0.15f);
            Engine.Frame();
            Assert.True(Engine.RunUntil(() => car.carX.speedKMH > kmh, 1500), "the car did not reach " + kmh);
            Pad(steer, 1f, true);
            Engine.RunFrames(15);
            Pad(steer);
        }

        // One step along the track's centre line (or `right` metres to its right) at about `kmh`; aims 12 m ahead.
        private void FollowLine(float kmh, float right = 0f)
        {
            var line = RaceTrack.instance.centerLine;
            line.ProjectPoint(car.transform.position, out float along, out float _);
            line.SamplePoint(along + 12f, out Vector3 target, out Vector3 dir);
            target += Vector3.Cross(Vector3.up, dir.normalized) * right;
            float angle = Vector3.SignedAngle(car.transform.forward, target - car.transform.position, Vector3.up);
            Pad(Mathf.Clamp(angle / 25f, -1f, 1f), car.carX.speedKMH < kmh ? 1f : 0.1f);
            Engine.Frame();
        }

        private bool FollowLineUntil(Func<bool> done, int maxFrames, float kmh, float right = 0f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                FollowLine(kmh, right);
                if (done())
                    return true;
            }
            return false;
        }

        private void Log(string what)
        {
            m_out.WriteLine($"{what}: {Time.time:0.00}s {car.transform.position} off={car.offRoad} ww={car.wrongWay} {car.carX.speedKMH:0} km/h {drift.driftAngle:0}deg {drift.driftState} pts={drift.pointsAndExtraPoints} combo={drift.comboMultipiler:0.###} bank={race.currentDriftPoints} fails={m_fails}");
        }

        // true once the drift is over; until then keeps its points
        private static bool BankedOrLast(ref int points)
        {
            if (drift.driftState == DriftController.DriftState.No)
                return true;
            points = drift.pointsAndExtraPoints;
            return false;
        }

        [Fact]
        public void Solo_drift_banks_points_at_the_rule_rate_times_a_combo_that_rises_and_decays()
        {
            var state = StartRace<DriftRaceModeState>(RaceMode.Drift);
            var exp = new List<float>();
            GameEvents.OnDriftExpEarned.Subscribe(GameEventFlag.Race, e => exp.Add(e.expPoints));
            drift.driftFailedEvent += () => m_fails++;

            // A held drift: points at (angle - 5) x (km/h - 20) x 0.015 per second, times the combo.
            ThrowIntoDrift(80f, 0.5f);
            Assert.True(Engine.RunUntil(() => drift.isDrift, 200));
            for (int i = 0; i < 150; i++)
            {
                Engine.Frame();
                float rule = (Mathf.Max(drift.driftAngle, 10f) - 5f) * (drift.driftSpeed - 20f) * 0.015f;
                Assert.Equal(rule, drift.pointsEarnSpeed, 2);
            }
            Log("drifting");
            Assert.True(drift.driftAngle > 30f && drift.driftSpeed > 60f);
            Assert.True(Engine.RunUntil(() => drift.comboMultipiler > 1.5f, 600), "the combo did not rise");
            float combo = drift.comboMultipiler;
            Assert.Equal(Math.Round(combo * 5f), combo * 5f, 1);        // steps of 0.2
            int points = drift.pointsAndExtraPoints;
            Assert.True(points > 300, "points " + points);
            Assert.Empty(m_banked);
            Log("combo");

            // Straightened up the drift ends (Change): the combo decays while no points come, then the drift is banked.
            Pad(0.3f, 0.15f);
            Assert.True(Engine.RunUntil(() => drift.driftState == DriftController.DriftState.Change, 200));
            Assert.True(Engine.RunUntil(() => drift.comboMultipiler < combo - 0.1f, 250), "the combo did not decay");
            Assert.True(Engine.RunUntil(() => BankedOrLast(ref points), 300));
            Log("banked");
            Assert.Single(m_banked);
            Assert.Equal(points, state.currentDriftPoints);
            Assert.Equal(points, (int)m_banked[0].total);
            Assert.Single(exp);
            Assert.True(exp[0] > 3f, "drift exp " + exp[0]);
            Assert.Equal(1f, drift.comboMultipiler, 3);

            // Spun out (past 90 degrees backward, paid; past 120 a spin) the drift fails at once: the fail is reported and the combo is gone; the points
            // driven until then are banked (DriftController.DriftFail banks before it reports).
            int fails = m_fails;
            state.RestartRace();
            Assert.Equal(0, state.currentDriftPoints);
            ThrowIntoDrift(80f, 0.9f);
            Assert.True(Engine.RunUntil(() => drift.driftState == DriftController.DriftState.Drift, 200));
            int before = 0;
            Assert.True(Engine.RunUntil(() => BankedOrLast(ref before), 300));
            Log("spun");
            Assert.True(drift.driftAngle > 120f, "not a spin: " + drift.driftAngle);
            Assert.Equal(fails + 1, m_fails);
            Assert.Equal(150, Tricks(Trick.Backward));              // 90-120 degrees on the way round
            Assert.Equal(2, m_banked.Count);
            Assert.Equal(before, state.currentDriftPoints);

            // Up to 30 km/h a car sideways is no drift.
            Pad(0f, 0f, false, 1f);
            Assert.True(Engine.RunUntil(() => car.carX.speedKMH < 25f, 600));
            Pad(1f, 0.3f, true);
            float maxSlowAngle = 0f;
            for (int i = 0; i < 60 && car.carX.speedKMH > 3f; i++)
            {
                Engine.Frame();
                Assert.Equal(DriftController.DriftState.No, drift.driftState);
                maxSlowAngle = Mathf.Max(maxSlowAngle, drift.driftAngle);
            }
            Log("slow");
            Assert.True(maxSlowAngle > 20f, "the slow car never got sideways: " + maxSlowAngle);
        }
    
        [Fact]
        public void Tricks_pay_once_per_drift_and_clipping_targets_pay_with_the_speed_bonus()
        {
            var state = StartRace<FreerideRaceModeState>(RaceMode.Freeride);

            // A fast drift (~98 km/h) through the clip zone and ~3 m past the clip point.
            ThrowIntoDrift(105f, 0.35f);
            Engine.RunFrames(110);
            Log("fast");
            Assert.Equal(500, Tricks(Trick.Speed));                 // >= 95 km/h, once (not on every frame)
            Assert.Equal(2500 + 500, Tricks(Trick.ClippingZone));    // zone + speed bonus x2 (>= 95 km/h)
            Assert.Equal(2500 + 500, Tricks(Trick.ClippingPoint));   // closest pass + speed bonus
            foreach (var clip in state.checkpointManager.clippingObjects)
                Assert.Equal(PelvaLix.Gameplay.ClippingZone.BaseClipping.State.Activated, clip.state);

            // A steep circle drift: angle >= 50 degrees held, the angle kept steady (accuracy) for 3 then 4 s.
            state.RestartRace();
            ThrowIntoDrift(80f, 0.65f);
            Assert.True(Engine.RunUntil(() => Tricks(Trick.Accuracy) >= 400, 400), "accuracy " + Tricks(Trick.Accuracy));
            Log("steep");
            Assert.Equal(100, Tricks(Trick.Angle));
            Assert.Equal(100 + 300, Tricks(Trick.Accuracy));
            Assert.Equal(PelvaLix.Gameplay.ClippingZone.BaseClipping.State.Idle, state.checkpointManager.clippingObjects[0].state);
            Assert.Null(state.timeLeft);                            // free ride: no time limit

            // Over a crest: 1.5 m in the air while drifting pays the jump, times the combo's whole part.
            int combo = Mathf.FloorToInt(drift.comboMultipiler);
            car.transform.position += Vector3.up * 1.5f;
            Assert.True(Engine.RunUntil(() => !car.onGround, 5));
            Assert.Equal(0, car.wheelsCountOnGround);
            Assert.True(Engine.RunUntil(() => car.onGround, 100));
            Log("landed");
            Assert.Equal(150 * combo, Tricks(Trick.Jump));
            Assert.Equal(DriftController.DriftState.Drift, drift.driftState);

            // Round the pad at 100 km/h into a long shallow drift; after 3 s straightened for a moment and caught again
            // at >= 95 km/h: the side change. Then steepened: >= 45 dp/s held for 2.5 s pays the quality, once.
            state.RestartRace();
            Assert.True(FollowLineUntil(() => car.carX.speedKMH >= 100f, 2000, 105f, -20f));
            Pad(0.3f, 1f, true);
            Engine.RunFrames(15);
            Pad(0.3f);
            Engine.RunFrames(160);
            int sideChanges = Tricks(Trick.SideChange), quality = Tricks(Trick.Quality);
            Pad(0.05f);
            Assert.True(Engine.RunUntil(() => drift.driftState == DriftController.DriftState.Change, 100));
            Pad(0.3f);
            Assert.True(Engine.RunUntil(() => drift.driftState == DriftController.DriftState.Drift, 100));
            Log("side change");
            Assert.True(car.carX.speedKMH >= 95f);
            Assert.Equal(sideChanges + 100 * Mathf.FloorToInt(drift.comboMultipiler), Tricks(Trick.SideChange));
            Pad(0.9f);
            Assert.True(Engine.RunUntil(() => Tricks(Trick.Quality) > quality, 250), "no quality");
            Log("quality");
            Assert.Equal(quality + 100 * Mathf.FloorToInt(drift.comboMultipiler), Tricks(Trick.Quality));
            quality = Tricks(Trick.Quality);
            Engine.RunFrames(100);
            Assert.Equal(quality, Tricks(Trick.Quality));
        }

        // The leader of a tandem, kept `gap` metres ahead of the follower along its path, turned by `heading` degrees.
        private static void Lead(RaceCar leader, float gap, float heading)
        {
            Vector3 dir = car.carX.velocity.normalized;
            leader.transform.position = car.transform.position + dir * gap;
            leader.transform.rotation = car.transform.rotation * Quaternion.Euler(0f, heading, 0f);
        }

        // The tandem rule: x5 within 10 m of the leader along the centre line, 1 less each 5 m further; times how
        // well the headings agree (0 at 90 degrees); nothing for a follower ahead of its leader.
        private static float TandemRule(RaceTrack track, RaceCar leader)
        {
            track.centerLine.ProjectPoint(car.transform.position, out float along, out float _);
            track.centerLine.ProjectPoint(leader.transform.position, out float leaderAlong, out float _);
            float gap = Mathf.Abs(leaderAlong - along);
            float byGap = gap < 10f ? 5f : Mathf.Clamp(5f - (gap - 10f) / 5f, 0f, 5f);
            float byHeading = Mathf.Clamp01(1f - Quaternion.Angle(car.transform.rotation, leader.transform.rotation) / 90f);
            return along > leaderAlong ? 0f : byGap * byHeading;
        }

        // A second with the leader held at gap/heading: the points the follower made, and 5 x dp x the rule.
        private static float TandemSecond(RaceCar leader, float gap, float heading, out float earned)
        {
            earned = -drift.pointsAndExtraPoints;
            float rule = 0f, multiplier = 0f;
            for (int i = 0; i < 50; i++)
            {
                Lead(leader, gap, heading);
                Engine.Frame();
                multiplier = TandemRule(RaceTrack.instance, leader);
                Assert.Equal(multiplier, drift.tandemMultiplier, 2);
                rule += 5f * drift.pointsEarnSpeed * Time.deltaTime * multiplier;
            }
            earned += drift.pointsAndExtraPoints;
            Assert.Equal(rule, earned, 0);
            return multiplier;
        }

        [Fact]
        public void Tandem_follower_points_follow_the_gap_and_the_heading_to_the_leader()
        {
            StartRace<DriftRaceModeState>(RaceMode.Drift);
            var leader = DependencyInjector.Resolve<PlayerCarFactory>().CreateRaceCar(1, 0, null);
            leader.carX.enabled = false;            // a puppet: placed by the test each step
            ThrowIntoDrift(80f, 0.5f);
            Assert.True(Engine.RunUntil(() => drift.isDrift, 200));
            drift.tandemLeader = leader;

            Assert.Equal(5f, TandemSecond(leader, 6f, 0f, out float close), 1);     // close behind, same heading: x5
            Assert.True(close > 500f, "close " + close);
            float far = TandemSecond(leader, 25f, 0f, out float farPoints);
            Assert.InRange(far, 1f, 4.5f);
            Assert.True(farPoints < close);
            float turned = TandemSecond(leader, 6f, 45f, out float _);
            Assert.InRange(turned, 2.3f, 2.7f);
            Assert.Equal(0f, TandemSecond(leader, -6f, 0f, out float behind));
            Assert.Equal(0f, behind);
            Log("tandem");
        }

        [Fact]
        public void Halloween_pumpkins_add_time_twice_as_much_when_drifted_through()
        {
            var state = StartRace<HalloweenEventState>(RaceMode.HalloweenEvent);
            Pad(0.15f);
            Assert.True(Engine.RunUntil(() => state.pumpkinCount == 1, 600), "no pumpkin on the way");
            Log("pumpkin 1");
            Assert.False(drift.isDrift);
            Assert.Equal(60f + 5f - state.checkpointManager.GetTotalTime(car, true).Value, state.timeLeft.Value, 2);
            ThrowIntoDrift(80f, 0.5f);
            Assert.True(Engine.RunUntil(() => state.pumpkinCount == 2, 600), "no pumpkin in the drift");
            Log("pumpkin 2");
            Assert.True(drift.isDrift);
            Assert.Equal(60f + 5f + 10f - state.checkpointManager.GetTotalTime(car, true).Value, state.timeLeft.Value, 2);
            Assert.Equal(5 + 10, Tricks(Trick.CustomForEvent));
        }

        [Fact]
        public void Finishing_a_drift_race_grants_the_exp_of_drift_race_and_time_left_times_the_exp_factor()
        {
            var state = StartRace<DriftRaceModeState>(RaceMode.Drift);
            var prefs = DependencyInjector.Resolve<GamePrefs>();
            var settings = DependencyInjector.Resolve<DB.BaseModel>().GetSingle<DB.Meta.GlobalGameSettings>().expSettings;
            var driftExp = new List<float>();
            GameEvents.OnDriftExpEarned.Subscribe(GameEventFlag.Race, e => driftExp.Add(e.expPoints));
            prefs.expFactor = 2f;
            int exp = prefs.playerProfile.exp;

            // A drift, then the three laps driven to the finish.
            ThrowIntoDrift(80f, 0.5f);
            Engine.RunFrames(250);
            for (int i = 0; i < 6000 && !state.isRaceOver; i++)
                FollowLine(60f);
            Engine.RunFrames(5);
            Assert.NotEmpty(driftExp);
            int points = state.currentDriftPoints;
            Log("finished");
            Press(KeyCode.Escape);          // past the finish banner
            var result = Assert.IsType<UIPostCombatContext>(top);
            var award = state.lastAward;
            Assert.Equal(points, award.raceDriftPoints);
            Assert.True(award.raceTimeLeft > 60f, "time left " + award.raceTimeLeft);

            int drift = 0;
            foreach (float e in driftExp)
                drift += Mathf.RoundToInt(e);
            int time = Mathf.RoundToInt(award.raceTimeLeft * settings.estimatePerSecond);
            int total = settings.raceStart + drift + time + settings.raceEnd;
            Assert.True(drift > 3, "drift exp " + drift);
            Assert.Equal(total, result.expReward.value);
            Assert.Equal(drift, result.expByCombo.value);
            Assert.Equal(exp + total * 2, prefs.playerProfile.exp);
            Assert.Equal(0, DependencyInjector.Resolve<GameExpController>().raceExp);
        }

        [Fact]
        public void Time_attack_times_the_laps_and_adds_penalties_for_missed_checkpoints_and_time_off_road()
        {
            var state = StartRace<TimeAttackRaceModeState>(RaceMode.TimeAttack);
            var laps = new List<float>();
            int passed = 0, missed = 0;
            state.checkpointManager.OnLapCompleted += (c, lap, time, personal, absolute) => laps.Add(time);
            state.checkpointManager.OnCheckpointPassed += (c, cp) => passed++;
            state.checkpointManager.OnCheckpointMissed += (c, cp) => missed++;

            Assert.True(FollowLineUntil(() => laps.Count == 1, 3000, 60f));
            Assert.Equal(6, passed);
            Assert.Equal(0, missed);
            Assert.Equal(0f, state.currentPenaltyTime);
            Assert.Equal(state.checkpointManager.GetTotalTime(car, true).Value, laps[0], 2);
            Assert.InRange(laps[0], 15f, 30f);                      // the 377 m circle at about 60 km/h

            // Lap 2 partly beyond the pad (its edge 60 m out): the gates there are missed, the time off road counts.
            float offRoad = 0f;
            Assert.True(FollowLineUntil(() => { if (state.isPenaltyGrowing) offRoad += Time.deltaTime; return missed == 2; }, 3000, 60f, -75f));
            Log("off road");
            Assert.True(car.offRoad);
            Assert.True(offRoad > 1f, "off road " + offRoad);
            Assert.Equal(2 * 5f + offRoad, state.currentPenaltyTime.Value, 1);
            Assert.True(FollowLineUntil(() => { if (state.isPenaltyGrowing) offRoad += Time.deltaTime; return laps.Count == 3; }, 6000, 60f));
            Engine.RunFrames(5);
            Log("finished");

            var award = state.lastAward;
            Assert.True(state.isRaceOver);
            Assert.Equal(state.checkpointManager.GetTotalTime(car, false).Value + 2 * 5f + offRoad, award.raceTimeSpent, 1);
            Assert.Equal(laps[0] + laps[1] + laps[2], state.checkpointManager.GetTotalTime(car, false).Value, 2);
            Press(KeyCode.Escape);          // past the finish banner
            Assert.IsType<UIPostCombatContext>(top);
        }

        [Fact]
        public void A_car_on_its_roof_is_flipped_after_a_second_and_the_reset_puts_it_back_on_the_road()
        {
            var state = StartRace<FreerideRaceModeState>(RaceMode.Freeride);
            Engine.RunFrames(5);
            Assert.True(car.onGround);
            Assert.Equal(4, car.wheelsCountOnGround);
            Assert.Equal(4, car.wheelsCountOnTrack);
            Assert.False(car.offRoad);

            // On its roof no wheel touches: after 4 s without contact the car counts as flipped.
            car.transform.rotation = Quaternion.Euler(0f, 30f, 180f);
            float upset = Time.time;
            Engine.RunFrames(10);
            Assert.Equal(0, car.wheelsCountOnGround);
            Assert.False(car.onGround);
            Assert.False(car.flipped);
            Assert.True(Engine.RunUntil(() => car.flipped, 300));
            Assert.InRange(Time.time - upset, 4f, 4.2f);

            // The reset action (pad D-Pad Up) puts the car upright on the centre line, facing the race direction.
            m_pad.SetButton("D-Pad Up", true);
            Engine.RunFrames(2);
            m_pad.SetButton("D-Pad Up", false);
            Assert.True(Engine.RunUntil(() => !car.flipped, 100));
            Assert.True(car.onGround);
            Assert.True(Vector3.Dot(car.transform.up, Vector3.up) > 0.99f);
            RaceTrack.instance.centerLine.ProjectPoint(car.transform.position, out float _, out float off);
            Assert.True(Mathf.Abs(off) < 0.5f, "off the line " + off);
        }

        [Fact]
        public void A_breakable_prop_breaks_when_the_car_hits_it_and_comes_back_a_minute_later()
        {
            StartRace<FreerideRaceModeState>(RaceMode.Freeride);
            var prop = new GameObject("Barrel");
            prop.transform.position = car.transform.position + car.transform.forward * 15f;
            var trigger = prop.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.size = new Vector3(2f, 2f, 2f);
            trigger.center = Vector3.up;
            var whole = new GameObject("whole").transform;
            whole.SetParent(prop.transform, false);
            var broken = new GameObject("broken");
            broken.transform.SetParent(prop.transform, false);
            broken.SetActive(false);
            var piece = broken.AddComponent<Rigidbody>();
            piece.isKinematic = true;
            var destroy = prop.AddComponent<ControlDestroy>();
            destroy.destroyedObjects = new[] { whole };
            destroy.enableObjects = new[] { broken.transform };
            destroy.kinematicDisable = new[] { piece };
            destroy.prefab = "Props/ControlDestroy";
            int broke = 0;
            destroy.onDestroy.AddListener(() => broke++);

            Pad(0f);
            Assert.True(Engine.RunUntil(() => broke == 1, 300));
            Engine.RunFrames(1);
            Assert.True(whole == null);
            Assert.True(broken.activeSelf);
            Assert.False(piece.isKinematic);
            Assert.True(piece.velocity.magnitude > 10f, "piece " + piece.velocity);
            Assert.False(trigger.enabled);

            // A minute later a new prop stands in its place; a second later the broken one is gone.
            Vector3 place = prop.transform.position;
            Pad(0f, 0f, false, 1f);
            Engine.RunSeconds(60.5f);
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<ControlDestroy>().Length);
            Assert.True(Engine.RunUntil(() => prop == null, 100));
            var respawned = UnityEngine.Object.FindObjectOfType<ControlDestroy>();
            Assert.Equal(place, respawned.transform.position);
        }

        [Fact]
        public void Leaving_a_race_for_the_garage_unloads_the_track_scene_and_the_drift_score_goes_to_the_stats()
        {
            StartRace<DriftRaceModeState>(RaceMode.Drift);
            RaceCar raceCar = car;
            ThrowIntoDrift(80f, 0.5f);
            Assert.True(Engine.RunUntil(() => drift.pointsAndExtraPoints > 200, 600));
            Press(KeyCode.Escape);
            int driven = drift.pointsAndExtraPoints;
            // the score goes to the platform stat in steps of 5000, the rest when the controller is disabled
            Assert.False(Steamworks.SteamStandIn.TryGetStat("DriftScore", out double _));
            ((UIInGameMenuContext)top).OnEndRaceClick();
            Assert.True(Engine.RunUntil(() => States.current is GarageGUIState, 300));
            Engine.RunFrames(2);
            Assert.True(raceCar == null);
            Assert.Null(UnityEngine.Object.FindObjectOfType<CheckpointManager>());
            Assert.Null(UnityEngine.Object.FindObjectOfType<RaceTrack>());
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<DriftController>());
            Assert.True(Steamworks.SteamStandIn.TryGetStat("DriftScore", out double score));
            Assert.InRange(score, driven, driven + 1);

            // the next race loads its track afresh
            States.State<LoadRaceState>().LoadLocalRace();
            Assert.True(Engine.RunUntil(() => States.mainCurrent is DriftRaceModeState, 300));
            Assert.Single(UnityEngine.Object.FindObjectsOfType<CheckpointManager>());
            Assert.True(car != null && car != raceCar);
        }

        [Fact]
        public void The_steering_device_in_use_picks_its_controls_preset()
        {
            StartRace<FreerideRaceModeState>(RaceMode.Freeride);
            Engine.SetKey(KeyCode.D, true);
            Engine.RunFrames(5);
            Engine.SetKey(KeyCode.D, false);
            Assert.Equal(4f, PelvaLix.Simulator.GetParamFloat(PelvaLix.ParamFloat.SteerSpeed));
            Assert.Equal(1f, PelvaLix.Simulator.GetParamFloat(PelvaLix.ParamFloat.SteerAssist));

            Pad(0.3f);
            Engine.RunFrames(5);
            Assert.Equal(6f, PelvaLix.Simulator.GetParamFloat(PelvaLix.ParamFloat.SteerSpeed));
            Assert.Equal(0.8f, PelvaLix.Simulator.GetParamFloat(PelvaLix.ParamFloat.SteerAssist));
        }
    }
}
