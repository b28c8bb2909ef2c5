using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DI;
using Rewired;
using Steamworks;
using UnityEngine;
using Xunit;
using SyncMultiplayer;
using EStats = StatsManager.EStats;

namespace Game.Tests
{
    // The platform stats (StatsManager through the worker the overlay hands out), the stats a drift race
    // feeds, and the player profile screen.
    public class StatsTests : GameScene
    {
        private const int TestGround = 12;

        private static double Steam(EStats stat)
        {
            return SteamStandIn.TryGetStat(stat.ToString(), out double value) ? value : 0d;
        }

        private static UIPlayerProfileContext OpenProfile()
        {
            UnityEngine.Object.FindObjectOfType<UITopPanelContext>().GoToProfile();
            Engine.RunFrames(5);
            return Top<UIPlayerProfileContext>();
        }

        [Fact]
        public void Stats_are_set_counted_added_kept_at_their_maximum_and_read_as_text_through_Steam()
        {
            Boot();
            int stores = SteamStandIn.storeStatsCount;
            StatsManager.SetStat(EStats.Travel, 12.5f);
            StatsManager.IncStat(EStats.MpWins);
            StatsManager.IncStat(EStats.MpWins);
            StatsManager.AddToStat(EStats.ATSpeed, 1500);
            StatsManager.AddToStat(EStats.ATSpeed, 500);
            StatsManager.TrySetMaxStat(EStats.ProfileLevel, 7);
            StatsManager.TrySetMaxStat(EStats.ProfileLevel, 4);
            Assert.Equal(12.5, Steam(EStats.Travel));
            Assert.Equal(2, Steam(EStats.MpWins));
            Assert.Equal(2000, Steam(EStats.ATSpeed));
            Assert.Equal(7, Steam(EStats.ProfileLevel));
            Assert.Equal(stores + 6, SteamStandIn.storeStatsCount); // stored on every change
            Assert.Equal("12.50", StatsManager.GetStatAsString(EStats.Travel, "{0:F2}"));
            Assert.Equal("2", StatsManager.GetStatAsString(EStats.MpWins));

            // Values no stat may take are refused: negative, not a number, more than one step may add.
            StatsManager.AddToStat(EStats.ATSpeed, -300);
            StatsManager.AddToStat(EStats.ATSpeed, 2000000);
            StatsManager.AddToStat(EStats.Travel, float.NaN);
            StatsManager.TrySetMaxStat(EStats.ProfileLevel, -1);
            StatsManager.SetStat(EStats.MpFriendWins, -5);
            Assert.Equal(2000, Steam(EStats.ATSpeed));
            Assert.Equal(12.5, Steam(EStats.Travel));
            Assert.Equal(7, Steam(EStats.ProfileLevel));
            Assert.Equal(0, Steam(EStats.MpFriendWins));

            // The console lists every stat and clears them.
            var lines = new List<string>();
            Application.LogCallback log = (text, stack, type) => lines.Add(text);
            Application.logMessageReceived += log;
            GameConsole.UserCommand("show_stats", false);
            Application.logMessageReceived -= log;
            Assert.Contains("Travel : 12.5", lines);
            Assert.Contains("ProfileLevel : 7", lines);
            Assert.Equal(Enum.GetValues(typeof(EStats)).Length, lines.Count(l => l.Contains(" : ")));
            GameConsole.UserCommand("clear_stats", false);
            Assert.Equal("0", StatsManager.GetStatAsString(EStats.MpWins));
            Assert.Equal(0, Steam(EStats.ProfileLevel));

            // Without Steam (it went away when the game quit) the overlay hands out the Void worker: nothing is kept.
            StatsManager.SetStat(EStats.MpWins, 3);
            SteamStandIn.steamRunning = false;
            Application.Quit();
            StatsManager.Init();
            StatsManager.IncStat(EStats.MpWins);
            StatsManager.AddToStat(EStats.Travel, 4f);
            Assert.Equal("0", StatsManager.GetStatAsString(EStats.MpWins));
            Assert.Equal(3, Steam(EStats.MpWins));
            Assert.Equal(0, Steam(EStats.Travel));
        }

        [Fact]
        public void The_cached_updater_sends_a_stat_only_each_time_it_passes_a_step()
        {
            Boot();
            StatsManager.SetStat(EStats.DriftScore, 2000);
            var updater = new StatsCachedUpdater(EStats.DriftScore, 5000);
            updater.AddDelta(2500f);
            Assert.Equal(2000, Steam(EStats.DriftScore));
            updater.AddDelta(1000f);
            Assert.Equal(5500, Steam(EStats.DriftScore));
            updater.AddDelta(4000f);
            Assert.Equal(5500, Steam(EStats.DriftScore));
            updater.AddDelta(600f);
            Assert.Equal(10100, Steam(EStats.DriftScore));
            updater.AddDelta(50f);
            updater.SendCurrentToStat();
            Assert.Equal(10150, Steam(EStats.DriftScore));
        }

        [Fact]
        public void A_drift_race_feeds_points_races_played_tricks_and_mileage_into_the_stats()
        {
            Boot();
            Joystick pad = ReInput.controllers.ConnectJoystick("pad", JoystickKind.Gamepad);
            prefs.globals.lastTrackId = TestGround;
            prefs.stats.SetLastRaceModeForTrack(TestGround, RaceMode.Drift);
            States.State<LoadRaceState>().LoadLocalRace();
            Assert.True(Engine.RunUntil(() => States.mainCurrent is DriftRaceModeState, 300), "the race did not load");
            var race = (DriftRaceModeState)States.mainCurrent;
            RaceCar car = race.userCar;

            // Round the test ground's circle, throw the car sideways and hold the drift, then straighten up and stop on
            // the handbrake.
            pad.SetAxis("Right Trigger", 1f);
            pad.SetAxis("Left Stick X", 0.15f);
            Assert.True(Engine.RunUntil(() => car.carX.speedKMH > 80f, 1500));
            pad.SetAxis("Left Stick X", 0.5f);
            pad.SetButton("A", true);
            Engine.RunFrames(15);
            pad.SetButton("A", false);
            Engine.RunSeconds(4f);
            pad.SetAxis("Left Stick X", 0f);
            pad.SetAxis("Right Trigger", 0f);
            pad.SetButton("A", true);
            Assert.True(Engine.RunUntil(() => race.currentDriftPoints > 0 && car.carX.speedKMH < 0.5f, 800), "no drift was banked");
            int points = race.currentDriftPoints;
            race.ForceFinishRace();
            Engine.RunFrames(5);
            Assert.IsType<UIPostCombatContext>(top);

            var stats = prefs.stats;
            Assert.Equal(1, stats.driftRacesPlayed);
            Assert.Equal(points, stats.maxPointsPerRace);
            Assert.Equal(points, stats.averagePointsPerRace);
            Assert.InRange(stats.maxPointsPerDrift, 1, points);
            float miles = stats.carMileage[1];
            Assert.True(miles > 0.1f, "miles " + miles);
            Assert.Equal(miles * 1.60934f, Steam(EStats.Travel), 3);
            Assert.True(Steam(EStats.ATAccuracy) + Steam(EStats.ATAngle) + Steam(EStats.ATSpeed) + Steam(EStats.ATClippingPoint) > 0, "no trick reached its stat");

            // Retry: the drift controller starts over and sends the drift score it counted; an empty second run
            // halves the average and leaves the best.
            Top<UIPostCombatContext>().OnRetryClick();
            Assert.InRange(Steam(EStats.DriftScore), points - 1, points * 2);
            Engine.RunFrames(10);
            race.ForceFinishRace();
            Assert.Equal(2, stats.driftRacesPlayed);
            Assert.Equal(points, stats.maxPointsPerRace);
            Assert.Equal(points / 2f, stats.averagePointsPerRace, 2);

            // Back in the garage the saves wait no more: the stats are there at the next start.
            Engine.RunFrames(5);
            Top<UIPostCombatContext>().GotoGarage();
            Assert.True(Engine.RunUntil(() => States.current is GarageGUIState, 600));
            Reboot();
            Assert.Equal(2, prefs.stats.driftRacesPlayed);
            Assert.Equal(points / 2f, prefs.stats.averagePointsPerRace, 2);
            Assert.Equal(miles, prefs.stats.carMileage[1]);
        }

        [Fact]
        public void The_result_screen_counts_its_cup_and_all_gold_only_with_a_gold_cup_on_every_track()
        {
            Boot();
            var model = DependencyInjector.Resolve<DB.BaseModel>();
            prefs.globals.lastCarId = 1;
            prefs.globals.lastTrackId = 1;
            // A gold result on every track but Winterfell reversed (38).
            foreach (DB.Meta.Track track in model.QueryAll<DB.Meta.Track>().Where(t => t.enabled && !t.hidden && t.id != 38))
                prefs.stats.SetRaceResult(new DB.Meta.RaceResult { trackId = track.id, carId = 1, profileId = 11, raceMode = RaceMode.Drift, recordDriftPoints = 200000 });

            ShowResult(45000); // Red Ring with the Spark on Stock: gold from 40000
            Assert.Equal(1, Top<UIPostCombatContext>().cupIndex.value);
            Assert.Equal(1, Steam(EStats.CupsGold));
            Assert.Equal(0, Steam(EStats.CupsAllGold));
            // shown again on the way back from the replay: the same result is not counted twice
            Top<UIPostCombatContext>().Hide();
            owner.Push<UIPostCombatContext>();
            Engine.RunFrames(3);
            Assert.Equal(1, Steam(EStats.CupsGold));

            Top<UIPostCombatContext>().Hide();
            Engine.RunFrames(2);
            prefs.stats.SetRaceResult(new DB.Meta.RaceResult { trackId = 38, carId = 1, profileId = 11, raceMode = RaceMode.Drift, recordDriftPoints = 100000 });
            ShowResult(13000);
            Assert.Equal(3, Top<UIPostCombatContext>().cupIndex.value);
            Assert.Equal(1, Steam(EStats.CupsBronze));
            Assert.Equal(1, Steam(EStats.CupsAllGold));
        }

        // The result as the race state shows it.
        private static void ShowResult(int driftPoints)
        {
            var award = new BaseRaceModeState.DetailedRaceAward { raceDriftPoints = driftPoints, raceTimeSpent = 100f };
            owner.Push<UIPostCombatContext>().SetResult(RaceMode.Drift, null, award);
            Engine.RunFrames(3);
        }

        [Fact]
        public void The_profile_shows_the_player_money_counts_stats_mileage_time_and_subscription()
        {
            Boot();
            var stats = prefs.stats;
            stats.cups1 = 2;
            stats.cups3 = 1;
            stats.driftRacesPlayed = 5;
            stats.timeAttackRacesPlayed = 3;
            stats.MPRacesPlayed = 4;
            stats.maxPointsPerRace = 52000.4f;
            stats.maxPointsPerDrift = 8000f;
            stats.averagePointsPerRace = 31000f;
            stats.carMileage[1] = 60f;
            stats.carMileage[2] = 15f;
            stats.Save();
            StatsManager.IncStat(EStats.MpWins);
            DependencyInjector.Resolve<TransactionManager>().TryToPerformUnlockTransaction(TransactionManager.UnlockType.Car, 2, 12000, ECurrencyType.Coins);
            Engine.RunSeconds(75f);

            UIPlayerProfileContext profile = OpenProfile();
            Assert.Equal("Player", profile.playerName.value);
            Assert.Equal(18000, profile.playerMoney.value);
            Assert.Equal("2/10", profile.carCount.value);
            Assert.Equal("2/6", profile.trackCount.value);
            Assert.Equal("lvl 1", profile.playerLevel.value);
            Assert.Equal(2, profile.goldCups.value);
            Assert.Equal(1, profile.bronzeCups.value);
            Assert.Equal(5, profile.driftRacesCount.value);
            Assert.Equal(3, profile.timeattackRacesCount.value);
            Assert.Equal(4, profile.mpRacesCount.value);
            Assert.Equal(52000, profile.maxPointsPerRace.value);
            Assert.Equal(8000, profile.maxPointsPerDrift.value);
            Assert.Equal(31000, profile.averagePoints.value);
            Assert.Equal("120.70 km", profile.traveledKm.value); // 75 miles
            Assert.Equal("1", profile.mpWins.value);
            long played = prefs.stats.timeInGame;
            Assert.InRange(played, 75, 80); // the start took a moment too
            Assert.Equal(UIUtils.TimeToHMSString(played), profile.timeInGame.value);
            Assert.True(profile.subsVisible.value);
            Assert.False(profile.subsActive.value);
            Assert.Equal("Subscription not active", profile.subsStatus.value);

            // Per car: km and hours at 120 km/h, the most driven first, every car of the catalog listed.
            List<CarUsageStatListItem> cars = profile.m_carStatsController.items;
            Assert.Equal(10, cars.Count);
            Assert.Equal(new[] { "Spark", "Falcon" }, cars.Take(2).Select(c => c.name));
            Assert.Equal(96.56f, cars[0].kilometers, 2);
            Assert.Equal(0.25f, cars[1].percent, 3);
            Assert.Equal("0:48:17", cars[0].hours);
            Engine.RunSeconds(10f);
            Assert.Equal(UIUtils.TimeToHMSString(played + 10), profile.timeInGame.value);

            // Time in game goes on from the saved total after the game quits and starts again.
            profile.OnClickClose();
            KeepAliveManager.Quit();
            Reboot();
            Assert.InRange(prefs.stats.timeInGame, played + 10, played + 15);
        }

        [Fact]
        public void Steam_keeps_the_players_stats_for_the_next_start()
        {
            Boot();
            StatsManager.AddToStat(EStats.Travel, 3.5f);
            StatsManager.SetStat(EStats.DriftScore, 4200);
            Reboot();
            UIPlayerProfileContext profile = OpenProfile();
            Assert.Equal("3.50 km", profile.traveledKm.value);
            Assert.Equal("4200", profile.driftScoreAggregate.value);
        }

        [Fact]
        public void Reset_progress_asks_then_clears_the_stats_progress_and_ghosts_and_restarts_a_new_player()
        {
            Boot();
            StatsManager.SetStat(EStats.DriftScore, 12000);
            prefs.stats.driftRacesPlayed = 2;
            prefs.stats.Save();
            DependencyInjector.Resolve<TransactionManager>().TryToPerformUnlockTransaction(TransactionManager.UnlockType.Car, 2, 12000, ECurrencyType.Coins);
            var ghost = new GhostData();
            ghost.Add(0f, Vector3.zero, Quaternion.identity, Vector3.zero);
            ghost.Save(TestGround, SubroomMode.Challenge, null);
            string ghosts = Path.Combine(dataPath, "Ghosts");
            Assert.True(Directory.Exists(ghosts));

            UIPlayerProfileContext profile = OpenProfile();
            profile.OnClickResetStats();
            Engine.RunFrames(5);
            var question = Assert.IsAssignableFrom<UIBaseDialogContext>(top);
            question.buttons[0].OnClick(); // Cancel
            Engine.RunFrames(5);
            Assert.Same(profile, top);
            Assert.Equal(12000, Steam(EStats.DriftScore));

            profile.OnClickResetStats();
            Engine.RunFrames(5);
            Top<UIBaseDialogContext>().buttons[1].OnClick(); // Yes
            Engine.RunFrames(2);
            Assert.True(Engine.RunUntil(() => States.current is GarageGUIState, 3000));
            Assert.Equal(0, Steam(EStats.DriftScore));
            Assert.False(Directory.Exists(ghosts));
            Assert.IsType<UIMainMenuContext>(top);
            // Nothing of the old player is written back, at the restart or later.
            Reboot();
            profile = OpenProfile();
            Assert.Equal(0, profile.driftRacesCount.value);
            Assert.Equal(30000, profile.playerMoney.value);
            Assert.Equal("1/10", profile.carCount.value);
            Assert.Equal("0", profile.driftScoreAggregate.value);
        }
    }
}
