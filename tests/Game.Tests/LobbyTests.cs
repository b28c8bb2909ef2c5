using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DI;
using GameOverlay;
using Servers;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using Sfs2X.Util;
using SyncMultiplayer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The game against the server stand-ins the test starts (master server linked to one game-server node).
    public abstract class NetScene : GameScene
    {
        protected readonly GameServerStandIn server = new GameServerStandIn();
        protected readonly MasterServerStandIn master = new MasterServerStandIn();

        protected NetScene()
        {
            ResetNetworkStatics();
            server.Start();
            master.Start();
            master.Link(server);
            WebConfigManager.MultiplayerMasterServerUrl = master.url;
            GUICommonGodVoice.Clear();
            GameConsole.TakeAll();
        }

        // The network classes keep their state in statics (one game a process): each test starts as a fresh process.
        private static void ResetNetworkStatics()
        {
            Type[] types = { typeof(NetworkController), typeof(NetworkGame), typeof(MasterPacketsHandlerSystem), typeof(NetworkPlayer.NetworkPlayerColor) };
            foreach (Type type in types)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.IsLiteral || field.IsInitOnly)
                        continue;
                    System.Collections.IList list = field.GetValue(null) as System.Collections.IList;
                    if (list != null)
                        list.Clear();
                    else if (field.GetValue(null) is HashSet<int>)
                        ((HashSet<int>)field.GetValue(null)).Clear();
                    else
                        field.SetValue(null, field.Name == "m_LastConnectionTime" ? float.MinValue
                            : field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
            }
        }

        public override void Dispose()
        {
            master.Stop();
            server.Stop();
            WebConfigManager.MultiplayerMasterServerUrl = null;
            base.Dispose();
        }

        // The values of one bound property of each row of a screen's bound list (what the host prints of it).
        protected static List<object> BoundList(object screen, string listField, string itemField)
        {
            var list = (Binding.ListProperty)PrefabRecipes.GetField(screen, listField);
            return list.value.Select(item => Value(item, itemField)).ToList();
        }

        protected static NetworkGame game
        {
            get { return NetworkController.InstanceGame; }
        }


        // The room's race is on: past its loading screen (the player continues as soon as it is loaded).
        protected static void IntoTheRace()
        {
            Assert.True(RunUntil(() => States.current is SyncNetFreerideRaceModeState && game.State == ClientState.Joined, 20), "the race did not load");
            if (top is UILoadingScreenContext)
            {
                Assert.True(RunUntil(() => ((UILoadingScreenContext)top).loaded.value));
                Press(KeyCode.Escape);
            }
        }

        // The room variables a room created through the master server holds (Steam players only).
        protected static Dictionary<string, object> RoomVars(string caption, int track, int settings, int maxPlayers = 16)
        {
            return new Dictionary<string, object>
            {
                { "n", "" }, { "c", caption }, { "k", GameVersion.networkVersion }, { "x", 0x20002 }, { "j", ModelValidator.modelName },
                { "m", maxPlayers }, { "2", track }, { "s", settings }, { "l", 0 }, { "o", "" }
            };
        }

        // The main menu's multiplayer button, then the lobby's first room list.
        protected void EnterLobby()
        {
            Boot();
            EnterLobbyFromMenu();
        }

        // (the start screen has faded: a join error while it shows sends the game back to the garage)
        protected static void EnterLobbyFromMenu()
        {
            Assert.True(RunUntil(() => !UIStartScreen.IsShow), "the start screen stays");
            ((UIMainMenuContext)top).GoToRoomsList();
            Assert.True(RunUntil(() => game.LobbyState == ClientState.JoinedLobby), "the lobby did not connect");
            Engine.RunFrames(5);
        }
    }

    // The other player: a second SmartFox client speaking the game's protocol (login with the token, UDP, the room
    // group, player properties in user variable "9"), pumped every frame by the engine.
    public sealed class OtherPlayer : MonoBehaviour
    {
        public SmartFox sfs;
        public PlayerId id;
        public readonly List<BaseEvent> events = new List<BaseEvent>();

        public User self
        {
            get { return sfs.MySelf; }
        }

        public static OtherPlayer Connect(GameServerStandIn server, ulong steamId, string name, int carId = 1)
        {
            GameObject go = new GameObject("OtherPlayer " + name);
            DontDestroyOnLoad(go);
            OtherPlayer other = go.AddComponent<OtherPlayer>();
            other.id = new PlayerId(UserPlatform.Id.Steam, steamId);
            other.sfs = new SmartFox(false) { ThreadSafeMode = true };
            foreach (string type in new[] { SFSEvent.CONNECTION, SFSEvent.LOGIN, SFSEvent.ROOM_GROUP_SUBSCRIBE, SFSEvent.ROOM_JOIN, SFSEvent.ROOM_JOIN_ERROR,
                SFSEvent.USER_ENTER_ROOM, SFSEvent.USER_EXIT_ROOM, SFSEvent.EXTENSION_RESPONSE, SFSEvent.OBJECT_MESSAGE, SFSEvent.USER_VARIABLES_UPDATE,
                SFSEvent.ROOM_VARIABLES_UPDATE, SFSEvent.CONNECTION_LOST })
                other.sfs.AddEventListener(type, e => other.events.Add(e));
            other.sfs.Connect(new ConfigData { Host = server.host, Port = server.port, UdpHost = server.host, UdpPort = server.port + 1, Zone = GameServerStandIn.ZONE });
            other.WaitFor(SFSEvent.CONNECTION);
            SFSObject token = new SFSObject();
            token.PutUtfString("token", "{\"token\":\"" + other.id + ":other\", \"authority\":\"STEAM\"}");
            other.sfs.Send(new LoginRequest(other.id.ToString(), "123", GameServerStandIn.ZONE, token));
            other.WaitFor(SFSEvent.LOGIN);
            other.sfs.InitUDP();
            other.sfs.Send(new SubscribeRoomGroupRequest("default"));
            other.WaitFor(SFSEvent.ROOM_GROUP_SUBSCRIBE);

            GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
            SmartfoxPlayerProperties props = new SmartfoxPlayerProperties
            {
                PlayerID = other.id, Name = name, CarId = carId, CrossPlayMask = 2,
                VisualSettings = prefs.carSettings.GetVisualForCar(carId).Copy(), Profile = prefs.carSettings.GetProfileInfo(0).Copy()
            };
            other.sfs.Send(new SetUserVariablesRequest(props.ToSfsVariables()));
            return other;
        }

        private void Update()
        {
            sfs.ProcessEvents();
        }

        private void OnDestroy()
        {
            sfs.Disconnect();
        }

        public BaseEvent WaitFor(string type, Func<BaseEvent, bool> match = null, float seconds = 10f)
        {
            BaseEvent found = null;
            GameScene.RunUntil(() => (found = events.FirstOrDefault(e => e.Type == type && (match == null || match(e)))) != null, seconds);
            Assert.True(found != null, "the other player got no " + type);
            events.Remove(found);
            return found;
        }

        public Room Join(string roomName)
        {
            sfs.Send(new JoinRoomRequest(roomName));
            return (Room)WaitFor(SFSEvent.ROOM_JOIN).Params["room"];
        }
    }

    public class LobbyTests : NetScene
    {
        private const ulong BOB = 76561198000000002ul;
        private const ulong CAROL = 76561198000000003ul;

        private static UINetworkRoomsContext rooms
        {
            get { return (UINetworkRoomsContext)top; }
        }

        private static NetworkRoomItemController Row(string caption)
        {
            return rooms.networkRoomList.GetComponentsInChildren<NetworkRoomItemController>().First(r => r.roomCaption.value == caption);
        }

        private static List<string> Captions()
        {
            return rooms.networkRoomList.items.Select(i => i.roomCaption).ToList();
        }

        private static void DoubleClick(NetworkRoomItemController row)
        {
            row.OnClick();
            row.OnClick();
            Engine.RunFrames(2);
        }

        [Fact]
        public void Lobby_lists_the_rooms_keeps_them_fresh_and_keeps_sort_and_filters()
        {
            server.CreateRoom("r1", 16, RoomVars("Drifters", 1, 5));
            server.CreateRoom("@123", 2, RoomVars("Secret", 10, 0x1F, 2));
            var everyone = RoomVars("Everyone", 2, 2);
            everyone["x"] = UserPlatform.AllMask | UserPlatform.AllMask << 16;
            server.CreateRoom("r3", 16, everyone);
            var old = RoomVars("Old", 1, 1);
            old["k"] = "0.9";
            server.CreateRoom("r4", 16, old);
            EnterLobby();

            // rows of the rooms this version may join, with the room's track, players, lock and modes
            Assert.Equal(new[] { "Drifters", "Everyone", "Secret" }, Captions().OrderBy(c => c));
            NetworkRoomItemController drifters = Row("Drifters");
            Assert.Equal(("Red Ring", "1/16", false, 2), (drifters.trackName.value, drifters.countText.value, drifters.isLocked.value, drifters.flagsCount.value));
            Assert.True(drifters.driftAllowed.value && drifters.voteAllowed.value && !drifters.timeAttackAllowed.value && !drifters.collisionsActive.value);
            NetworkRoomItemController secret = Row("Secret");
            Assert.Equal(("Harbor Docks", "1/2", true, 5), (secret.trackName.value, secret.countText.value, secret.isLocked.value, secret.flagsCount.value));
            Assert.True(secret.collisionsActive.value && secret.clippingDuelAllowed.value);
            Assert.True(Row("Everyone").showCrossPlatform.value && Row("Everyone").showPS4.value && Row("Everyone").showXbox.value);
            Assert.Equal(3, rooms.playerCount.value);

            // the list follows the master server while the lobby is shown
            OtherPlayer bob = OtherPlayer.Connect(server, BOB, "Bob");
            bob.Join("@123");
            server.CreateRoom("r5", 16, RoomVars("Newcomers", 1, 1));
            Assert.True(RunUntil(() => Captions().Contains("Newcomers")), "the new room was not listed");
            Assert.Equal("1/2", Row("Secret").countText.value);
            bob.sfs.Send(new LeaveRoomRequest());
            Assert.True(RunUntil(() => !Captions().Contains("Secret")), "the emptied room stayed listed");

            // sort by caption, reversed on the second click; cross-play off hides the cross-platform room
            rooms.OnClickSortByCaption();
            Assert.Equal(new[] { "Newcomers", "Everyone", "Drifters" }, Captions());
            rooms.OnClickSortByCaption();
            Assert.Equal(new[] { "Drifters", "Everyone", "Newcomers" }, Captions());
            rooms.OnEnableCrossMpPress();
            rooms.OnEnableWorkshopPress();
            Assert.True(RunUntil(() => Captions().Count == 2), "the cross-platform room stayed listed");
            Assert.Equal(new[] { "Drifters", "Newcomers" }, Captions());

            // leaving and coming back: the same order and filters
            rooms.NavigationCancel();
            Engine.RunFrames(10);
            Assert.IsType<UIMainMenuContext>(top);
            EnterLobbyFromMenu();
            Assert.True(rooms.captionReversed.value);
            Assert.Equal(new[] { "Drifters", "Newcomers" }, Captions());
            rooms.OnClickSortByCaption();
            Assert.Equal(new[] { "Newcomers", "Drifters" }, Captions());
            Assert.False(rooms.crossMpToggle.value);
            Assert.False(rooms.workshopToggle.value);
            GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
            Assert.False(prefs.globals.crossPlatformPlay);
            Assert.False(prefs.globals.workshopNetworkCars);
        }

        [Fact]
        public void Create_room_takes_track_modes_code_and_name_saves_them_and_loads_its_race()
        {
            EnterLobby();
            rooms.OnCreateRoomPress();
            Engine.RunFrames(5);
            UICreateRoomContext create = (UICreateRoomContext)top;
            Assert.Equal("Drift room", create.roomName.value);

            // a subscription track stays locked: its room is not made
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Assert.True(create.isLockedSubscription.value);
            create.CreateRoom();
            Engine.RunFrames(5);
            Assert.IsAssignableFrom<UIBaseDialogContext>(top);
            Assert.DoesNotContain("POST getOrCreateRoomByDescription", master.GetRequestLog());
            Press(KeyCode.Escape);
            Assert.Same(create, top);

            // Harbor Docks; drift, clipping and collisions on (the modes start as last saved: none); code on, off, on; a name
            Press(KeyCode.LeftArrow);
            Assert.False(create.isLockedSubscription.value);
            foreach (bool on in new[] { true, false, true, true, false })
            {
                Press(KeyCode.DownArrow);
                if (on)
                    Press(KeyCode.RightArrow);
            }
            Press(KeyCode.DownArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.LeftArrow);
            Press(KeyCode.RightArrow);
            create.roomName.value = "Night drift";
            create.CreateRoom();
            Assert.True(RunUntil(() => States.current is SyncNetFreerideRaceModeState, 20), "the race did not load");

            string name = game.CurrentRoom.Name;
            Assert.Matches("^@[0-9]+$", name);
            Assert.Equal(new[] { Overlay.playerId.ToString() }, server.GetRoomUsers(name));
            Assert.Equal("Night drift", server.GetRoomVariable(name, "c"));
            Assert.Equal(10, server.GetRoomVariable(name, "2"));
            Assert.Equal(1 | 8 | 16, server.GetRoomVariable(name, "s"));
            Assert.Equal(10, DependencyInjector.Resolve<GamePrefs>().globals.lastTrackId);
            Assert.Equal(("Night drift", true, 10, 25), (GameConsole.String["#network_lobby_lastname"], GameConsole.Bool["#network_lobby_lastlocked"],
                GameConsole.Int["#network_lobby_lasttrack"], GameConsole.Int["#network_lobby_lastsettings"]));
            Assert.True(GameConsole.Bool["cl_collisions"]);
        }

        [Fact]
        public void Create_room_with_the_code_switched_off_again_makes_an_open_room()
        {
            EnterLobby();
            rooms.OnCreateRoomPress();
            Engine.RunFrames(5);
            for (int i = 0; i < 6; i++)
                Press(KeyCode.DownArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.LeftArrow);
            ((UICreateRoomContext)top).CreateRoom();
            Assert.True(RunUntil(() => States.current is SyncNetFreerideRaceModeState, 20), "the race did not load");
            Assert.DoesNotMatch("^@", game.CurrentRoom.Name);
            Assert.False(GameConsole.Bool["#network_lobby_lastlocked"]);
        }

        [Fact]
        public void Create_room_after_a_locked_room_starts_with_the_code_on_and_makes_a_locked_room()
        {
            EnterLobby();
            GameConsole.Int["#network_lobby_lastlocked"] = 1;
            rooms.OnCreateRoomPress();
            Engine.RunFrames(5);
            ((UICreateRoomContext)top).CreateRoom();
            Assert.True(RunUntil(() => States.current is SyncNetFreerideRaceModeState, 20), "the race did not load");
            Assert.Matches("^@[0-9]+$", game.CurrentRoom.Name);
        }

        [Fact]
        public void Join_checks_full_and_mod_rooms_joins_by_code_and_loads_the_race_with_the_other_player()
        {
            server.CreateRoom("full", 1, RoomVars("Full house", 1, 1, 1));
            var modded = RoomVars("Modded", 1, 1);
            modded["j"] = "SuperPhysics";
            server.CreateRoom("mod", 16, modded);
            server.CreateRoom("@4321", 16, RoomVars("Code room", 1, 5));
            Steamworks.SteamStandIn.AddFriend(CAROL, "Carol");
            Boot();
            OtherPlayer bob = OtherPlayer.Connect(server, BOB, "Bob");
            bob.Join("@4321");
            OtherPlayer dan = OtherPlayer.Connect(server, 76561198000000004ul, "Dan");
            dan.Join("full");
            EnterLobbyFromMenu();

            DoubleClick(Row("Full house"));
            Assert.Equal(LocalizationKeys.network_game_room_full.Localized(), GUICommonGodVoice.lastText);
            DoubleClick(Row("Modded <color=#FF0000>(SuperPhysics)</color>"));
            Assert.IsAssignableFrom<UIBaseDialogContext>(top);
            Press(KeyCode.Escape);
            Assert.IsType<UINetworkRoomsContext>(top);
            Assert.IsType<MultiplayerPCState>(States.current);

            // the locked room asks for its code
            DoubleClick(Row("Code room"));
            UIInputDialogContext dialog = Assert.IsType<UIInputDialogContext>(top);
            dialog.text = "4321";
            dialog.buttons[1].OnClick();
            Assert.True(RunUntil(() => States.current is SyncNetFreerideRaceModeState, 20), "the race did not load");
            Assert.Equal("@4321", game.CurrentRoom.Name);
            Assert.Equal(1, DependencyInjector.Resolve<GamePrefs>().globals.lastTrackId);

            // the roster: Bob came first (lowest id) and is the master client
            Assert.Equal(new[] { "Player", "Bob" }, game.Players.Select(p => p.FilteredNickName));
            Assert.True(game.MasterPlayer.PlayerId.Equals(bob.id));
            Assert.False(game.LocalPlayer.IsMasterClient);

            // a friend joins: a toast; the master leaves: the lowest id left takes over
            OtherPlayer carol = OtherPlayer.Connect(server, CAROL, "Carol");
            carol.Join("@4321");
            Assert.True(RunUntil(() => game.Players.Count == 3));
            Assert.Contains(NotificationTexts(), t => t.Contains("Carol"));
            bob.sfs.Send(new LeaveRoomRequest());
            Assert.True(RunUntil(() => game.Players.Count == 2));
            Assert.True(game.LocalPlayer.IsMasterClient);
            Assert.Same(game.LocalPlayer, game.MasterPlayer);
        }

        [Fact]
        public void Invite_in_the_garage_restarts_into_the_lobby_and_joins_the_room_by_caption()
        {
            server.CreateRoom("f00d", 16, RoomVars("Friends only", 1, 1));
            Boot();
            OtherPlayer bob = OtherPlayer.Connect(server, BOB, "Bob");
            bob.Join("f00d");
            NetworkController.SaveInvitation("friends only");
            Assert.True(RunUntil(() => States.current is SyncNetFreerideRaceModeState, 30), "the race did not load: " + States.current);
            Assert.Equal("f00d", game.CurrentRoom.Name);
            Assert.Equal(2, game.Players.Count);
        }

        // The host hands an invitation on its command line to the game, which follows it as above (the
        // join, or its refusal, is over within the wait).
        [Fact]
        public void An_invitation_on_the_hosts_command_line_is_received()
        {
            RunHost(new[] { "--invite", "friends only" }, "wait 20");
            Assert.Contains(LocalizationKeys.invite_description.Localized(), GUICommonGodVoice.lastTexts);
        }

        // With the chat server beside the master on its port, the game reaches both from the master's address alone.
        [Fact]
        public void The_chat_server_on_the_masters_port_is_reached_without_a_chat_setting()
        {
            var chat = new ChatServerStandIn();
            chat.Start(master.port);
            try
            {
                EnterLobby();
                Assert.True(RunUntil(() => NetworkChat.GetNode(NetworkChat.ChannelType.Main).isConnected), "the chat did not connect");
            }
            finally
            {
                chat.Stop();
            }
        }

        [Fact]
        public void A_dropped_connection_restores_the_room_and_five_failed_tries_lead_back_to_the_lobby()
        {
            server.CreateRoom("r1", 16, RoomVars("Drifters", 1, 1));
            Boot();
            OtherPlayer bob = OtherPlayer.Connect(server, BOB, "Bob");
            bob.Join("r1");
            EnterLobbyFromMenu();
            DoubleClick(Row("Drifters"));
            Assert.True(RunUntil(() => States.current is SyncNetFreerideRaceModeState && game.Players.Count == 2, 20), "the race did not load");

            Assert.True(server.DropConnection(Overlay.playerId.ToString()));
            Assert.True(RunUntil(() => game.State != ClientState.Joined, 5));
            Assert.True(RunUntil(() => game.State == ClientState.Joined && game.Players.Count == 2, 20), "the room was not restored");
            Assert.Equal("r1", game.CurrentRoom.Name);
            Assert.IsType<SyncNetFreerideRaceModeState>(States.current);
            Assert.Equal(new[] { bob.id.ToString(), Overlay.playerId.ToString() }, server.GetRoomUsers("r1"));

            server.Stop();
            Assert.True(RunUntil(() => States.current is MultiplayerPCState, 60), "still in " + States.current);
            Assert.Equal(LocalizationKeys.no_server_connection.Localized(), GUICommonGodVoice.lastText);
        }

        private static List<string> NotificationTexts()
        {
            return BoundList(HUD.UINotifications.instance, "m_list", "m_text").Cast<string>().ToList();
        }
    }
}
