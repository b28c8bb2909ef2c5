using System.Linq;
using DB.Meta;
using DI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The track selector of each race mode opened from the main menu, the XDS configuration list, race
    // launch, track purchase and its locks.
    public class TrackSelectorTests : GameScene
    {
        public TrackSelectorTests()
        {
            GameConsole.TakeAll();
            GUICommonGodVoice.Clear();
        }

        // The selector of a mode as the main menu's race tiles open it, once its selection has settled.
        private static UISelectorTrackContext OpenSelector(RaceMode mode)
        {
            var menu = Top<UIMainMenuContext>();
            switch (mode)
            {
                case RaceMode.TimeAttack: menu.GoToTimeAttack(); break;
                case RaceMode.XDS: menu.GoToXDS(); break;
                default: menu.GoToDriftRaces(); break;
            }
            Engine.RunSeconds(1f);
            var selector = Top<UISelectorTrackContext>();
            Assert.Equal(mode, selector.raceMode);
            return selector;
        }

        private static TrackSubItemController[][] Rows(UISelectorTrackContext selector)
        {
            return selector.tracksList.GetComponentsInChildren<TrackSelectorItemController>()
                .Select(r => r.GetComponentsInChildren<TrackSubItemController>().Where(t => t.visibleElement.value).ToArray()).ToArray();
        }

        // Race exp as a race result applies it.
        private static void EarnExp(float exp)
        {
            GameEvents.DriftExpEarned(new GameEvents.DriftExpInfo(exp));
            DependencyInjector.Resolve<GameExpController>().Apply();
        }

        [Fact]
        public void Selector_shows_the_tracks_four_to_a_row_with_cup_norms_best_results_and_lock_reasons_and_arrows_move()
        {
            Boot();
            prefs.stats.SetRaceResult(new RaceResult { trackId = 1, carId = 1, profileId = 11, raceMode = RaceMode.Drift, recordDriftPoints = 45000 });
            var selector = OpenSelector(RaceMode.Drift);
            var rows = Rows(selector);
            Assert.Equal(new[] { 4, 2 }, rows.Select(r => r.Length));
            Assert.Equal(new[] { "RED RING", "RED RING", "HARBOR DOCKS", "MOUNTAIN PASS", "WINTERFELL", "WINTERFELL" },
                rows.SelectMany(r => r).Select(t => t.nameMap.value));
            Assert.Equal("track_red_ring", rows[0][0].iconMap.value.name);

            // Norms for the car and setup where the data has them (Spark, Stock on Red Ring), else the track's own.
            var redRing = rows[0][0];
            Assert.Equal(new[] { "40 000", "25 000", "12 000" }, new[] { redRing.goldLimit.value, redRing.silverLimit.value, redRing.bronzeLimit.value });
            Assert.Equal("60 000", rows[0][1].goldLimit.value);
            Assert.True(rows[0][1].isReverse.value);
            Assert.Equal("45 000", redRing.bestResult.value);
            Assert.Equal("---", rows[0][1].bestResult.value);
            Assert.Equal(1, redRing.cupIndex.value);

            Assert.True(rows[0][2].lockedByLevel.value);
            Assert.Equal("Unlocks at level 3", rows[0][2].text.value);
            Assert.True(rows[0][3].lockedBySubscription.value);
            Assert.Equal("Subscription", rows[0][3].dlcName.value);
            Assert.True(rows[1][0].lockedByLevel.value);
            Assert.Equal("Unlocks at level 5", rows[1][0].text.value);
            Assert.Equal("Spark", selector.carTitle.value);
            Assert.Equal("ico_stock", selector.setupIcon.value);

            // The detail panel follows the selection.
            Assert.Equal("RED RING", selector.trackName.value);
            Assert.Equal("45 000", selector.bestResult.value);
            Press(KeyCode.RightArrow);
            Assert.True(selector.isReverse.value);
            Press(KeyCode.DownArrow);
            Assert.Equal("WINTERFELL", selector.trackName.value);
            Assert.Same(rows[1][1], SelectedTile(selector));
            Press(KeyCode.RightArrow);
            Assert.Same(rows[1][1], SelectedTile(selector));
            Press(KeyCode.UpArrow);
            Press(KeyCode.LeftArrow);
            Assert.Equal("RED RING", selector.trackName.value);
            Assert.False(selector.isReverse.value);

            // Time attack: the same tracks with lap-time norms.
            Press(KeyCode.Escape);
            selector = OpenSelector(RaceMode.TimeAttack);
            Assert.True(selector.isTimeattack.value);
            Assert.Equal("1:15.000", Rows(selector)[0][0].goldLimit.value);
            Assert.Equal("--:--.---", Rows(selector)[0][0].bestResult.value);
        }

        private static TrackSubItemController SelectedTile(UISelectorTrackContext selector)
        {
            return selector.GetSelection().trackSubItemController;
        }

        [Fact]
        public void Launch_loads_the_race_of_the_mode_on_the_chosen_track_and_keeps_it_as_the_last_track()
        {
            Boot();
            // a move in the selector's first half second holds: the locked track refuses
            Top<UIMainMenuContext>().GoToTimeAttack();
            Press(KeyCode.DownArrow);
            Engine.RunSeconds(0.5f);
            Press(KeyCode.Return);
            Assert.Equal("Reach level 5 to unlock this.", GUICommonGodVoice.lastText);
            Assert.IsType<UISelectorTrackContext>(top);

            Press(KeyCode.UpArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Assert.True(Engine.RunUntil(() => States.current is TimeAttackRaceModeState, 300), "the race did not start");
            var load = States.State<LoadRaceState>();
            Assert.Equal("red_ring", load.currentArgs.scene);
            Assert.Equal("Reversed", load.currentArgs.configuration);
            Assert.Equal(RaceMode.TimeAttack, load.currentRaceMode);
            Assert.Equal(2, prefs.globals.lastTrackId);
            Assert.Equal(RaceMode.TimeAttack, prefs.stats.GetLastRaceModeForTrack(2));
            Assert.NotNull(load.loadedCar);
        }

        // Winterfell (tracks 37, 38) puts winter tyres on the car for a race with a track configuration (the
        // Halloween pumpkin run); the data has none for its drift races.
        [Fact]
        public void A_winter_track_races_on_winter_tyres()
        {
            Singleton<GameplayEvents>.instance.clock = () => new System.DateTime(2025, 10, 20, 12, 0, 0, System.DateTimeKind.Utc);
            try
            {
                Boot();
                EarnExp(700f);
                Top<UIMainMenuContext>().GoToHalloweenEvent();
                Engine.RunSeconds(1f);
                Assert.Equal(new[] { "RED RING", "WINTERFELL" }, Rows(Top<UISelectorTrackContext>()).SelectMany(r => r).Select(t => t.nameMap.value));
                Press(KeyCode.RightArrow);
                Press(KeyCode.Return);
                Press(KeyCode.Return);
                Assert.False(prefs.locks.GetTrackLockState(37));
                Press(KeyCode.Return);
                Assert.True(Engine.RunUntil(() => States.current is HalloweenEventState, 300), "the race did not start");
                Assert.True(prefs.carSettings.GetVisualForCar(1).winterTires);
                Assert.Equal("winterfell", States.State<LoadRaceState>().currentArgs.scene);
            }
            finally
            {
                Singleton<GameplayEvents>.instance.clock = () => System.DateTime.UtcNow;
            }
        }

        [Fact]
        public void XDS_lists_the_configurations_of_its_tracks_with_rewards_and_launches_the_chosen_one()
        {
            Boot();
            var selector = OpenSelector(RaceMode.XDS);
            Assert.Equal(new[] { "RED RING", "HARBOR DOCKS" }, Rows(selector).SelectMany(r => r).Select(t => t.nameMap.value));
            Press(KeyCode.Return);

            var configs = Top<UISelectorTrackMetaConfigContext>();
            Assert.Equal("Red Ring", configs.trackName.value);
            Assert.Equal("Red Ring XDS", configs.configName.value);
            Assert.Equal(1, configs.tracksList.GetCount());
            var rewards = configs.rewardList.GetComponentsInChildren<Binding.Base.BaseBindingBehaviourTarget>()
                .Select(r => (string)Value(r, "coins"));
            Assert.Equal(new[] { "1000", "2500", "5000" }, rewards);

            Press(KeyCode.Return);
            Assert.True(Engine.RunUntil(() => States.current is XDSRaceModeState, 300), "the XDS run did not start");
            Assert.Equal("Red Ring XDS", prefs.globals.lastMetaConfig.name);
            Assert.Same(prefs.globals.lastMetaConfig.data, States.State<LoadRaceState>().currentArgs.trackLayout);
            Assert.Equal(1, prefs.globals.lastTrackId);
        }

        [Fact]
        public void Buying_a_track_asks_pays_unlocks_and_saves_it_and_level_and_subscription_locks_hold()
        {
            Boot();
            var selector = OpenSelector(RaceMode.Drift);
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Assert.Equal("MOUNTAIN PASS", selector.trackName.value);
            Press(KeyCode.Return);
            Assert.Equal("This content needs a subscription.", Top<UIBaseDialogContext>().title.value);
            Press(KeyCode.Escape);
            Assert.Same(selector, top);

            Press(KeyCode.LeftArrow);
            Press(KeyCode.Return);
            Assert.Equal("Reach level 3 to unlock this.", GUICommonGodVoice.lastText);
            Assert.Equal(30000, prefs.money.coins);

            // Level 3 opens the track to buying; the price shows on its tile.
            Press(KeyCode.Escape);
            EarnExp(260f);
            selector = OpenSelector(RaceMode.Drift);
            var docks = Rows(selector)[0][2];
            Assert.False(docks.lockedByLevel.value);
            Assert.True(docks.locked.value);
            Assert.Equal(15000, docks.coinsValue.value);
            Assert.Equal("Buy for 15 000", docks.text.value);
            Assert.Equal("Subscription discount: 12 000", docks.discountPrice.value);

            prefs.money.coins = 14999;
            docks.OnClick();
            Press(KeyCode.Return);
            Assert.Equal("Not enough money.", Top<UIBaseDialogContext>().title.value);
            Press(KeyCode.Return);
            Assert.Equal(14999, prefs.money.coins);
            Assert.True(prefs.locks.GetTrackLockState(10));

            prefs.money.coins = 30000;
            Press(KeyCode.Return);
            var dialog = Top<UIBaseDialogContext>();
            Assert.Equal("Buy Harbor Docks for 15000? With a subscription: 12000.", dialog.title.value);
            Press(KeyCode.Return);
            Assert.Equal(15000, prefs.money.coins);
            Assert.False(prefs.locks.GetTrackLockState(10));
            Assert.False(docks.locked.value);
            Assert.Equal(10, prefs.globals.lastTrackId);
            Assert.True(prefs.locks.GetTrackLockState(11));

            // Bought and saved: a new start finds it open, and the tile now starts the race.
            Press(KeyCode.Escape);
            Reboot();
            Assert.False(prefs.locks.GetTrackLockState(10));
            Assert.Equal(15000, prefs.money.coins);
            OpenSelector(RaceMode.Drift);
            Assert.Equal("HARBOR DOCKS", Top<UISelectorTrackContext>().trackName.value);
            Press(KeyCode.Return);
            Assert.True(Engine.RunUntil(() => States.current is DriftRaceModeState, 300), "the race did not start");
            Assert.Equal("harbor_docks", States.State<LoadRaceState>().currentArgs.scene);
        }
    

        // Flags, arrow walls and banners of the drift clipping zones of the track the race builds, placed from the layout
        // data (Red Ring: a 4 m zone along the right edge of the 24 m road from 400 to 460 m), and each zone's outline.
        [Fact]
        public void The_race_track_dresses_its_clip_zones_with_flags_walls_banners_and_an_outline_from_the_layout()
        {
            Boot();
            OpenSelector(RaceMode.Drift);
            Press(KeyCode.Return);
            Assert.True(Engine.RunUntil(() => States.current is DriftRaceModeState, 300), "the race did not start");
            var line = TrackLayout.Behaviours.TrackLayoutController.instance.centerLine;

            var zones = Object.FindObjectsOfType<Transform>().Where(t => t.name.EndsWith("_Props")).OrderBy(t => t.name).ToList();
            Assert.Equal(new[] { "ClipZone_0_Props", "ClipZone_1_Props", "ClipZone_2_Props" }, zones.Select(z => z.name));
            Transform props = zones[0];
            Assert.Equal(4, Children(props, "ClipzoneFlag").Length);
            Assert.Equal(2, Children(props, "ClipzoneArrows").Length);
            Assert.Single(Children(props, "ClipzoneBillboardBody"));
            Assert.Equal(2, Children(props, "ClipzoneBillboardRope").Length);
            Assert.Equal(2, Children(props, "ClipzoneBillboardLeg").Length);

            // (distance along the line, metres right of it) of each flag: the zone's two sides at its entry and exit
            var flags = Children(props, "ClipzoneFlag").Select(f => Place(line, f.position)).OrderBy(p => Mathf.Round(p.x)).ThenBy(p => p.y).ToArray();
            Assert.Equal(new[] { 400f, 400f, 460f, 460f }, flags.Select(p => Mathf.Round(p.x)));
            Assert.Equal(new[] { 8f, 12f, 8f, 12f }, flags.Select(p => Mathf.Round(p.y)));
            Assert.Equal(20f, Children(props, "ClipzoneArrows").Max(a => a.localScale.x), 1);
            Transform banner = Children(props, "ClipzoneBillboardBody")[0];
            Assert.Equal(4f, banner.localScale.x, 1);
            Assert.Equal(10f, Mathf.Round(Place(line, banner.position).y));

            var outline = props.GetComponentInChildren<Utils.MeshGen.Spline.MeshGenSpline>();
            Assert.True(outline.path.Count >= 6);
            Assert.Equal(outline.path.Count * 2, outline.vertices.Length);
            Assert.All(outline.path.Select(p => Place(line, p)), p =>
            {
                Assert.InRange(p.x, 399.5f, 460.5f);
                Assert.InRange(p.y, 7.9f, 12.1f);
            });

            // The reversed configuration runs the line the other way: the zone lies along its left edge.
            prefs.globals.lastTrackId = 2;
            States.State<LoadRaceState>().LoadLocalRace();
            Assert.True(Engine.RunUntil(() => States.current is DriftRaceModeState && Object.FindObjectsOfType<Transform>().Any(t => t.name == "Track Red Ring"), 300));
            line = TrackLayout.Behaviours.TrackLayoutController.instance.centerLine;
            props = Object.FindObjectsOfType<Transform>().Single(t => t.name == "ClipZone_0_Props");
            flags = Children(props, "ClipzoneFlag").Select(f => Place(line, f.position)).OrderBy(p => Mathf.Round(p.x)).ThenBy(p => p.y).ToArray();
            Assert.Equal(new[] { line.length - 460f, line.length - 460f, line.length - 400f, line.length - 400f }.Select(Mathf.Round), flags.Select(p => Mathf.Round(p.x)));
            Assert.Equal(new[] { -12f, -8f, -12f, -8f }, flags.Select(p => Mathf.Round(p.y)));
        }

        private static Transform[] Children(Transform parent, string prop)
        {
            return parent.GetComponentsInChildren<Transform>().Where(t => t.name == prop + "(Clone)").ToArray();
        }

        private static Vector2 Place(SplineLogic.ISpline line, Vector3 position)
        {
            line.ProjectPoint(position, out float distance, out float side);
            return new Vector2(distance, side);
        }
    }
}
