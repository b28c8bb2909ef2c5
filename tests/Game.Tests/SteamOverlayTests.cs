using System.Collections.Generic;
using System.IO;
using System.Linq;
using DI;
using GameOverlay;
using Servers;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The Steam overlay (player, avatars, DLC, workshop skins, subscription) against the Steam stand-in and the
    // master-server stand-in.
    public class SteamOverlayTests : GameScene
    {
        private static readonly string s_player = SteamStandIn.DefaultLocalSteamId + "|1";
        private readonly MasterServerStandIn m_master = new MasterServerStandIn();

        public SteamOverlayTests()
        {
            m_master.Start();
            WebConfigManager.MultiplayerMasterServerUrl = m_master.url;
            GUICommonGodVoice.Clear();
        }

        public override void Dispose()
        {
            base.Dispose();
            m_master.Stop();
            WebConfigManager.MultiplayerMasterServerUrl = null;
            // Downloaded workshop packages stay as long as the process (a reload of the parts keeps them).
            Customization.CarPartDatabase.externalDatabases.Clear();
        }


        private static SteamSubscribtionManager subscriptions
        {
            get { return ((SteamOverlay)Overlay.instance).steamSubscribtionManager; }
        }

        // Boots and waits for the subscription catalogue and the player's agreement.
        private void BootOnline()
        {
            Boot();
            Assert.True(RunUntil(() => subscriptions.state.isValid != SteamSubscribtionManager.DataState.Unknown));
            Engine.RunFrames(5);
        }

        [Fact]
        public void The_signed_in_player_name_and_avatar_reach_the_top_panel_and_the_profile()
        {
            SteamStandIn.personaName = "Drifter";
            var picture = new byte[4 * 4 * 4];
            for (int i = 0; i < 16; i++)
            {
                picture[i * 4] = (byte)(i * 16);
                picture[i * 4 + 1] = (byte)(200 - i * 10);
                picture[i * 4 + 2] = 30;
                picture[i * 4 + 3] = 255;
            }
            SteamStandIn.SetAvatar(SteamStandIn.localSteamId, 4, 4, picture);
            Boot();

            // Steam's large picture (16 px, rows top down), decoded with its colours and turned the right way up
            // (a texture's first row is its bottom one).
            Texture2D avatar = GameManager.mainPlayerAvatar;
            Assert.Equal(16, avatar.width);
            Assert.Same(avatar, owner.Get<UITopPanelContext>().avatar.value);
            Assert.Equal(new Color32(0, 200, 30, 255), (Color32)avatar.GetPixel(0, 15));
            Assert.Equal(new Color32(240, 50, 30, 255), (Color32)avatar.GetPixel(15, 0));

            owner.Get<UITopPanelContext>().GoToProfile();
            Engine.RunFrames(15);
            var profile = Top<UIPlayerProfileContext>();
            Assert.Equal("Drifter", profile.playerName.value);
            Assert.Same(avatar, profile.avatar.value);

            // two screens ask for another player's picture while Steam loads it: both get it
            const ulong rival = 76561198000000777ul;
            SteamStandIn.SetAvatar(rival, 4, 4, picture);
            var got = new List<Texture2D>();
            for (int i = 0; i < 2; i++)
                Overlay.instance.RequestUserAvatarAndName(new PlayerId(UserPlatform.Id.Steam, rival), (id, name, tex) => got.Add(tex), AvatarSize.Small);
            Engine.RunFrames(5);
            Assert.Equal(2, got.Count);
            Assert.All(got, t => Assert.NotSame(SteamAvatar.GetDefault(), t));
        }

        [Fact]
        public void Steams_default_picture_and_no_picture_give_the_games_default_avatar()
        {
            SteamStandIn.SetSteamDefaultAvatar(SteamStandIn.localSteamId);
            const ulong friend = 76561198000000555ul;
            SteamStandIn.AddFriend(friend, "Pal");
            SteamStandIn.SetNoAvatar(friend);
            Boot();

            Assert.Same(SteamAvatar.GetDefault(), GameManager.mainPlayerAvatar);
            Assert.Same(SteamAvatar.GetDefault(), owner.Get<UITopPanelContext>().avatar.value);

            Texture2D got = null;
            Overlay.instance.RequestUserAvatarAndName(new PlayerId(UserPlatform.Id.Steam, friend), (id, name, tex) => got = tex, AvatarSize.Normal);
            Engine.RunFrames(5);
            Assert.Same(SteamAvatar.GetDefault(), got);
        }

        [Fact]
        public void Dlc_content_stays_locked_and_the_store_opens_in_the_overlay()
        {
            BootOnline();
            var prefs = DependencyInjector.Resolve<GamePrefs>();
            Assert.Equal(DependencyInjector.Resolve<DB.BaseModel>().GetSingle<DB.Meta.GlobalGameSettings>().startCoins, prefs.money.coins);

            // Track 11 needs the subscription: the selector offers it instead of a race.
            Top<UIMainMenuContext>().GoToDriftRaces();
            Engine.RunFrames(15);
            var selector = Top<UISelectorTrackContext>();
            TrackSubItem track = selector.tracksList.items.SelectMany(i => i.subItems).First(s => s != null && s.track.id == 11);
            Assert.True(track.isLockedBySubscription);
            track.OnClick();
            selector.OnSelect();
            Engine.RunFrames(15);
            Assert.Equal(LocalizationKeys.subscription_required.Localized(), Top<UIBaseDialogContext>().title.value);
            Answer(LocalizationKeys.Cancel.Localized());
            Assert.IsType<UISelectorTrackContext>(top);
            Assert.IsNotType<LoadRaceState>(States.current);

            // The Gold pack's buy page is its store page; the settings' DLC button opens the DLC list as a web page.
            UIMessageBox.ShowDLCDialog(owner, null, DLCCode.Gold);
            Engine.RunFrames(5);
            Answer(LocalizationKeys.buy_dlc.Localized());
            Press(KeyCode.Escape);
            var menu = Top<UIMainMenuContext>();
            menu.OnSwitchToSettings();
            Engine.RunFrames(5);
            menu.settingsBtnsPanel.GoToDLC();
            Assert.Equal(new[] { "store:1001", "webpage:https://store.steampowered.com/dlc/0" },
                SteamStandIn.overlayActivations.Select(a => a.ToString()));
            Assert.False(Overlay.instance.IsDLCInstalled(DLCCode.Gold));
            Engine.RunFrames(1);
            Assert.True(Overlay.instance.IsSystemOverlayShowed());
            Engine.RunFrames(5);
            Assert.False(Overlay.instance.IsSystemOverlayShowed());
        }

        [Fact]
        public void Subscription_plans_show_prices_and_a_refused_purchase_changes_nothing()
        {
            BootOnline();
            Top<UIMainMenuContext>().OnSwitchToSubscription();
            Engine.RunFrames(15);
            var screen = owner.Get<UISubscriptionContext>();
            Assert.True(screen.isActive);
            UISubscriptionCard[] cards = screen.GetComponentsInChildren<UISubscriptionCard>();
            Assert.Equal(new object[] { "4.99 USD", "12.99 USD", "39.99 USD" }, cards.Select(c => Value(c, "m_price")));
            Assert.All(cards, c => Assert.False(c.active));

            screen.NavRight();
            Assert.Equal(1, screen.GetSelectedCardIndex());
            screen.NavSelectBtnA();
            Assert.True(RunUntil(() => SteamStandIn.microTxnOrders.Count == 1));
            Assert.False(RunUntil(() => m_master.GetRequestLog().Contains("POST txn/finalizeTxn"), 1f));

            Assert.Contains("microtxn:" + SteamStandIn.microTxnOrders[0], SteamStandIn.overlayActivations.Select(a => a.ToString()));
            Assert.Contains("POST txn/initTxn", m_master.GetRequestLog());
            Assert.Null(m_master.GetAgreement(s_player));
            Assert.False(subscriptions.hasSubscription);
            Assert.False(Overlay.instance.IsDLCInstalled(DLCCode.Subscription));
            Assert.All(cards, c => Assert.False(c.active));
        }

        [Fact]
        public void An_active_agreement_shows_its_dates_and_days_left_and_unsubscribing_cancels_it()
        {
            m_master.CreateActiveAgreement(s_player, 2);
            BootOnline();
            Assert.True(subscriptions.hasSubscription);
            Assert.True(owner.Get<UITopPanelContext>().visibleSubscriptionCrown.value);
            Assert.True(Overlay.instance.IsDLCInstalled(DLCCode.Subscription));

            Top<UIMainMenuContext>().OnSwitchToSubscription();
            Engine.RunFrames(15);
            var screen = owner.Get<UISubscriptionContext>();
            UISubscriptionCard[] cards = screen.GetComponentsInChildren<UISubscriptionCard>();
            Assert.Equal(new[] { false, true, false }, cards.Select(c => c.active));
            string end = System.DateTime.Today.AddDays(90).ToShortDateString();
            Assert.Equal(end, Value(cards[1], "m_nextDebitedData"));
            Assert.Equal("90 " + LocalizationKeys.time_days.Localized(), Value(cards[1], "m_timeOut"));
            Assert.InRange((float)Value(cards[1], "m_progress"), 0.98f, 1f);

            screen.NavSelectBtnA();
            Engine.RunFrames(5);
            Assert.Equal(LocalizationKeys.unsubscribe_question.Localized(), Top<UIBaseDialogContext>().title.value);
            Answer(LocalizationKeys.Yes.Localized());
            Assert.True(RunUntil(() => subscriptions.state.status == SteamSubscriptionState.CANCELED));
            Engine.RunFrames(5);

            Assert.Contains("\"Canceled\"", m_master.GetAgreement(s_player));
            // Paid up to the end date: the plan stays, with nothing more to be debited.
            Assert.True(subscriptions.hasSubscription);
            Assert.True(cards[1].active);
            Assert.Equal("", Value(cards[1], "m_nextDebitedData"));
        }

        [Fact]
        public void A_plan_without_the_players_currency_shows_its_dollar_price()
        {
            m_master.currency = "GBP";
            BootOnline();
            Assert.Equal("GBP", subscriptions.currency);
            Top<UIMainMenuContext>().OnSwitchToSubscription();
            Engine.RunFrames(15);
            Assert.Equal("4.99 USD", Value(owner.Get<UISubscriptionContext>().GetComponentsInChildren<UISubscriptionCard>()[0], "m_price"));
        }

        // A package: car.xml naming the parts, and the part files.
        private static string Package(string root, string name)
        {
            string dir = Path.Combine(root, name);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "car.xml"), "<car><part type=\"wing\" group=\"" + name + "\" prefab=\"wing.obj\" carId=\"1\" price=\"100\"/></car>");
            File.WriteAllText(Path.Combine(dir, "wing.obj"), "o wing");
            return dir;
        }

        [Fact]
        public void Workshop_skins_upload_privately_with_progress_and_subscribed_ones_are_imported()
        {
            const ulong author = 76561198000000777ul;
            string shared = Path.Combine(dataPath, "author");
            ulong subscribed = SteamStandIn.PublishItem(author, "Blue", new[] { "Car", "Skin", "Spark" }, Package(shared, "Blue"));
            SteamStandIn.SubscribeItem(subscribed);
            ulong other = SteamStandIn.PublishItem(author, "Red", new[] { "Car", "Skin", "Spark" }, Package(shared, "Red"));
            var ready = new List<ulong>();
            GameEvents.OnUGCReady.Subscribe(GameEventFlag.Global, e => ready.Add(e.packageId));
            Boot();

            // The subscribed skin was installed by Steam and imported at start; another player's is fetched on demand.
            Assert.Equal(new[] { subscribed }, ready);
            Overlay.instance.UGC.RequestCarPackage(other);
            Engine.RunFrames(20);
            Assert.Equal(new[] { subscribed, other }, ready);
            var parts = Customization.CarPartDatabase.externalDatabases[other].parts.Select(Customization.CarPartDatabase.GetPartById).ToList();
            Assert.Equal("Red", parts.Single().group);
            Assert.Equal(Path.Combine(SteamStandIn.GetItem(other).folder, "wing.obj"), parts[0].prefab);

            // The player's own skin (what the customization screen's Upload button sends), with its preview beside it.
            string mine = Package(Path.Combine(dataPath, "CarParts"), "Mine");
            File.WriteAllBytes(mine + ".png", new byte[3000]);
            ulong uploaded = 0;
            var progress = new List<string>();
            Overlay.instance.UGC.UploadCarPackage("Spark", mine, id => uploaded = id);
            Assert.True(RunUntil(() =>
            {
                if (GUICommonGodVoice.lastText != null && GUICommonGodVoice.lastText.EndsWith("%") && !progress.Contains(GUICommonGodVoice.lastText))
                    progress.Add(GUICommonGodVoice.lastText);
                return uploaded != 0;
            }));
            Assert.True(progress.Count > 2);
            Assert.Equal("0%", progress[0]);
            Assert.Equal(progress.OrderBy(p => int.Parse(p.TrimEnd('%'))), progress);
            Assert.Equal("Uploaded: k_EResultOK", GUICommonGodVoice.lastText);
            Assert.False(Overlay.instance.UGC.IsSomethingUploading());

            SteamWorkshopItem item = SteamStandIn.GetItem(uploaded);
            Assert.Equal(SteamStandIn.localSteamId, item.ownerSteamId);
            Assert.Equal("Mine", item.title);
            Assert.Equal(new[] { "Car", "Skin", "Spark" }, item.tags);
            Assert.Equal(ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate, item.visibility);
            Assert.Equal(mine + ".png", item.previewFile);
            Assert.True(File.Exists(Path.Combine(item.folder, "car.xml")));
        }
    }
}
