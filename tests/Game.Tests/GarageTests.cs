using System;
using System.Linq;
using System.Reflection;
using PelvaLix.Gameplay.RatingSystem;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The main menu, the garage, the car catalog and buying a car, the specs table, the top and bottom
    // panels, driven by keys from the main menu (a tile or button press = Return on the selected one).
    public class GarageTests : GameScene
    {
        private static GameplayEvents events => Singleton<GameplayEvents>.instance;

        public GarageTests()
        {
            GameConsole.TakeAll();
            GUICommonGodVoice.Clear();
        }

        public override void Dispose()
        {
            events.clock = () => DateTime.UtcNow;
            WebConfigManager.MultiplayerMasterServerUrl = null;
            typeof(GlobalRating).GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            base.Dispose();
        }

        private static T Shown<T>() where T : BaseContext
        {
            return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.isActive);
        }

        private static string Selected()
        {
            var screen = (Binding.Base.BaseBindingBehaviourTarget)top;
            return screen.selectedItem != null ? screen.selectedItem.name : null;
        }

        // The garage from the main menu's first tile, then its first button (the catalog).
        private static UICarsCatalogContext OpenCatalog()
        {
            Press(KeyCode.Return);
            Assert.IsType<UIGarageContext>(top);
            Assert.Equal("Catalog", Selected());
            Press(KeyCode.Return);
            return Shown<UICarsCatalogContext>();
        }

        private static GarageCatalogSubItemController Tile(UICarsCatalogContext catalog, string car)
        {
            return catalog.lines.SelectMany(l => l).Single(t => t.title.value == car);
        }

        // A click on the car's tile, then A (Return) as the bottom panel offers it.
        private static void Pick(UICarsCatalogContext catalog, string car)
        {
            Tile(catalog, car).OnClick();
            Press(KeyCode.Return);
        }

        [Fact]
        public void Main_menu_tiles_open_the_garage_and_the_track_selector_of_each_race_mode()
        {
            Boot();
            Assert.Equal("Garage", Selected());
            RaceMode[] modes = { RaceMode.Drift, RaceMode.TimeAttack, RaceMode.Freeride };
            foreach (RaceMode mode in modes)
            {
                Press(KeyCode.RightArrow);
                Press(KeyCode.Return);
                Assert.Equal(mode, Top<UISelectorTrackContext>().raceMode);
                Press(KeyCode.Escape);
                Assert.IsType<UIMainMenuContext>(top);
                Assert.Equal(mode.ToString(), Selected().Replace("DriftRaces", "Drift").Replace("Training", "Freeride"));
            }
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Assert.Equal(RaceMode.XDS, Top<UISelectorTrackContext>().raceMode);
            Press(KeyCode.Escape);
            // the menu keeps four single-player tickets (0..3): back from XDS it stands on the fourth
            Assert.Equal("Training", Selected());

            // The Halloween tile is shut outside the event; past the row's end the arrow turns the page.
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Assert.IsType<UIMainMenuContext>(top);
            Press(KeyCode.RightArrow);
            Assert.Equal(1, Top<UIMainMenuContext>().indexCategory.value);
            Assert.Equal("Garage", Selected());

            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Assert.Equal("Matchmaking", Selected());
            Press(KeyCode.Return);
            Assert.Equal("Matchmaking is not available.", GUICommonGodVoice.lastText);
            Press(KeyCode.LeftArrow);
            Press(KeyCode.Return);
            Assert.IsType<MultiplayerPCState>(States.current);
        }

        [Fact]
        public void Page_keys_switch_the_tabs_and_the_subscription_tab_needs_the_server()
        {
            Boot();
            var menu = Top<UIMainMenuContext>();
            // No master server answered the start.
            Assert.True(RunUntil(() => WebConfigManager.status == WebConfigManager.EStatus.HaveNoInternet));
            Press(KeyCode.PageDown);
            Assert.Equal(1, menu.indexCategory.value);
            Press(KeyCode.PageDown);
            Assert.Equal(2, menu.indexCategory.value);
            Press(KeyCode.PageDown);
            Assert.Equal(2, menu.indexCategory.value);
            Assert.Null(Shown<UISubscriptionContext>());
            Assert.Equal("No connection to the server.", GUICommonGodVoice.lastText);

            WebConfigManager.status = WebConfigManager.EStatus.Ready;
            Press(KeyCode.PageUp);
            Press(KeyCode.PageDown);
            Assert.Equal(3, menu.indexCategory.value);
            Assert.NotNull(Shown<UISubscriptionContext>());
            Press(KeyCode.PageUp);
            Assert.Equal(2, menu.indexCategory.value);
            Assert.Null(Shown<UISubscriptionContext>());
        }

        [Fact]
        public void Rating_banner_shows_the_season_of_the_master_server_and_an_inactive_one_without_it()
        {
            Boot();
            var menu = Top<UIMainMenuContext>();
            Engine.RunSeconds(1f);
            Assert.Equal("N/A", menu.ratingPosition.value);
            Assert.Equal("Challenge not active", menu.matchmakingState.value);
            Assert.False(menu.visibleMatchmakingStatus.value);

            // The server comes up: the next start finds it and the menu asks it.
            var master = new MasterServerStandIn { qualificationRaces = 3 };
            master.Start();
            try
            {
                WebConfigManager.MultiplayerMasterServerUrl = master.url;
                Reboot();
                menu = Top<UIMainMenuContext>();
                Assert.True(RunUntil(() => menu.ratingPosition.value != "N/A"), "no answer from the master server");
                Engine.RunFrames(2);
                Assert.Equal("1 Position / Division 3/ League 2", menu.ratingPosition.value);
                Assert.True(menu.visibleMatchmakingStatus.value);
                Assert.Equal("Qualification races", menu.matchmakingState.value);
                Assert.Equal("Season ends in 07d:00h", menu.matchmakingInfo.value);
                Assert.Equal("rank_6", menu.rankSprite.value.name);

                // qualified: the active season's status shows no "not active"
                master.qualificationRaces = 0;
                Reboot();
                menu = Top<UIMainMenuContext>();
                Assert.True(RunUntil(() => menu.ratingPosition.value != "N/A"), "no answer from the master server");
                Engine.RunFrames(2);
                Assert.True(menu.visibleMatchmakingStatus.value);
                Assert.Equal("", menu.matchmakingState.value);
            }
            finally
            {
                master.Stop();
            }
        }


        [Fact]
        public void Event_timer_counts_down_the_Halloween_event_which_opens_its_tile_while_it_runs()
        {
            events.clock = () => new DateTime(2025, 10, 20, 12, 0, 0, DateTimeKind.Utc);
            Boot();
            var menu = Top<UIMainMenuContext>();
            Assert.False(menu.eventsLocked.value);
            Assert.Equal("16d:12h", menu.eventsTimer.value);
            menu.GoToHalloweenEvent();
            Assert.Equal(RaceMode.HalloweenEvent, Top<UISelectorTrackContext>().raceMode);
            Press(KeyCode.Escape);

            events.clock = () => new DateTime(2025, 12, 1, 12, 0, 0, DateTimeKind.Utc);
            Engine.RunFrames(2);
            Assert.True(menu.eventsLocked.value);
            Assert.Equal("317d:12h", menu.eventsTimer.value);
            menu.GoToHalloweenEvent();
            Assert.Same(menu, top);
        }

        [Fact]
        public void Garage_shows_the_car_class_setup_and_coin_factor_and_no_Gold_DLC_money()
        {
            Boot();
            Press(KeyCode.Return);
            var garage = Top<UIGarageContext>();
            Assert.Equal("Spark", garage.carName.value);
            Assert.Equal("class 1", garage.carClass.value);
            Assert.Equal("Stock", garage.profileName.value);
            Assert.Equal("1", garage.coinFactor.value);
            Assert.Equal("ico_stock", garage.setupIcon.value);
            Assert.Equal(30000, prefs.money.coins);
            Assert.False(prefs.money.isDLCMoneyApplied);

            // Top panel: money, level, races played as the race leaves them, the avatar.
            var panel = Shown<UITopPanelContext>();
            Assert.Equal("<color=white>$</color> 30 000", panel.moneyPlayer.value);
            Assert.Equal("lvl 1", panel.levelPlayer.value);
            prefs.stats.driftRacesPlayed = 3;
            prefs.stats.timeAttackRacesPlayed = 2;
            Engine.RunFrames(1);
            Assert.Equal("3", panel.driftTracksComplete.value);
            Assert.Equal("2", panel.timeattackTracksComplete.value);
            Assert.NotNull(panel.avatar.value);

            // Bottom panel: its hints' keys run their actions (B back to the menu, without asking to quit).
            var hints = Shown<UIBottomPanelContext>().GetComponentsInChildren<Binding.Components.ActionElementBinding>()
                .Where(h => !string.IsNullOrEmpty(h.hint.value));
            Assert.Equal(new[] { "NavCancelBtnB: Back", "NavSelectBtnA: Select" }, hints.Select(h => h.actionType + ": " + h.hint.value));
            Press(KeyCode.Escape);
            Assert.IsType<UIMainMenuContext>(top);
            Assert.Null(Shown<UIBaseDialogContext>());
        }

        [Fact]
        public void Catalog_groups_the_cars_by_class_with_lock_reasons_and_prices_and_the_arrows_move()
        {
            events.clock = () => new DateTime(2025, 12, 1, 12, 0, 0, DateTimeKind.Utc);
            Boot();
            var catalog = OpenCatalog();
            Assert.Equal("1/10", catalog.countCars.value);
            var rows = catalog.GetComponentsInChildren<GarageCatalogItemController>();
            Assert.Equal(new[] { "class 1", "class 2", "class 3", "class 4", "class 5" }, rows.Select(r => r.classCar.value));
            Assert.Equal(new[] { "Spark", "Falcon" }, rows[0].subItems.Select(t => t.title.value));
            Assert.Equal(new[] { "Apex", "Zenith" }, rows[4].subItems.Select(t => t.title.value));

            var falcon = Tile(catalog, "Falcon");
            Assert.False(falcon.isLocked.value);
            Assert.Equal(12000, falcon.cost.value);
            Assert.Equal(10800, falcon.discountedPrice.value);
            Assert.Equal(0, Tile(catalog, "Spark").cost.value);
            var hornet = Tile(catalog, "Hornet GT");
            Assert.True(hornet.isLocked.value);
            Assert.Equal(3, hornet.lockedLevel.value);
            Assert.True(Tile(catalog, "Pumpkin King").isLockedEvent.value);
            Assert.True(Tile(catalog, "Tempest").isLockedSubscription.value);
            Assert.Equal("Subscription", Tile(catalog, "Tempest").dlcName.value);

            Press(KeyCode.RightArrow);
            Assert.Same(Tile(catalog, "Spark"), catalog.GetSelectionSubItem());
            Press(KeyCode.RightArrow);
            Assert.Same(falcon, catalog.GetSelectionSubItem());
            Press(KeyCode.DownArrow);
            Assert.Equal("Voodoo", catalog.GetSelectionSubItem().title.value);
            Press(KeyCode.LeftArrow);
            Assert.Same(hornet, catalog.GetSelectionSubItem());
            Assert.True(hornet.selected.value);
            Press(KeyCode.UpArrow);
            Assert.Equal("Spark", catalog.GetSelectionSubItem().title.value);
        }

        [Fact]
        public void Buying_a_car_asks_takes_the_coins_and_unlocks_selects_and_saves_it()
        {
            Boot();
            var catalog = OpenCatalog();
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            var dialog = Top<UIBaseDialogContext>();
            Assert.Equal("Buy Falcon for 12000? With a subscription: 10800.", dialog.title.value);
            Assert.Equal(new[] { "Buy", "Subscription", "Cancel" }, dialog.buttons.Select(b => b.text.value));
            Press(KeyCode.Return);

            Assert.Equal(18000, prefs.money.coins);
            Assert.False(prefs.locks.GetCarLockState(2));
            Assert.Equal("Falcon", Top<UIGarageContext>().carName.value);
            Assert.Equal(2, prefs.globals.lastCarId);
            Assert.Equal("<color=white>$</color> 18 000", Shown<UITopPanelContext>().moneyPlayer.value);

            // An owned car is only picked: no question, no coins.
            Press(KeyCode.Return);
            Assert.Equal("2/10", catalog.countCars.value);
            Assert.Equal(0, Tile(catalog, "Falcon").cost.value);
            Press(KeyCode.LeftArrow);
            Press(KeyCode.Return);
            Assert.Equal("Spark", Top<UIGarageContext>().carName.value);
            Assert.Equal(18000, prefs.money.coins);

            // Back at the menu the saves held while in the garage are written; then a new start on the same save.
            Press(KeyCode.Escape);
            Assert.IsType<UIMainMenuContext>(top);
            Reboot();
            Assert.Equal(18000, prefs.money.coins);
            Assert.False(prefs.locks.GetCarLockState(2));
            Assert.Equal(1, prefs.globals.lastCarId);
        }

        [Fact]
        public void The_buy_gates_refuse_event_subscription_level_and_short_money_and_nothing_changes()
        {
            events.clock = () => new DateTime(2025, 12, 1, 12, 0, 0, DateTimeKind.Utc);
            Boot();
            var catalog = OpenCatalog();

            Pick(catalog, "Pumpkin King");
            Assert.EndsWith("Halloween event starts in 317d:12h.", Top<UIBaseDialogContext>().title.value);
            Press(KeyCode.Return);

            // the subscription car's buy page is the subscription offer: it stays locked
            Pick(catalog, "Tempest");
            Assert.Equal(LocalizationKeys.subscription_required.Localized(), Top<UIBaseDialogContext>().title.value);
            Press(KeyCode.Return);

            Pick(catalog, "Hornet GT");
            Assert.Equal("Reach level 3 to unlock this.", Top<UIBaseDialogContext>().title.value);
            Press(KeyCode.Return);

            prefs.money.coins = 11999;
            Pick(catalog, "Falcon");
            Assert.Equal("Not enough money.", Top<UIBaseDialogContext>().title.value);
            Press(KeyCode.Return);

            Assert.Equal(11999, prefs.money.coins);
            foreach (int car in new[] { 2, 3, 6, 8 })
                Assert.True(prefs.locks.GetCarLockState(car));
            Assert.Equal(1, prefs.globals.lastCarId);
            Assert.Equal("1/10", catalog.countCars.value);
        }

        [Fact]
        public void Specs_table_shows_the_setup_figures_with_bars_across_the_cars_setups()
        {
            Boot();
            Press(KeyCode.Return);
            Press(KeyCode.DownArrow);
            Press(KeyCode.DownArrow);
            Press(KeyCode.DownArrow);
            Press(KeyCode.DownArrow);
            Assert.Equal("Setup", Selected());
            Press(KeyCode.Return);
            var setups = Top<UISetupsContext>();
            var table = setups.GetComponentInChildren<CarSpecsTableContext>();
            Assert.Equal("Spark", table.carTitle.value);
            Assert.Equal("class 1", table.carClass.value);
            Assert.Equal("Stock", table.carProfile.value);
            Assert.Matches(@"^\d+ km/h$", table.topSpeed.value);
            Assert.Matches(@"^\d+(\.\d)? s$", table.accelTo100Kmh.value);
            Assert.Matches(@"^\d+ hp \(\d+ rpm\)$", table.maxPower.value);
            Assert.Matches(@"^\d+ Nm \(\d+ rpm\)$", table.maxTorque.value);
            Assert.Matches(@"^\d+ kg$", table.weight.value);

            Engine.RunSeconds(1.2f);
            Slider[] bars = table.GetComponentsInChildren<Slider>();
            Assert.Equal(5, bars.Length);
            // Stock is the slowest, weakest setup of the car: its bars sit at the bottom of the range.
            Assert.Equal(0.3f, bars.Single(b => b.name == "topSpeedSlider").value, 3);
            Assert.Equal(0.3f, bars.Single(b => b.name == "powerSlider").value, 3);

            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Engine.RunSeconds(1.2f);
            Assert.Equal("Ultimate", table.carProfile.value);
            Assert.Equal(1f, bars.Single(b => b.name == "topSpeedSlider").value, 3);
            Assert.Equal(1f, bars.Single(b => b.name == "powerSlider").value, 3);
            Assert.All(bars, b => Assert.InRange(b.value, 0.3f, 1f));
        }
    
        // The car preview of a UI page (GarageCameraBinding on a RawImage; no screen of the first commit places one, so
        // the test puts it under the canvas as a page prefab would hold it).
        [Fact]
        public void Garage_camera_binding_renders_the_car_into_the_image_and_gives_the_camera_back_when_disabled()
        {
            Boot();
            Press(KeyCode.Return);
            GameObject walls = new GameObject("Walls");
            walls.transform.SetParent(GameObject.Find("GarageSurroundings").transform, false);
            var preview = new GameObject("CarPreview", typeof(RectTransform));
            preview.SetActive(false);
            preview.transform.SetParent(GameObject.Find("Root").transform, false);
            ((RectTransform)preview.transform).sizeDelta = new Vector2(400f, 300f);
            var image = preview.AddComponent<RawImage>();
            preview.AddComponent<GarageCameraBinding>().image = image;
            var camera = GameObject.Find("GarageCamera").GetComponent<Camera>();

            preview.SetActive(true);
            Engine.RunFrames(2);
            Assert.Same(camera.targetTexture, image.texture);
            Assert.Equal(new Vector2(400f, 300f), new Vector2(camera.targetTexture.width, camera.targetTexture.height));
            Assert.False(walls.activeSelf);
            Assert.True(GameObject.Find("GarageSurroundings").transform.Find("ground").gameObject.activeSelf);
            Assert.False(camera.GetComponent<CameraRotation>().enabled);
            Assert.InRange(camera.fieldOfView, 5f, 40f);

            preview.SetActive(false);
            Assert.Null(camera.targetTexture);
            Assert.True(walls.activeSelf);
            Assert.True(camera.GetComponent<CameraRotation>().enabled);
            Assert.Equal(60f, camera.fieldOfView);
        }
    }
}
