using System;
using System.Collections.Generic;
using System.Linq;
using DI;
using GameOverlay;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using HUD;
using SyncMultiplayer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // A multiplayer race: the game in a room of the server stand-in with Bob, a second client the test drives.
    public class NetRaceTests : NetScene
    {
        private const ulong BOB = 76561198000000002ul;
        private const ulong CAROL = 76561198000000003ul;
        private const ulong DAVE = 76561198000000004ul;
        private OtherPlayer bob;

        private static NetGameSyncTimeSystem clock
        {
            get { return game.systems.Get<NetGameSyncTimeSystem>(); }
        }

        private static NetworkPlayer bobInGame
        {
            get { return game.Players.First(p => !p.IsLocal); }
        }

        // Bob waits in a room with every mode allowed; the player joins it from the lobby and the race loads.
        private void JoinBobsRoom(int settings = 0x1F, int track = 1)
        {
            server.CreateRoom("room", 16, RoomVars("Bob's room", track, settings));
            Boot();
            bob = OtherPlayer.Connect(server, BOB, "Bob");
            bob.Join("room");
            EnterLobbyFromMenu();
            NetworkRoomItemController row = ((UINetworkRoomsContext)top).networkRoomList.GetComponentsInChildren<NetworkRoomItemController>()[0];
            row.OnClick();
            row.OnClick();
            IntoTheRace();
            Assert.True(RunUntil(() => game.Players.Count == 2 && clock.inSync, 10), "no clock sync");
        }

        // The player's own room from the lobby (the create screen restores the modes last saved), Bob and Carol join it.
        private OtherPlayer CreateRoomWithBobAndCarol()
        {
            GameConsole.Int["#network_lobby_lastsettings"] = 0x1F;
            EnterLobby();
            ((UINetworkRoomsContext)top).OnCreateRoomPress();
            Engine.RunFrames(5);
            ((UICreateRoomContext)top).CreateRoom();
            IntoTheRace();
            bob = OtherPlayer.Connect(server, BOB, "Bob");
            bob.Join(game.CurrentRoom.Name);
            OtherPlayer carol = OtherPlayer.Connect(server, CAROL, "Carol");
            carol.Join(game.CurrentRoom.Name);
            Assert.True(RunUntil(() => game.Players.Count == 3 && clock.inSync));
            return carol;
        }

        private static void Vote(OtherPlayer player, bool yes)
        {
            player.sfs.Send(new SetUserVariablesRequest(new List<Sfs2X.Entities.Variables.UserVariable> { new Sfs2X.Entities.Variables.SFSUserVariable("v", yes) }));
        }

        private static UIVoteContext OpenVotes()
        {
            ((HUD.UIRaceNetworkModeContext)top).ShowVote();
            Engine.RunFrames(2);
            return Assert.IsType<UIVoteContext>(top);
        }

        // Bob's car packet as the game writes it: generation, model time, controls and pose (CustomTypes layout).
        private void SendBobCar(Vector3 position, Vector3 velocity, float modelTime, byte generation = 1, int[] points = null)
        {
            SendCar(bob, position, velocity, modelTime, generation, points);
        }

        private static void SendCar(OtherPlayer sender, Vector3 position, Vector3 velocity, float modelTime, byte generation = 1, int[] points = null)
        {
            byte[] pose = new byte[70];
            Buffer.BlockCopy(BitConverter.GetBytes(1f), 0, pose, 0, 4);
            pose[8] = 2;
            float[] values = { position.x, position.y, position.z, 0f, 0f, 0f, 1f, velocity.x, velocity.y, velocity.z };
            for (int i = 0; i < values.Length; i++)
                Buffer.BlockCopy(BitConverter.GetBytes(values[i]), 0, pose, 18 + 4 * i, 4);
            SFSObject data = new SFSObject();
            data.PutByte("0", (byte)PacketId.Controls);
            data.PutInt("_", sender.self.Id);
            SFSArray frame = new SFSArray();
            frame.AddByte(generation);
            frame.AddFloat(modelTime);
            frame.AddByteArray(new ByteArray(pose));
            data.PutSFSArray("d", frame);
            if (points != null)
            {
                SFSArray packed = new SFSArray();
                foreach (int value in points)
                    packed.AddInt(value);
                packed.AddFloat(0f);
                data.PutSFSArray("p", packed);
                data.PutInt("s", 42);
            }
            sender.sfs.Send(new ExtensionRequest("1", data, sender.sfs.LastJoinedRoom, true));
            // frames run faster than the network: the packet is in before the game goes on (a fast link)
            NetGameSyncPosSystem.PosSyncInfo sync = game.systems.Get<NetGameSyncPosSystem>().GetRAWInfo(game.FindPlayer(sender.id).NetworkID);
            Assert.True(RunUntil(() => sync.lastTimeUpdated == modelTime, 5), "Bob's packet did not arrive");
        }

        [Fact]
        public void Clock_sync_needs_five_pings_and_takes_the_servers_model_time()
        {
            server.clockOffsetMs = 3600000;
            JoinBobsRoom();
            string me = Overlay.playerId.ToString();
            Assert.True(server.GetExtensionLog().Count(e => e == me + ":p") >= 6);
            float serverSeconds = server.clockMs / 1000f;
            Assert.InRange(clock.GetModelTime() - serverSeconds, -0.5f, 0.5f);
            Assert.InRange(clock.GetModelTime() - Time.unscaledTime, 3590f, 3610f);
            Assert.InRange(clock.GetError(), 0f, 0.1f);
        }

        [Fact]
        public void A_time_before_the_kept_frames_gives_the_oldest_frame_and_not_a_pose_toward_the_origin()
        {
            var frames = new NetGameCircularInterpolator(null, 20);
            for (int i = 1; i <= 30; i++)
            {
                var frame = new PosDataFrame { modelTime = i, position = new Vector3(100f + i, 0f, 0f) };
                frames.AddData(ref frame);
                if (i == 2)
                    Assert.Equal(101f, frames.GetDataFrame(0.5f).position.x);
            }
            // full: the oldest of the twenty is still used
            Assert.Equal(111.5f, frames.GetDataFrame(11.5f).position.x, 3);
        }

        [Fact]
        public void Car_sync_sends_the_car_at_30_Hz_and_moves_bobs_car_between_and_beyond_his_packets()
        {
            JoinBobsRoom();
            // the packets Bob gets, by the model time they were sent at: one second's worth
            bob.events.Clear();
            float from = clock.GetModelFixedTime();
            Func<List<ISFSObject>> received = () => bob.events.Where(e => e.Type == SFSEvent.EXTENSION_RESPONSE && (string)e.Params["cmd"] == "1")
                .Select(e => (ISFSObject)e.Params["params"]).ToList();
            Assert.True(RunUntil(() => received().Any(p => p.GetSFSArray("d").GetFloat(1) >= from + 1f)));
            List<ISFSObject> packets = received().Where(p => p.GetSFSArray("d").GetFloat(1) >= from && p.GetSFSArray("d").GetFloat(1) < from + 1f).ToList();
            Assert.InRange(packets.Count, 24, 30);
            RaceCar myCar = PlayerCarControl.instance.car;
            ISFSArray last = packets.Last().GetSFSArray("d");
            Assert.Equal((byte)PacketId.Controls, packets.Last().GetByte("0"));
            Vector3 sent = CustomTypes.DeserializeCarxInputControls(last.GetByteArray(2).Bytes).position;
            Assert.InRange(Vector3.Distance(sent, myCar.transform.position), 0f, 1f);
            Assert.All(packets, p => Assert.True(p.ContainsKey("p") && p.ContainsKey("s")));

            // Bob drives along x at 10 m/s; his packets are stamped 0.2 s ahead (his clock), so the game interpolates
            NetGameSyncPosSystem.PosSyncInfo bobSync = game.systems.Get<NetGameSyncPosSystem>().GetRAWInfo(bobInGame.NetworkID);
            Vector3 start = myCar.transform.position + new Vector3(0f, 0f, 20f);
            Vector3 velocity = new Vector3(10f, 0f, 0f);
            float t0 = clock.GetModelFixedTime();
            Func<float, Vector3> route = t => start + velocity * (t - t0);
            float stamp = 0f;
            for (int frame = 0; frame < 60; frame++)
            {
                if (frame % 2 == 0)
                {
                    stamp = clock.GetModelFixedTime() + 0.2f;
                    SendBobCar(route(stamp), velocity, stamp, 1, new[] { 1500, 900, 40, 1200 });
                }
                Engine.Frame();
            }
            RaceCar bobCar = bobInGame.userCar;
            Assert.NotNull(bobCar);
            Assert.False(bobSync.interpolator.lastExtrapolated);
            Assert.InRange(Vector3.Distance(bobCar.transform.position, route(clock.GetModelFixedTime())), 0f, 1.5f);

            // his packets stop: the car goes on along his last velocity
            Vector3 lastSent = route(stamp);
            Engine.RunSeconds(0.5f);
            Assert.True(bobSync.interpolator.lastExtrapolated);
            Assert.True(bobCar.transform.position.x > lastSent.x + 2f, "no extrapolation: " + bobCar.transform.position + " last " + lastSent);

            // his points and ping
            Assert.Equal((1500, 900, 40, 1200, 42), (bobInGame.points.points, bobInGame.points.maxPoints, bobInGame.points.raceProgress, bobInGame.points.driftPoints, bobInGame.ping));

            // detail by the camera's distance
            Vector3 camera = Camera.main.transform.position;
            foreach (var (distance, quality) in new[] { (250f, 0.5f), (400f, 0f), (50f, 1f) })
            {
                stamp = clock.GetModelFixedTime() + 0.2f;
                SendBobCar(camera + new Vector3(distance, 0f, 0f), Vector3.zero, stamp);
                Engine.RunSeconds(0.3f);
                Assert.Equal(quality, bobCar.networkQuality);
            }
        }

        [Fact]
        public void Kick_and_ban_votes_tally_the_players_votes_and_send_the_loser_away()
        {
            OtherPlayer carol = CreateRoomWithBobAndCarol();
            NetGameServerVoteSystem votes = game.systems.Get<NetGameServerVoteSystem>();
            string room = game.CurrentRoom.Name;

            // the player starts a kick vote against Bob from the HUD: the player's own vote is yes
            // (by the keys: Kick, Return; Bob, Return)
            OpenVotes();
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Press(KeyCode.Return);
            Assert.True(RunUntil(() => votes.currentVote != null && votes.currentVote.voteType == VoteType.Kick));
            Assert.Equal("Bob", votes.currentVote.GetTarget());
            Vote(bob, false);
            Assert.True(RunUntil(() => Tally(votes) == (1, 1)));
            Vote(carol, true);
            Assert.True(RunUntil(() => game.Players.Count == 2), "Bob was not kicked");
            Assert.Null(votes.currentVote);
            Assert.Contains(GUICommonGodVoice.lastTexts, t => t.StartsWith("Bob") && t.EndsWith("was kicked."));
            Assert.DoesNotContain(bob.id.ToString(), server.GetRoomUsers(room));

            // Bob comes back; Carol starts a ban vote against the player: two yes of three and the player is out
            bob.Join(room);
            Assert.True(RunUntil(() => game.Players.Count == 3));
            carol.sfs.Send(new ExtensionRequest("sv", BanOf(game.LocalPlayer, "Carol"), carol.sfs.LastJoinedRoom));
            Assert.True(RunUntil(() => votes.currentVote != null && votes.currentVote.voteType == VoteType.Ban));
            Vote(carol, true);
            Vote(bob, true);
            Assert.True(RunUntil(() => States.current is GarageGUIState, 20), "the banned player stayed in " + States.current);
            Assert.Contains(LocalizationKeys.voteresult_ban_self.Localized(), GUICommonGodVoice.lastTexts);
            Assert.DoesNotContain(Overlay.playerId.ToString(), server.GetRoomUsers(room));

            // the ban holds: the server turns the player away from that room
            EnterLobbyFromMenu();
            NetworkRoomItemController row = ((UINetworkRoomsContext)top).networkRoomList.GetComponentsInChildren<NetworkRoomItemController>()[0];
            GUICommonGodVoice.Clear();
            row.OnClick();
            row.OnClick();
            float asked = Time.unscaledTime;
            Assert.True(RunUntil(() => GUICommonGodVoice.lastText != null, 30), "no answer to the banned player");
            Assert.Equal("Join room error: 401 " + LocalizationKeys.error_server_error.Localized(), GUICommonGodVoice.lastText);
            Assert.True(Time.unscaledTime - asked < 5f);
            Assert.IsType<MultiplayerPCState>(States.current);
            Assert.DoesNotContain(Overlay.playerId.ToString(), server.GetRoomUsers(room));
        }

        [Fact]
        public void Map_vote_won_makes_the_master_change_the_rooms_track_and_everyone_reloads_it()
        {
            OtherPlayer carol = CreateRoomWithBobAndCarol();
            NetGameServerVoteSystem votes = game.systems.Get<NetGameServerVoteSystem>();
            string room = game.CurrentRoom.Name;
            Assert.Same(game.LocalPlayer, game.MasterPlayer);

            // Escape leaves the vote screen; then Map, Return; the first track, Return
            OpenVotes();
            Press(KeyCode.Escape);
            Assert.IsType<UIRaceNetworkModeContext>(top);
            OpenVotes();
            for (int i = 0; i < 3; i++)
                Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Press(KeyCode.Return);
            Assert.True(RunUntil(() => votes.currentVote != null && votes.currentVote.voteType == VoteType.Map));
            Assert.Equal("Harbor Docks", votes.currentVote.GetTarget());
            Vote(carol, false);
            Assert.True(RunUntil(() => Tally(votes) == (1, 1)));
            Vote(bob, true);
            GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
            Assert.True(RunUntil(() => prefs.globals.lastTrackId == 10 && States.current is SyncNetFreerideRaceModeState, 20), "the track was not reloaded");
            Assert.Equal(10, server.GetRoomVariable(room, "2"));
            Assert.Equal("Harbor Docks", TrackLayout.Behaviours.TrackLayoutController.instance.GetData().name);
            Assert.Equal(room, game.CurrentRoom.Name);
            Assert.True(RunUntil(() => game.Players.Count == 3 && game.State == ClientState.Joined));
        }

        [Fact]
        public void Competition_waits_for_players_starts_after_the_ignition_and_ranks_the_results()
        {
            JoinBobsRoom(settings: 1 | 2 | 4);
            OtherPlayer carol = OtherPlayer.Connect(server, CAROL, "Carol");
            carol.Join("room");
            Assert.True(RunUntil(() => game.Players.Count == 3));
            NetGameSubroomsSystem rooms = game.systems.Get<NetGameSubroomsSystem>();

            // the HUD's competition button: a challenge for up to four at the track's first drift start point
            var hud = (UIRaceNetworkModeContext)top;
            OpenCreateCompetition(hud);
            Press(KeyCode.Return);
            SubroomInfo room = rooms.myRoom;
            Assert.Equal((SubroomMode.Challenge, 4, SubroomState.Wait), (room.settings.subroomMode, room.settings.playersCount, room.state));
            Assert.StartsWith("drift", room.settings.pointName);
            Assert.IsType<UIPlayersWaitingContext>(top);
            Assert.InRange(room.GetLiveTime(), 59f, 60f);

            // Bob and Carol take places; after the waiting time it starts with three
            JoinCompetition(bob);
            JoinCompetition(carol);
            Assert.True(RunUntil(() => room.players.Count == 3));
            Assert.True(RunUntil(() => room.state == SubroomState.Init, 70), "the competition did not start");
            Assert.IsType<UIRaceNetworkModeContext>(top);
            Assert.Equal(3, room.positions.Count);
            Assert.InRange(room.launchTime - Time.unscaledTime, 4.9f, 5.1f);
            Assert.True(PlayerCarControl.instance.isBlocked);
            Assert.True(RunUntil(() => Time.unscaledTime > room.launchTime + 0.1f));
            Assert.False(PlayerCarControl.instance.isBlocked);
            Engine.RunFrames(2);
            Assert.Equal((true, "Challenge", 3), (Value(hud, "m_inSubroom"), Value(hud, "m_subroomMode"), BoundList(hud, "m_roomPlayers", "m_name").Count));

            // Bob's run gives 5000 points, Carol is disqualified; the player's time runs out with none
            SendResult(bob, room.id, new SubroomInfoRaceResult(5000, true));
            SendResult(carol, room.id, new SubroomInfoRaceResult(300, false, DisqualifyReason.ReverseDrive));
            Assert.True(RunUntil(() => top is UIPostCombatNetworkContext, 200), "no results");
            var results = (UIPostCombatNetworkContext)top;
            Assert.Equal(new object[] { "Bob", "Player", "Carol" }, BoundList(results, "m_playersList", "m_name"));
            Assert.Equal(new object[] { "5000", "0", "300" }, BoundList(results, "m_playersList", "m_result"));
            Assert.Equal(new object[] { true, false, false }, BoundList(results, "m_playersList", "m_winer"));
            Assert.Equal(new object[] { false, false, true }, BoundList(results, "m_playersList", "m_disqualified"));
            Assert.Null(rooms.myRoom);
            Assert.Equal(1, game.stats.GetSubroomStats().Single(s => s.mode == SubroomMode.Challenge).tryCount);
        }

        [Fact]
        public void Time_attack_competition_ranks_the_laps_by_time_and_an_unfinished_run_last()
        {
            JoinBobsRoom(settings: 1 | 2 | 4, track: TestGround);
            OtherPlayer carol = OtherPlayer.Connect(server, CAROL, "Carol");
            carol.Join("room");
            Assert.True(RunUntil(() => game.Players.Count == 3));
            NetGameSubroomsSystem rooms = game.systems.Get<NetGameSubroomsSystem>();
            Rewired.Joystick pad = Rewired.ReInput.controllers.ConnectJoystick("pad", Rewired.JoystickKind.Gamepad);
            var state = (SyncNetFreerideRaceModeState)States.mainCurrent;
            var laps = new List<float>();
            state.checkpointManager.OnLapCompleted += (c, lap, time, personal, absolute) => laps.Add(time);

            // a time attack (the mode after the challenge) for three (one less than offered) at the "time" start point:
            // full, it starts at once
            var hud = (UIRaceNetworkModeContext)top;
            OpenCreateCompetition(hud);
            Press(KeyCode.RightArrow);
            Press(KeyCode.DownArrow);
            Press(KeyCode.LeftArrow);
            Press(KeyCode.Return);
            SubroomInfo room = rooms.myRoom;
            Assert.Equal((SubroomMode.TimeAttack, 3, "time"), (room.settings.subroomMode, room.settings.playersCount, room.settings.pointName));
            JoinCompetition(bob);
            JoinCompetition(carol);
            Assert.True(RunUntil(() => room.state == SubroomState.Init && room.launchTime > 0f), "the competition did not start");
            Assert.Equal(150f, room.raceTime);
            Assert.True(RunUntil(() => Time.unscaledTime > room.launchTime));

            // Bob's lap comes in, Carol's time runs out: the HUD's standings put Bob first, the driving player next
            SendResult(bob, room.id, new SubroomInfoRaceResult(19.5f, true));
            SendResult(carol, room.id, new SubroomInfoRaceResult(150f, false));
            Assert.True(RunUntil(() => room.roomResults.Count == 2));
            Engine.RunFrames(2);
            Assert.Equal(new object[] { "Bob", "Player", "Carol" }, BoundList(hud, "m_roomPlayers", "m_name"));
            Assert.Equal(new object[] { false, false, true }, BoundList(hud, "m_roomPlayers", "m_disqualified"));

            // the player's lap, driven with the pad, ends the run: the results by time, the unfinished run last
            for (int i = 0; i < 3000 && !(top is UIPostCombatNetworkContext); i++)
                FollowLine(pad, state.userCar, 60f);
            var results = Assert.IsType<UIPostCombatNetworkContext>(top);
            Assert.InRange(laps.Single(), 15f, 30f);
            Assert.Equal(new object[] { "Bob", "Player", "Carol" }, BoundList(results, "m_playersList", "m_name"));
            Assert.Equal(new object[] { "0:19.500", UIUtils.TimeToMSMString(laps[0]), "2:30.000" }, BoundList(results, "m_playersList", "m_result"));
            Assert.Equal(new object[] { true, false, false }, BoundList(results, "m_playersList", "m_winer"));
            Assert.Equal(new object[] { false, false, true }, BoundList(results, "m_playersList", "m_disqualified"));
            NetworkGameStats.SubroomStat stat = game.stats.GetSubroomStats().Single(s => s.mode == SubroomMode.TimeAttack);
            Assert.Equal((1, 0), (stat.tryCount, stat.winCount));
        }

        [Fact]
        public void Tandem_xds_pair_swaps_the_leader_sums_both_runs_and_compares_the_sectors()
        {
            JoinBobsRoom(settings: 1 | 2 | 4 | 8, track: TestGround);
            NetGameSubroomsSystem rooms = game.systems.Get<NetGameSubroomsSystem>();
            Rewired.Joystick pad = Rewired.ReInput.controllers.ConnectJoystick("pad", Rewired.JoystickKind.Gamepad);
            var state = (SyncNetFreerideRaceModeState)States.mainCurrent;
            RaceCar car = state.userCar;

            // a judged tandem (the first mode with clipping allowed) for two, the creator leads the first run
            var hud = (UIRaceNetworkModeContext)top;
            OpenCreateCompetition(hud);
            for (int i = 0; i < 3; i++)
                Press(KeyCode.DownArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            SubroomInfo room = rooms.myRoom;
            Assert.Equal((SubroomMode.TandemXDS, 2, "xds", SubroomFlags.LeaderCreator | SubroomFlags.XDSCollide),
                (room.settings.subroomMode, room.settings.playersCount, room.settings.pointName, room.settings.xdsFlags));
            JoinCompetition(bob);
            DriftControllerXDS judge = UIXDSInfoContext.instance.controller;
            var scores = new List<float>();
            for (int run = 1; run <= 2; run++)
            {
                // each run is judged by sector: along the line to the 55th metre, then sideways round the circle
                Assert.True(RunUntil(() => room.state == SubroomState.Init && Time.unscaledTime > room.launchTime, 20), "run " + run + " did not start");
                string leader = run == 1 ? "Player" : "Bob";
                Assert.Equal(run == 1 ? game.LocalPlayer.PlayerId : bob.id, room.tandemLeadId);
                Assert.StartsWith(leader, (string)Value(hud, "m_leftName"));
                for (int i = 0; i < 600 && state.checkpointManager.GetForwardDistanceFromStart(car) < 55f; i++)
                    FollowLine(pad, car, 100f);
                pad.SetAxis("Left Stick X", 0.5f);
                pad.SetButton("A", true);
                Engine.RunFrames(15);
                pad.SetButton("A", false);
                Assert.True(RunUntil(() => room.roomResults.ContainsKey(game.LocalPlayer.PlayerId), 60), "run " + run + " did not end");
                Assert.True(rooms.myLastResult.isFinished, "run " + run + " disqualified: " + rooms.myLastResult.disqualifyReason);
                scores.Add(judge.score);
                pad.SetAxis("Left Stick X", 0f);
                pad.SetAxis("Right Trigger", 0f);
                // Bob chased with 5 points a sector, then led with 6
                SendResult(bob, room.id, run == 1 ? BobsXdsRuns(20f, null, "5.00") : BobsXdsRuns(44f, "6.00", "5.00"));
            }

            // the two sums side by side, the winner left, each with the totals and sector points of both runs
            Assert.True(RunUntil(() => top is UIXDSPostCombatNetworkContext), "no results: " + top);
            var results = (UIXDSPostCombatNetworkContext)top;
            Func<float, string> shown = DriftControllerXDS.ConvertScoresToResultString;
            Assert.Equal((shown(scores[0] + scores[1]), shown(scores[0]), shown(scores[1])), (results.leftTotal.value, results.leftTotalLeader.value, results.leftTotalSecond.value));
            Assert.StartsWith("Player", results.leftName.value);
            Assert.Equal(new object[] { "S0", "S1", "S2", "S3" }, BoundList(results, "leftSectors", "sectorName"));
            Assert.Equal(shown(judge.sectors[1].GetFinalScores()), BoundList(results, "leftSectors", "pointsChaser")[1]);
            Assert.StartsWith("Bob", results.rightName.value);
            Assert.Equal(("44.00", "24.00", "20.00", ""), (results.rightTotal.value, results.rightTotalLeader.value, results.rightTotalSecond.value, results.disqStr.value));
            Assert.Equal(new object[] { "6.00", "5.00" }, new[] { BoundList(results, "rightSectors", "pointsLeader")[3], BoundList(results, "rightSectors", "pointsChaser")[3] });
        }

        private const int TestGround = 12;

        private static void OpenCreateCompetition(UIRaceNetworkModeContext hud)
        {
            hud.ShowCreateCompetition();
            Engine.RunFrames(2);
            Assert.IsType<UICreateCompetitionContext>(top);
        }

        // One step along the track's centre line at about `kmh` with the pad (aims 12 m ahead).
        private static void FollowLine(Rewired.Joystick pad, RaceCar car, float kmh)
        {
            var line = RaceTrack.instance.centerLine;
            line.ProjectPoint(car.transform.position, out float along, out float _);
            line.SamplePoint(along + 12f, out Vector3 target, out Vector3 _);
            float angle = Vector3.SignedAngle(car.transform.forward, target - car.transform.position, Vector3.up);
            pad.SetAxis("Left Stick X", Mathf.Clamp(angle / 25f, -1f, 1f));
            pad.SetAxis("Right Trigger", car.carX.speedKMH < kmh ? 1f : 0.1f);
            Engine.Frame();
        }

        // Bob's judged runs as his game sends them: the total (of both runs after the second) and per sector (four)
        // his points as the leader and as the chaser.
        private static SubroomInfoRaceResult BobsXdsRuns(float total, string lead, string chase)
        {
            var details = new SubroomInfoRaceResult.XDSResultDatails();
            for (int i = 0; i < 4; i++)
                details.s.Add(new SubroomInfoRaceResult.XDSResultDatails.Sector { l = lead, c = chase, z = new List<int> { 1, 0 } });
            if (lead != null)
                details.tl = DriftControllerXDS.ConvertScoresToResultString(4 * float.Parse(lead, System.Globalization.CultureInfo.InvariantCulture));
            details.tc = DriftControllerXDS.ConvertScoresToResultString(4 * float.Parse(chase, System.Globalization.CultureInfo.InvariantCulture));
            var result = SimpleJSON.JSON.Parse<SubroomInfoRaceResult>("{\"isFinished\":true,\"m_tag\":" + total.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}");
            result.asString = DriftControllerXDS.ConvertScoresToResultString(total);
            result.detailedResult = new Dictionary<string, string> { { "rd", SimpleJSON.JSON.Serialize(details) } };
            return result;
        }

        [Fact]
        public void Collisions_ghost_a_new_car_for_a_while_and_cars_of_different_competitions()
        {
            JoinBobsRoom();
            NetGameCollisionManager collisions = game.systems.Get<NetGameCollisionManager>();
            RaceCar myCar = PlayerCarControl.instance.car;
            Vector3 near = myCar.transform.position + new Vector3(0f, 0f, 30f);
            SendBobCar(near, Vector3.zero, clock.GetModelFixedTime() + 0.1f);
            Assert.True(RunUntil(() => bobInGame.userCar != null));
            RaceCar bobCar = bobInGame.userCar;
            Func<bool> ghosted = () => Physics.GetIgnoreCollision(myCar.GetComponent<Collider>(), bobCar.GetComponent<Collider>());
            float left;

            // a new car passes through the others for 15 s (it is in no competition)
            Engine.RunFrames(2);
            Assert.True(ghosted());
            Assert.Equal(NetGameCollisionManager.CollideState.TurningOn, collisions.GetPlayerCollideState(bobCar, out left));
            Assert.InRange(left, 14f, 15.001f); // 15 s less the frames run (float model time rounds)
            Engine.RunSeconds(15.5f);
            Assert.False(ghosted());
            Assert.Equal(NetGameCollisionManager.CollideState.On, collisions.GetPlayerCollideState(bobCar, out left));

            // Bob starts a one-player competition: his car and the player's pass through each other until it is over
            string roomId = "bobs-run";
            SendSubroom(bob, 1, roomId, SubroomState.Wait, 0f);
            SendSubroom(bob, 2, roomId, SubroomState.Init, 5f);
            Assert.True(RunUntil(() => bobInGame.collideGroup == roomId));
            Engine.RunFrames(2);
            Assert.True(ghosted());
            Assert.Equal(NetGameCollisionManager.CollideState.Off, collisions.GetPlayerCollideState(bobCar, out left));
            SFSObject destroy = new SFSObject();
            destroy.PutByte("0", (byte)PacketId.Subroom);
            destroy.PutByte("1", 5);
            destroy.PutText("r", roomId);
            bob.sfs.Send(new ObjectMessageRequest(destroy, bob.sfs.LastJoinedRoom));
            Assert.True(RunUntil(() => bobInGame.collideGroup == ""));
            Engine.RunFrames(2);
            Assert.Equal(NetGameCollisionManager.CollideState.TurningOn, collisions.GetPlayerCollideState(bobCar, out left));
            Assert.InRange(left, 4f, 5.001f);
            Engine.RunSeconds(5.5f);
            Assert.False(ghosted());
        }

        // A sub-room of Bob's as the game writes it (NetGameSubroomsSystem.WriteInfo): Bob alone, a challenge.
        private static void SendSubroom(OtherPlayer creator, byte op, string roomId, SubroomState state, float launchIn)
        {
            SFSObject info = new SFSObject();
            info.PutText("id", roomId);
            info.PutText("c", creator.id.ToString());
            info.PutFloat("a", 1f);
            info.PutBool("hl", launchIn > 0f);
            info.PutFloat("l", launchIn);
            info.PutFloat("t", 180f);
            info.PutInt("s", (int)state);
            info.PutInt("m", (int)SubroomMode.Challenge);
            info.PutInt("n", 1);
            info.PutText("p", "drift");
            info.PutInt("f", 0);
            info.PutInt("ts", 0);
            info.PutText("tl", PlayerId.Invalid.ToString());
            info.PutUtfStringArray("pi", new[] { creator.id.ToString() });
            info.PutUtfStringArray("pn", new[] { "Bob" });
            info.PutUtfStringArray("po", state == SubroomState.Wait ? new string[0] : new[] { creator.id.ToString() });
            SFSObject message = new SFSObject();
            message.PutByte("0", (byte)PacketId.Subroom);
            message.PutByte("1", op);
            message.PutText("r", roomId);
            message.PutSFSObject("i", info);
            creator.sfs.Send(new ObjectMessageRequest(message, creator.sfs.LastJoinedRoom));
        }

        [Fact]
        public void Rating_matchmaking_finds_bob_plays_two_races_and_shows_the_rating_change()
        {
            Boot();
            Assert.True(RunUntil(() => !UIStartScreen.IsShow));
            ((GarageGUIState)States.current).GotoContext(typeof(UIMatchmakingScreenContext));
            var search = Assert.IsType<UIMatchmakingScreenContext>(top);
            Assert.True(RunUntil(() => master.GetQueue().Count == 1));
            Assert.True(RunUntil(() => search.usersInQueue.value == LocalizationKeys.matchmaking_players_in_queue_title.LocalizedFormat(1)));

            // Bob is the second seeker: the game is found, the opponent shown, the room joined after 3 s
            string bobToken = "{\"token\":\"" + new PlayerId(UserPlatform.Id.Steam, BOB) + ":other\", \"authority\":\"STEAM\"}";
            Newtonsoft.Json.Linq.JObject found = null;
            Assert.True(RunUntil(() => (found = (Newtonsoft.Json.Linq.JObject)BobSeeks(bobToken)["foundGame"]) != null));
            Assert.True(RunUntil(() => search.searchDone.value));
            Assert.Equal(("Bob", 1000), (search.opponentName.value, search.opponentRating.value));
            IntoTheRace();
            Assert.True(game.isMatchmaking);
            bob = OtherPlayer.Connect(server, BOB, "Bob");
            bob.Join((string)found["name"]);
            Assert.True(RunUntil(() => game.Players.Count == 2 && clock.inSync));
            Assert.True(game.LocalPlayer.IsMasterClient);

            NetGameSubroomsSystem rooms = game.systems.Get<NetGameSubroomsSystem>();
            for (int race = 1; race <= 2; race++)
            {
                // both ready: the master's rating race starts (the first start only makes the opponent wait)
                int points = 1000 * race;
                BobReady(race == 1 ? 2 : 1);
                JoinCompetition(bob);
                Assert.True(RunUntil(() => rooms.myRoom != null && rooms.myRoom.state == SubroomState.Init, 20), "rating race " + race + " did not start");
                Assert.Equal((SubroomMode.Challenge, 2), (rooms.myRoom.settings.subroomMode, rooms.myRoom.positions.Count));
                string roomId = rooms.myRoom.id;
                SendResult(bob, roomId, new SubroomInfoRaceResult(points, true));
                SFSObject finished = new SFSObject();
                finished.PutText("rr", new NetGameMatchMakingSystem.RtgRaceResult { steamUserId = bob.id.ToString(), driftPoints = points, time = 60000 }.ToJson());
                bob.sfs.Send(new ExtensionRequest("rf", finished, bob.sfs.LastJoinedRoom));
                Assert.True(RunUntil(() => top is UIRatingGameResultContext, 200), "no results of race " + race);
                var results = (UIRatingGameResultContext)top;
                if (race == 1)
                {
                    Assert.False(results.gameFinished.value);
                    Assert.Equal(new[] { "Bob", "Player" }, results.races.value.Cast<UIRatingGameResultContext.RaceResultItem>().Select(r => r.name.value.Split(' ')[0]));
                    Assert.Equal(new[] { points, 0 }, results.races.value.Cast<UIRatingGameResultContext.RaceResultItem>().Select(r => r.points.value));
                }
            }

            // after the second race: the game's result, the player's place and rating change
            var final = (UIRatingGameResultContext)top;
            Assert.True(RunUntil(() => final.gameFinished.value));
            Assert.Equal((2, -20, 980), (final.place.value, final.ratingIncrease.value, final.overallRating.value));
            final.Close();
            Assert.True(RunUntil(() => States.current is GarageGUIState), "not back in the garage");
        }

        // Bob's poll of the rating queue (the master server's HTTP form, as the game posts it).
        private Newtonsoft.Json.Linq.JObject BobSeeks(string token)
        {
            using (var http = new System.Net.Http.HttpClient())
            {
                var form = new System.Net.Http.FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "token", token }, { "name", "Bob" }, { "version", GameVersion.networkVersion }, { "crossPlayMask", "2" }
                });
                string body = http.PostAsync(master.url + "matchmaking/findRatingGame", form).Result.Content.ReadAsStringAsync().Result;
                return Newtonsoft.Json.Linq.JObject.Parse(body);
            }
        }

        // Bob's "ready" as often as the server must hear it before the next start.
        private void BobReady(int times)
        {
            for (int i = 0; i < times; i++)
            {
                SFSObject ready = new SFSObject();
                ready.PutByte("0", (byte)PacketId.KeepAlive);
                bob.sfs.Send(new ExtensionRequest("ur", ready, bob.sfs.LastJoinedRoom));
                if (i + 1 < times)
                    bob.WaitFor(SFSEvent.EXTENSION_RESPONSE, e => (string)e.Params["cmd"] == "sr", 20);
            }
        }

        [Fact]
        public void Network_hud_lists_the_players_on_tab_spectates_them_and_keeps_session_stats()
        {
            Steamworks.SteamStandIn.AddFriend(DAVE, "Dave");
            JoinBobsRoom();
            OtherPlayer carol = OtherPlayer.Connect(server, CAROL, "Carol");
            carol.Join("room");
            Assert.True(RunUntil(() => game.Players.Count == 3));
            Vector3 here = PlayerCarControl.instance.car.transform.position;
            SendCar(bob, here + new Vector3(0f, 0f, 20f), Vector3.zero, clock.GetModelFixedTime() + 0.1f, 1, new[] { 1500, 900, 100, 1500 });
            SendCar(carol, here + new Vector3(0f, 0f, 40f), Vector3.zero, clock.GetModelFixedTime() + 0.1f, 1, new[] { 700, 700, 100, 700 });
            Assert.True(RunUntil(() => game.Players.All(p => p.userCar != null)));
            var hud = (UIRaceNetworkModeContext)top;
            Assert.Equal(3, Value(hud, "m_playersCount"));

            // Tab: the room's players by points, with their ping
            Press(KeyCode.Tab);
            var stats = Assert.IsType<UIRaceStatsContext>(top);
            Assert.Equal(new object[] { "Bob", "Carol", "Player" }, BoundList(stats, "m_playersList", "nickName"));
            Assert.Equal(new object[] { 1500, 700, 0 }, BoundList(stats, "m_playersList", "points"));
            Assert.Equal(42, BoundList(stats, "m_playersList", "ping")[0]);

            // the friends page: a Steam friend who is not in the room is invited to it
            stats.NavAdditional1BtnY();
            Assert.Equal(new object[] { "Dave" }, BoundList(stats, "m_friendsList", "nickName"));
            stats.NavSelectBtnA();
            Assert.Equal(new KeyValuePair<ulong, string>(DAVE, "room"), Steamworks.SteamStandIn.invites.Single());
            stats.NavCancelBtnB();

            // watch Bob, then the next and the previous car
            Press(KeyCode.UpArrow);
            Press(KeyCode.UpArrow);
            stats.NavSelectBtnA();
            Engine.RunFrames(2);
            Assert.IsType<UIWatchPlayerContext>(top);
            Assert.Same(game.FindPlayer(bob.id).userCar, CameraSwitch.instance.GetCar());
            var panel = (UIMultiplayerButtonsPanel)PrefabRecipes.GetField(hud, "m_buttonsPanel");
            Assert.False(panel.gameObject.activeSelf);
            Press(KeyCode.RightArrow);
            Assert.Same(game.FindPlayer(carol.id).userCar, CameraSwitch.instance.GetCar());
            Press(KeyCode.LeftArrow);
            Assert.Same(game.FindPlayer(bob.id).userCar, CameraSwitch.instance.GetCar());
            Press(KeyCode.Escape);
            Assert.Same(hud, top);
            Assert.Same(PlayerCarControl.instance.car, CameraSwitch.instance.GetCar());

            // the multiplayer buttons panel opens and closes, beside the minimap or without it
            Assert.True(panel.gameObject.activeSelf);
            GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
            prefs.globals.showMinimap = true;
            hud.ToggleButtonsPanel();
            Assert.Equal(0, Value(panel, "m_mode"));
            hud.ToggleButtonsPanel();
            Assert.Equal(1, Value(panel, "m_mode"));
            prefs.globals.showMinimap = false;
            Assert.Equal(3, Value(panel, "m_mode"));

            // the session's idle time: what passes 10 s without driving counts
            Drive(0.5f);
            float idleBefore = game.stats.badTime;
            Engine.RunSeconds(15f);
            Drive(0.5f);
            Assert.InRange(game.stats.badTime - idleBefore, 4.8f, 5.3f);
        }

        private static void Drive(float seconds)
        {
            Engine.SetKey(KeyCode.W, true);
            Engine.RunSeconds(seconds);
            Engine.SetKey(KeyCode.W, false);
        }

        // A raw client answers the sub-room spawn it is told about by asking to join it.
        private static void JoinCompetition(OtherPlayer player)
        {
            BaseEvent spawn = player.WaitFor(SFSEvent.OBJECT_MESSAGE, e => IsSubroomOp(e, 1));
            SFSObject join = new SFSObject();
            join.PutByte("0", (byte)PacketId.Subroom);
            join.PutByte("1", 3);
            join.PutText("r", ((ISFSObject)spawn.Params["message"]).GetText("r"));
            player.sfs.Send(new ObjectMessageRequest(join, player.sfs.LastJoinedRoom));
        }

        private static void SendResult(OtherPlayer player, string roomId, SubroomInfoRaceResult result)
        {
            SFSObject message = new SFSObject();
            message.PutByte("0", (byte)PacketId.Subroom);
            message.PutByte("1", 6);
            message.PutText("r", roomId);
            message.PutText("rr", SimpleJSON.JSON.Serialize(result));
            player.sfs.Send(new ObjectMessageRequest(message, player.sfs.LastJoinedRoom));
        }

        private static bool IsSubroomOp(BaseEvent e, byte op)
        {
            ISFSObject message = (ISFSObject)e.Params["message"];
            return message.GetByte("0") == (byte)PacketId.Subroom && message.GetByte("1") == op;
        }

        private static (int, int) Tally(NetGameServerVoteSystem votes)
        {
            int yes, no, none;
            bool? self;
            votes.GetVoteStats(out yes, out no, out none, out self);
            return (yes, no);
        }

        private static SFSObject BanOf(NetworkPlayer target, string host)
        {
            SFSObject vote = new SFSObject();
            vote.PutUtfString("vt", "BAN");
            vote.PutUtfString("vc", ((int)VoteType.Ban).ToString());
            vote.PutUtfString("c", target.PlayerId.ToString());
            vote.PutUtfString("n", target.OriginaNickName);
            vote.PutUtfString("h", host);
            return vote;
        }
    }
}
