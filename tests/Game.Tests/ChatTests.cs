using System.Collections.Generic;
using System.Linq;
using chats;
using DI;
using GameOverlay;
using Google.Protobuf;
using Servers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The chat window and its connection against the chat-server stand-in; the other players are chat clients
    // the test makes from the game's own NetworkChatClient (on another address: one connection is shared per address).
    public class ChatTests : GameScene
    {
        private const ulong PalUid = 76561198000000222ul;
        private readonly ChatServerStandIn m_server = new ChatServerStandIn();
        private readonly List<OtherPlayer> m_others = new List<OtherPlayer>();

        public ChatTests()
        {
            m_server.Start();
            WebConfigManager.ChatServerUrl = m_server.url;
        }

        public override void Dispose()
        {
            foreach (OtherPlayer other in m_others)
                other.Release();
            base.Dispose();
            m_server.Stop();
            WebConfigManager.ChatServerUrl = null;
        }


        // Another player's chat program.
        private class OtherPlayer
        {
            public readonly PlayerId id;
            private readonly string m_name;
            private readonly NetworkChatClient m_client;
            // "author: text" of every message this player got
            public readonly List<string> heard = new List<string>();

            public OtherPlayer(string url, ulong uid, string name)
            {
                id = new PlayerId(UserPlatform.Id.Steam, uid);
                m_name = name;
                m_client = new NetworkChatClient(url + "?" + uid);
                m_client.onMessage = frame =>
                {
                    if (frame.Type == ChsOutcomingMessageTypes.UserMessage)
                    {
                        ChsContentItemDTO item = ChsContentItemDTO.Parser.ParseFrom(frame.Content);
                        heard.Add(item.AuthorName + ": " + item.RawContent.ToStringUtf8());
                    }
                };
                Assert.True(RunUntil(() => m_client.isConnected));
            }

            public void Enter(string room)
            {
                ChsOutcomingMessageDTO answer = null;
                var info = new ChsCreateRoomInfoDTO
                {
                    Credentials = new RtuAuthenticationCredentialsDTO { Token = "t", Authority = "STEAM", UserId = id.ToString(), UserName = m_name },
                    Name = room
                };
                Assert.True(m_client.Send(NetworkChatClient.Operation.Enter, room, null, info, a => answer = a));
                Assert.True(RunUntil(() => answer != null), m_name + " got no answer entering " + room);
                Assert.True(answer.Type == ChsOutcomingMessageTypes.Ack, m_name + " could not enter " + room + ": " + answer);
            }

            public void Leave(string room)
            {
                bool left = false;
                m_client.Send(NetworkChatClient.Operation.Leave, room, null, null, answer => left = true);
                Assert.True(RunUntil(() => left));
            }

            public void Say(string room, string text)
            {
                m_client.Send(NetworkChatClient.Operation.Say, room, null, new ChsContentItemDTO { RawContent = ByteString.CopyFromUtf8(text) }, null);
            }

            public void Release()
            {
                m_client.Release();
            }
        }

        // The other player says something in the main room and hears it back: the player's copy was sent before.
        private static void Hear(OtherPlayer other, string text)
        {
            int heard = other.heard.Count;
            other.Say(NetworkChat.MAIN_ROOM, text);
            Assert.True(RunUntil(() => other.heard.Skip(heard).Any(h => h.EndsWith(": " + text))));
            Engine.RunFrames(5);
        }

        private OtherPlayer Other(ulong uid, string name, params string[] rooms)
        {
            var other = new OtherPlayer(m_server.url, uid, name);
            m_others.Add(other);
            foreach (string room in rooms)
                other.Enter(room);
            return other;
        }

        private static string Inbox(PlayerId id)
        {
            return NetworkChat.PRIVATE_ROOM_PREFIX + id;
        }

        // Boots and waits until the chat is in the main room and the player's inbox.
        private void BootChat()
        {
            Boot();
            Assert.True(RunUntil(() => NetworkChat.GetNode(NetworkChat.ChannelType.Main).isConnected
                && NetworkChat.GetNode(NetworkChat.ChannelType.Private).isConnected));
        }

        private void Restart()
        {
            Host.StartScene.Reset(dataPath);
            BootChat();
        }

        private static T Part<T>(string field)
        {
            return (T)PrefabRecipes.GetField(UICommon.chat, field);
        }

        private static TMPOutput output
        {
            get { return Part<TMPOutput>("m_output"); }
        }

        // The chat's lines as shown (tags stripped).
        private static string[] Lines()
        {
            string shown = output.GetParsedText();
            return shown.Length == 0 ? new string[0] : shown.Split('\n');
        }

        private static void WaitLine(string line)
        {
            Assert.True(RunUntil(() => Lines().Contains(line)), "no line \"" + line + "\" in:\n" + string.Join("\n", Lines()));
        }

        // Clicks into the input box, types and presses Return.
        private static void Type(string text)
        {
            Part<TMP_InputField>("m_inputField").OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Engine.TypeText(text);
            Engine.RunFrames(2);
            Press(KeyCode.Return);
        }

        private static TMPLink.Link LastLink(string nick)
        {
            return output.GetComponent<TMPLink>().GetLinks().Last(l => l.text == nick);
        }

        // A right click on a nick opens the user menu; then one of its buttons.
        private static void UserMenu(string nick, UIChatContext.MenuAction action)
        {
            TMPLink.Link link = LastLink(nick);
            UICommon.chat.OnClickLink(link.id, link.text, 1);
            Button[] buttons = Part<GameObject>("m_userMenu").GetComponentsInChildren<Button>(true);
            Assert.True(buttons[(int)action].gameObject.activeSelf);
            buttons[(int)action].onClick.Invoke();
            Engine.RunFrames(5);
        }

        [Fact]
        public void Messages_go_both_ways_in_the_main_room_and_private_channels_and_an_offline_player_gets_an_error_line()
        {
            BootChat();
            OtherPlayer pal = Other(PalUid, "Pal", NetworkChat.MAIN_ROOM, Inbox(new PlayerId(UserPlatform.Id.Steam, PalUid)));

            Type("hello all");
            Assert.True(RunUntil(() => pal.heard.Contains("Player: hello all")));
            WaitLine("[Player]: hello all");
            pal.Say(NetworkChat.MAIN_ROOM, "hi there");
            WaitLine("[Pal]: hi there");
            Assert.Equal(pal.id.ToString(), LastLink("Pal").id);

            // The multiplayer room's channel (NetworkGame changes the room when it joins one).
            NetworkChat.ChangeRoom("Room 7");
            Assert.True(RunUntil(() => NetworkChat.GetNode(NetworkChat.ChannelType.Room).isConnected));
            pal.Enter("Room 7");
            pal.Say("Room 7", "in the room");
            WaitLine("[Pal]: in the room");
            NetworkChat.Say(NetworkChat.ChannelType.Room, "room reply");
            Assert.True(RunUntil(() => pal.heard.Contains("Player: room reply")));
            Assert.Equal(new[] { "room reply" }, m_server.GetHistory("Room 7").Skip(1));
            NetworkChat.ChangeRoom("");
            Assert.True(RunUntil(() => !m_server.GetRoomMembers("Room 7").Contains(Overlay.playerId.ToString())));

            // A private line to Pal, then to Pal gone offline.
            UserMenu("Pal", UIChatContext.MenuAction.Private);
            Type("psst");
            Assert.True(RunUntil(() => pal.heard.Contains("Player: psst")), "Pal heard: " + string.Join(" | ", pal.heard));
            WaitLine("[Player]>[Pal]: psst");
            Assert.DoesNotContain("psst", m_server.GetHistory(NetworkChat.MAIN_ROOM));
            pal.Leave(Inbox(pal.id));
            Type("still there?");
            WaitLine(LocalizationKeys.cht_user_offline.LocalizedFormat("Pal"));
            Assert.DoesNotContain("Player: still there?", pal.heard);
        }

        [Fact]
        public void Nicks_are_links_duplicate_nicks_are_marked_and_the_font_size_is_kept()
        {
            BootChat();
            OtherPlayer ace = Other(PalUid, "Ace", NetworkChat.MAIN_ROOM);
            OtherPlayer twin = Other(76561198000001234ul, "Ace", NetworkChat.MAIN_ROOM);
            ace.Say(NetworkChat.MAIN_ROOM, "one");
            WaitLine("[Ace]: one");
            twin.Say(NetworkChat.MAIN_ROOM, "two");
            WaitLine("[Ace#1234]: two");
            ace.Say(NetworkChat.MAIN_ROOM, "three");
            WaitLine("[Ace]: three");
            Assert.Equal(twin.id.ToString(), LastLink("Ace#1234").id);

            // A left click on a nick starts an answer to that player.
            TMPLink.Link link = LastLink("Ace#1234");
            UICommon.chat.OnClickLink(link.id, link.text, 0);
            Engine.RunFrames(2);
            var input = Part<TMP_InputField>("m_inputField");
            Assert.Equal("Ace#1234, ", input.text);
            Assert.True(input.isFocused);

            UICommon.chat.ToggleVisibleSettingsMenu();
            UICommon.chat.ShowTextSizeMenu();
            var sizes = Part<Dropdown>("m_fontSizeDropdown");
            sizes.value = sizes.options.FindIndex(o => o.text == "22");
            Assert.Equal(22, DependencyInjector.Resolve<GamePrefs>().globals.chatFont);
            Assert.Equal(22f, output.fontSize);

            Restart();
            Assert.Equal(22f, output.fontSize);
            sizes = Part<Dropdown>("m_fontSizeDropdown");
            Assert.Equal("22", sizes.options[sizes.value].text);
        }

        [Fact]
        public void In_a_race_the_chat_fades_in_while_looked_at_and_the_single_player_setting_keeps_it_out()
        {
            BootChat();
            string me = Overlay.playerId.ToString();
            var fade = UICommon.chat.GetComponent<CanvasGroup>();
            Assert.Equal(1f, fade.alpha);
            GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
            prefs.globals.chatSingleplayer = false;

            Top<UIMainMenuContext>().GoToDriftRaces();
            Engine.RunFrames(15);
            var selector = Top<UISelectorTrackContext>();
            selector.tracksList.items.SelectMany(i => i.subItems).First(s => s != null && s.track.id == 1).OnClick();
            selector.OnSelect();
            Assert.True(Engine.RunUntil(() => States.mainCurrent is BaseRaceModeState, 3000));
            Assert.False(UICommon.chat.gameObject.activeSelf);
            Assert.True(RunUntil(() => !m_server.GetRoomMembers(NetworkChat.MAIN_ROOM).Contains(me)));

            prefs.globals.chatSingleplayer = true;
            Engine.RunFrames(2);
            Assert.True(UICommon.chat.gameObject.activeSelf);
            Assert.Equal(0f, fade.alpha);
            UICommon.chat.OnPointerEnter(null);
            Engine.RunSeconds(0.1f);
            Assert.InRange(fade.alpha, 0.3f, 0.7f);
            Engine.RunSeconds(0.2f);
            Assert.Equal(1f, fade.alpha);
            UICommon.chat.OnPointerExit(null);
            Engine.RunSeconds(0.3f);
            Assert.Equal(0f, fade.alpha);

            // Back in the garage the chat is whole and in the global room again.
            GarageGUIState.ExitToGarage();
            Assert.True(Engine.RunUntil(() => States.current is GarageGUIState, 500));
            Assert.Equal(1f, fade.alpha);
            Assert.True(RunUntil(() => m_server.GetRoomMembers(NetworkChat.MAIN_ROOM).Contains(me)));
        }

        [Fact]
        public void An_ignored_player_is_hidden_kept_by_the_server_listed_by_bl_and_unignored_from_the_list()
        {
            const ulong trollUid = 76561198000000666ul;
            Steamworks.SteamStandIn.AddUser(trollUid, "Troll");
            BootChat();
            OtherPlayer troll = Other(trollUid, "Troll", NetworkChat.MAIN_ROOM);
            troll.Say(NetworkChat.MAIN_ROOM, "spam 1");
            WaitLine("[Troll]: spam 1");

            UserMenu("Troll", UIChatContext.MenuAction.Ignore);
            Assert.True(RunUntil(() => m_server.GetUserData(Overlay.playerId.ToString(), "i").Contains(troll.id.ToString())));
            Hear(troll, "spam 2");
            Assert.DoesNotContain("[Troll]: spam 2", Lines());

            // The list comes back from the server after a restart (names from Steam).
            Restart();
            Hear(troll, "spam 3");
            Assert.Contains("[Troll]: spam 3", m_server.GetHistory(NetworkChat.MAIN_ROOM).Select(t => "[Troll]: " + t));
            Assert.DoesNotContain(Lines(), l => l.StartsWith("[Troll]"));

            Type("/bl");
            Assert.True(Part<GameObject>("m_blackList").activeSelf);
            Assert.DoesNotContain("/bl", m_server.GetHistory(NetworkChat.MAIN_ROOM));
            ChatIgnoreItemController row = Part<ChatIgnoreList>("m_ignoreList").GetComponentsInChildren<ChatIgnoreItemController>().Single();
            Assert.Equal("Troll", row.nickName.value);

            row.OnClickRemove();
            Engine.RunFrames(5);
            Assert.Empty(Part<ChatIgnoreList>("m_ignoreList").items);
            Assert.True(RunUntil(() => m_server.GetUserData(Overlay.playerId.ToString(), "i").Count == 0));
            troll.Say(NetworkChat.MAIN_ROOM, "sorry");
            WaitLine("[Troll]: sorry");
        }

        // The host clicks into the chat box, types a line and prints the chat's lines; the player is the
        // Steam user the setting names.
        [Fact]
        public void The_host_types_a_line_into_the_chat_and_prints_it_under_the_steam_user_set()
        {
            System.Environment.SetEnvironmentVariable("STEAM_USER_NAME", "Alice");
            try
            {
                Assert.Contains("typing into m_inputField: \"hello\"", RunHost(new string[0], "click chat", "type hello", "Return"));
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("STEAM_USER_NAME", null);
            }
            WaitLine("[Alice]: hello");
            Assert.Contains("    [Alice]: hello", Host.ScreenPrinter.Print());
        }

        // At a player's pace (the frames wait for each typed line, as in the host) the channels stay in
        // their rooms through a minute of chat: every line shows once, nothing is dropped and no history comes again.
        [Fact]
        public void A_minute_of_chat_keeps_the_channels_connected_and_shows_every_line_once()
        {
            BootChat();
            OtherPlayer pal = Other(PalUid, "Pal", NetworkChat.MAIN_ROOM);
            var expected = new List<string>();
            for (int i = 0; i < 20; i++)
            {
                System.Threading.Thread.Sleep(100);
                Type("mine " + i);
                pal.Say(NetworkChat.MAIN_ROOM, "pal " + i);
                expected.AddRange(new[] { "[Player]: mine " + i, "[Pal]: pal " + i });
                WaitLine("[Pal]: pal " + i);
                Engine.RunSeconds(3f);
                Assert.True(NetworkChat.GetNode(NetworkChat.ChannelType.Main).isConnected, "the main channel dropped after line " + i);
            }
            Assert.Equal(expected.OrderBy(l => l), Lines().OrderBy(l => l));
        }

        [Fact]
        public void One_connection_per_address_reconnects_when_lost_and_closes_a_minute_after_the_last_release()
        {
            BootChat();
            string me = Overlay.playerId.ToString();
            ChatClientEndpoint endpoint = ChatClientEndpointManager.Get(m_server.url);
            Assert.True(endpoint.isConnected);
            ChatClientEndpointManager.Release(ref endpoint);

            // The server drops the player: the chat connects again and goes back into its rooms.
            Assert.True(m_server.DropUser(me));
            Assert.True(RunUntil(() => !NetworkChat.GetNode(NetworkChat.ChannelType.Main).isConnected));
            Assert.True(RunUntil(() => m_server.GetRoomMembers(NetworkChat.MAIN_ROOM).Contains(me)));
            OtherPlayer pal = Other(PalUid, "Pal", NetworkChat.MAIN_ROOM);
            pal.Say(NetworkChat.MAIN_ROOM, "welcome back");
            WaitLine("[Pal]: welcome back");

            // The chat window goes away: the connection stays a minute (messages keep coming), then closes.
            var failures = new List<string>();
            Application.LogCallback onLog = (text, stack, type) =>
            {
                if (type == LogType.Exception)
                    failures.Add(text);
            };
            Application.logMessageReceived += onLog;
            Object.Destroy(UICommon.chat.gameObject);
            Engine.RunFrames(2);
            Hear(pal, "anyone?");
            Engine.RunSeconds(58f);
            Assert.Contains(me, m_server.GetRoomMembers(NetworkChat.MAIN_ROOM));
            Engine.RunSeconds(3f);
            Assert.True(RunUntil(() => !m_server.GetRoomMembers(NetworkChat.MAIN_ROOM).Contains(me)));
            Application.logMessageReceived -= onLog;
            Assert.Empty(failures);
        }
    }
}
