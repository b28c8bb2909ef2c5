using System;
using System.Collections.Generic;
using DI;
using PrefsModels;
using UnityEngine;
using Xunit;
using Unlock = TransactionManager.UnlockType;

namespace Game.Tests
{
    // The saved progress as the start builds it (GamePrefs.InitCoroutine inside Boot) and the models' own
    // methods; restarts are the game's restart (GameManager.GameRestart) or a new start on the same save folder.
    public class PrefsTests : GameScene
    {
        private static TransactionManager transactions => DependencyInjector.Resolve<TransactionManager>();

        private static void Restart()
        {
            GameManager.GameRestart();
            Engine.RunFrames(2);
            Assert.True(Engine.RunUntil(() => States.current is GarageGUIState, 3000), "the restart did not reach the garage");
        }

        public override void Dispose()
        {
            Singleton<GameplayEvents>.instance.clock = () => DateTime.UtcNow;
            base.Dispose();
        }

        [Fact]
        public void A_new_player_gets_the_start_money_and_what_is_spent_and_earned_survives_a_restart()
        {
            Boot();
            Assert.Equal(30000, prefs.money.coins);
            Assert.Equal(1000, prefs.money.ratingPoints);

            Assert.True(transactions.TryToPerformUnlockTransaction(Unlock.Car, 2, 12000, ECurrencyType.Coins));
            prefs.money.coins += 2500;
            Assert.Equal(20500, prefs.money.coins);

            // More than the player has, or a negative price: refused, nothing changes.
            Assert.False(transactions.TryToPerformUnlockTransaction(Unlock.Car, 3, 25000, ECurrencyType.Coins));
            Assert.False(transactions.TryToPerformUnlockTransaction(Unlock.Car, 3, -100, ECurrencyType.Coins));
            Assert.False(transactions.TryToPerformUnlockTransactions(Unlock.CarPart, new[] { 102, 103 }, 20501, ECurrencyType.Coins));
            Assert.Equal(20500, prefs.money.coins);
            Assert.True(prefs.locks.GetCarLockState(3));
            Assert.True(prefs.locks.GetCarPartLockState(1, 102));

            Restart();
            Assert.Equal(20500, prefs.money.coins);
            Assert.False(prefs.locks.GetCarLockState(2));

            Reboot();
            Assert.Equal(20500, prefs.money.coins);
            Assert.Equal(1000, prefs.money.ratingPoints);
            Assert.False(prefs.locks.GetCarLockState(2));
            Assert.True(prefs.locks.GetCarLockState(3));
        }

        [Fact]
        public void Race_exp_raises_the_level_from_the_exp_table_and_opens_the_features_of_the_level()
        {
            Boot();
            var features = prefs.globals.gameFeaturesRequiredLevels;
            Assert.Equal(1, prefs.playerProfile.level);
            Assert.Equal(100, prefs.playerProfile.nextLevelExp);
            Assert.True(transactions.TryToPerformUnlockTransaction(Unlock.Track, 10, 15000, ECurrencyType.Coins));
            prefs.locks.GetAvailableAndAllTracksCount(out int tracks, out int allTracks);
            Assert.Equal("2/6", tracks + "/" + allTracks); // Harbor Docks needs level 3

            // Exp as the race result applies it: earned in the race, then Apply.
            var exp = DependencyInjector.Resolve<GameExpController>();
            GameEvents.DriftExpEarned(new GameEvents.DriftExpInfo(260f));
            exp.Apply();

            Assert.Equal(260, prefs.playerProfile.exp);
            Assert.Equal(3, prefs.playerProfile.level); // table 0, 100, 250, 450
            Assert.Equal(250, prefs.playerProfile.prevLevelExp);
            Assert.Equal(450, prefs.playerProfile.nextLevelExp);
            Assert.Equal(3, prefs.globals.lastLevelNotify);
            Assert.True(prefs.playerProfile.level >= features[DB.Meta.GameGlobalFeature.PaintRim]);
            Assert.True(prefs.playerProfile.level >= features[DB.Meta.GameGlobalFeature.CarClass2]);
            Assert.True(prefs.playerProfile.level < features[DB.Meta.GameGlobalFeature.PaintGlass]);
            prefs.locks.GetAvailableAndAllTracksCount(out tracks, out allTracks);
            Assert.Equal("3/6", tracks + "/" + allTracks);
            Assert.True(Steamworks.SteamStandIn.TryGetStat("ProfileLevel", out double statLevel) && statLevel == 3);

            Reboot();
            Assert.Equal(3, prefs.playerProfile.level);
            Assert.Equal(3, prefs.globals.lastLevelNotify);
        }

        [Fact]
        public void Locks_start_from_the_database_open_when_paid_and_DLC_and_event_content_stays_locked()
        {
            var events = Singleton<GameplayEvents>.instance;
            events.clock = () => new DateTime(2025, 12, 1, 12, 0, 0, DateTimeKind.Utc);
            Boot();
            var locks = prefs.locks;
            Assert.False(locks.GetCarLockState(1));
            Assert.True(locks.GetCarLockState(2));
            Assert.False(locks.GetProfileLockState(11));
            Assert.True(locks.GetProfileLockState(12));
            Assert.False(locks.GetTrackLockState(1));
            Assert.True(locks.GetTrackLockState(10));
            Assert.True(locks.GetCarPartLockState(1, 102));
            locks.GetAvailableAndAllCarsCount(out int cars, out int allCars);
            Assert.Equal("1/10", cars + "/" + allCars);

            Assert.True(transactions.TryToPerformUnlockTransaction(Unlock.Car, 2, 12000, ECurrencyType.Coins));
            Assert.True(transactions.TryToPerformUnlockTransaction(Unlock.Profile, 12, 5000, ECurrencyType.Coins));
            Assert.True(transactions.TryToPerformUnlockTransaction(Unlock.Track, 10, 10000, ECurrencyType.Coins));
            prefs.globals.lastCarId = 1;
            Assert.True(transactions.TryToPerformUnlockTransactions(Unlock.CarPart, new[] { 102, 103 }, 3000, ECurrencyType.Coins));
            Assert.Equal(0, prefs.money.coins);
            Assert.False(locks.GetCarLockState(2));
            Assert.False(locks.GetProfileLockState(12));
            Assert.False(locks.GetTrackLockState(10));
            Assert.False(locks.GetCarPartLockState(1, 103));
            Assert.True(locks.GetCarPartLockState(2, 103)); // the part was bought for the car driven
            locks.GetAvailableAndAllCarsCount(out cars, out allCars);
            Assert.Equal("2/10", cars + "/" + allCars);

            // The subscription DLC car and track stay locked, even recorded as unlocked; the Halloween car only
            // opens while the event runs.
            locks.RecordUnlock(Unlock.Car, 8);
            Assert.True(locks.GetCarLockState(8));
            Assert.True(locks.GetTrackLockState(11));
            Assert.True(locks.GetCarLockState(6));
            events.clock = () => new DateTime(2025, 10, 20, 12, 0, 0, DateTimeKind.Utc);
            Assert.False(locks.GetCarLockState(6));
            events.clock = () => new DateTime(2025, 12, 1, 12, 0, 0, DateTimeKind.Utc);

            Reboot();
            locks = prefs.locks;
            Assert.False(locks.GetCarLockState(2));
            Assert.False(locks.GetProfileLockState(12));
            Assert.False(locks.GetTrackLockState(10));
            Assert.False(locks.GetCarPartLockState(1, 102));
            Assert.True(locks.GetCarPartLockState(1, 104));
            Assert.True(locks.GetCarLockState(8));
            Assert.True(locks.GetCarLockState(6));
        }

        [Fact]
        public void Settings_car_visuals_setups_cameras_popups_and_multiplayer_data_survive_a_restart()
        {
            Boot();
            GlobalModel globals = prefs.globals;
            globals.showMinimap = false;
            globals.speedKmh = false;
            globals.musicVolume = 0.3f;
            globals.steeringAssistent = GlobalModel.SteeringAssist.None;
            globals.lastTrackId = 37;
            globals.favoriteColors.Add(new CarColorFavorite(Color.red, Color.white, Color.black));
            globals.Save();
            DependencyInjector.Resolve<GraphicsQuality>().shadows = 0;

            CarVisualManager.VisualSettings visual = prefs.carSettings.GetVisualForCar(1).Copy();
            visual.colorId = 3;
            visual.bodyColor = Color.red;
            visual.parts.Add(102);
            prefs.carSettings.SetVisualForCar(1, visual);
            prefs.carSettings.SetProfilePerCar(1, 12);
            var tuning = new ProfilesInfo.Profile(12);
            tuning.controllers["front_disc_diam"] = 0.8f;
            prefs.carSettings.SetProfileInfo(12, tuning);

            prefs.customCameras.UpdateCameras(new List<FreeCamItemViewModel> { new FreeCamItemViewModel(null, "cam", 0, new Vector3(1f, 2f, 3f), null) });
            DateTime shown = prefs.popupLastShown.UpdatePopupLastShownDate("news");
            prefs.multiplayerUI.data = new UIMultiplayerData { roomName = "Evening drift", trackId = 37 };

            Reboot();
            globals = prefs.globals;
            Assert.False(globals.showMinimap);
            Assert.False(globals.speedKmh);
            Assert.Equal(0.3f, globals.musicVolume);
            Assert.Equal(GlobalModel.SteeringAssist.None, globals.steeringAssistent);
            Assert.Equal(Color.red, globals.favoriteColors[0].colorMain);
            Assert.Equal(0, prefs.graphics.shadows);
            visual = prefs.carSettings.GetVisualForCar(1);
            Assert.Equal(3, visual.colorId);
            Assert.Equal(Color.red, visual.bodyColor);
            Assert.Equal(new List<int> { 102 }, visual.parts);
            Assert.Null(prefs.carSettings.GetVisualForCar(2).colorId);
            Assert.Equal(12, prefs.carSettings.GetProfileIdForCar(1));
            Assert.Equal(0.8f, prefs.carSettings.GetProfileInfo(12).controllers["front_disc_diam"]);
            Assert.Equal(new Vector3(1f, 2f, 3f), prefs.customCameras.GetCameras()[0].position);
            Assert.Equal(shown, prefs.popupLastShown.GetPopupLastShownDate("news"));
            Assert.Equal("Evening drift", prefs.multiplayerUI.data.roomName);
            Assert.Equal(37, prefs.multiplayerUI.data.trackId);
        }

        [Fact]
        public void A_save_damaged_by_a_crash_is_restored_from_its_reserve_copy()
        {
            Boot();
            Assert.True(transactions.TryToPerformUnlockTransaction(Unlock.Car, 2, 12000, ECurrencyType.Coins));
            string money = prefs.money.storageKey;
            string locks = prefs.locks.storageKey;
            string json = CryptoPlayerPrefs.GetString(money, null);

            // The write of the money was cut off; the locks were overwritten with something that is no JSON.
            CryptoPlayerPrefs.SetString(money, json.Substring(0, json.Length / 2));
            CryptoPlayerPrefs.SetString(locks, "\u0000\u0000\u0000");
            CryptoPlayerPrefs.Save();

            Reboot();
            Assert.Equal(18000, prefs.money.coins);
            Assert.False(prefs.locks.GetCarLockState(2));
            Assert.Equal(json, CryptoPlayerPrefs.GetString(money, null));

            // A main copy that reads but disagrees with its reserve (coins edited outside the game): the reserve wins.
            CryptoPlayerPrefs.SetString(money, json.Replace("18000", "999999"));
            CryptoPlayerPrefs.Save();
            Reboot();
            Assert.Equal(18000, prefs.money.coins);
        }

        [Fact]
        public void Money_earned_while_saves_are_locked_is_written_when_the_game_stops()
        {
            Boot();
            // Away from the main menu saves wait: the main menu locks them when it hides behind the profile.
            UnityEngine.Object.FindObjectOfType<UITopPanelContext>().GoToProfile();
            Engine.RunFrames(5);
            Assert.True(BasePrefsModel.savesLocked);
            prefs.money.coins += 4000;
            Assert.Contains("30000", CryptoPlayerPrefs.GetString(prefs.money.storageKey, "30000"));
            KeepAliveManager.Quit();

            Reboot();
            Assert.Equal(34000, prefs.money.coins);
        }
    }
}
