/*
 * Drives a two-player rating match on top of the subroom and time-sync systems. Once time is in
 * sync, the local player reports ready to the server. Server commands then start a race, deliver
 * race results and deliver the final game result, while a peer Matchmaking packet tells the other
 * player to wait. m_ratingState moves from Loading through FirstRace and SecondRace to Finish, and
 * it decides whether a race-start command makes this client tell its peer to wait or spawn the
 * challenge subroom. Results are shown through the current freeride state's screens, and a
 * disconnect during matchmaking shows the finish screen with no results.
 */
using Sfs2X.Entities.Data;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;

namespace SyncMultiplayer
{
    public class NetGameMatchMakingSystem : BaseNetGameSystem
    {
        /// <summary>
        /// Command names passed to SubscribeOnServerCommand and SendServerCommand.
        /// </summary>
        private class ServerKeys
        {
            public const string ERROR = "e";

            public const string REAL_TIME_DATA = "1";
            public const string CREATE_ROOM = "c";
            public const string PING = "p";
            public const string INVITE = "i";
            public const string NOT_ALLOWED_ENTER = "na";
            public const string START_VOTE = "sv";

            public const string VOTE_FINISHED = "vf";
            public const string GAME_FINISHED = "gf";

            public const string USER_READY_FOR_RACE = "ur";
            public const string RACE_FINISHED = "rf";

            public const string RACE_START = "sr";
        }
        /// <summary>
        /// Keys used inside server command payloads.
        /// </summary>
        private class ServerDataKeys
        {
            public const string USER_ID = "_";
            public const string RECEIVER_ID = "-";

            public const string ROOM_ID = "r";

            public const string VOTE_RESULT = "vr";
            public const string GAME_RESULT = "gr";
            public const string RACE_RESULT = "rr";

            public const string ERROR_MESSAGE = "em";
            public const string ERROR_CMD = "cmd";
        }
        /// <summary>
        /// Per-player race result sent to the server as JSON, with time in milliseconds.
        /// </summary>
        public class RtgRaceResult
        {
            public string steamUserId { get; set; }
            public int driftPoints { get; set; }
            public long time { get; set; }
            //True if player was disqaulified
            public bool disqulified { get; set; }

            public string ToJson()
            {
                return JSON.Serialize(this);
            }
        }
        public class RatingGameInterruptionInfo
        {
            public string message { get; set; }
        }
        public class RtgFinishRaceInfo
        {
            /// <summary>
            /// Player place
            /// </summary>
            public int place { get; set; }
            /// <summary>
            /// Calculated rating increase for place
            /// </summary>
            public int ratingIncrease { get; set; }
            /// <summary>
            /// Value of new player rating
            /// </summary>
            public int overallRating { get; set; }
        }

        //Needed for JSON serializer
        public class RatingGameResult
        {
            public RatingGameFinishState finishState;

            /// <summary>
            /// Maps SUCCESS to Success and any other value to Interrupted. The comparison is
            /// case-insensitive through ToUpper, and reading the property returns the same two
            /// spellings.
            /// </summary>
            public string state
            {
                get
                {
                    switch (finishState)
                    {
                        case RatingGameFinishState.Success:
                            return "SUCCESS";
                        default:
                            return "INTERRUPTED";
                    }
                }
                set
                {
                    string v = value.ToUpper();
                    switch (v)
                    {
                        case "SUCCESS":
                            finishState = RatingGameFinishState.Success;
                            break;
                        default:
                            finishState = RatingGameFinishState.Interrupted;
                            break;
                    }
                }
            }
            /// <summary>
            /// Result per player, keyed by player id
            /// </summary>
            public Dictionary<string, RtgFinishRaceInfo> resultsNullable { get; set; }
            public RatingGameInterruptionInfo errorInfoNullable { get; set; }
        }

        public enum MatchmakingOperation : byte
        {
            WaitRatingRace = 1,
        }

        public enum RatingGameFinishState
        {
            Success,
            Interrupted
        }
        public enum RatingRaceState
        {
            Loading,
            FirstRace,
            SecondRace,
            Finish
        }

        protected RatingRaceState m_ratingState = RatingRaceState.Loading;
        private NetworkGame m_game;
        private NetGameSubroomsSystem m_subrooms;
        private NetGameSyncTimeSystem m_synctime;

        public RatingRaceState ratingState => m_ratingState;
        /// <summary>
        /// True during both SecondRace and Finish, which depends on the order of the enum
        /// declaration.
        /// </summary>
        public bool secondRace => m_ratingState >= RatingRaceState.SecondRace;

        public override void Attach(NetGameSystemsManager owner)
        {
            base.Attach(owner);
            m_game = owner.host;
            m_subrooms = owner.Get<NetGameSubroomsSystem>();
            m_synctime = owner.Get<NetGameSyncTimeSystem>();
            m_game.packetHandler.Subscribe(PacketId.Matchmaking, RECV_MatchmakingPacket);
            m_game.SubscribeOnServerCommand(ServerKeys.RACE_START, RECV_CreateRatingChallenge);
            m_game.SubscribeOnServerCommand(ServerKeys.RACE_FINISHED, RECV_GetRaceChallengeResults);
            m_game.SubscribeOnServerCommand(ServerKeys.GAME_FINISHED, RECV_GetGameChallengeResults);
        }

        public override void OnGameConnect()
        {
            m_ratingState = RatingRaceState.Loading;
        }

        /// <summary>
        /// Runs only during matchmaking. The Loading check makes the ready report a single send per
        /// connection, because OnGameConnect resets the state to Loading.
        /// </summary>
        public override void Update()
        {
            if (!m_game.isMatchmaking)
                return;
            if (m_synctime.inSync && m_ratingState == RatingRaceState.Loading)
            {
                SEND_ReadyForRace(m_game.LocalPlayer);
                m_ratingState = RatingRaceState.FirstRace;
            }
        }

        private void RECV_MatchmakingPacket(NetworkPlayer sender, SmartfoxDataPackage data)
        {
            GameLog.Print(AlertLevel.Warning, "Matchmaking", "RECV_MatchmakingPacket: " + data.Data.ToJson());
            // The operation byte is read from key "1", the same key that SEND_WaitRatingRace
            // writes.
            MatchmakingOperation op = (MatchmakingOperation)data.Data.GetByte("1");
            if (op == MatchmakingOperation.WaitRatingRace)
            {
                RECV_WaitRatingRace(sender, data);
                return;
            }

            GameLog.Print(AlertLevel.Warning, "Matchmaking", "RECV_MatchmakingPacket> Unknown packet");
        }
        private void SEND_WaitRatingRace(NetworkPlayer receiver)
        {
            GameLog.Print(default(AlertLevel), "Matchmaking", "SEND_WaitRatingRace myRoom is null = " + (m_subrooms.myRoom == null));
            // Marks the receiver as being in the local player's room before sending.
            // SEND_RaceRatingFinished later counts a receiver outside the room as disqualified.
            receiver.isInMyRoom = true;
            var d = new SmartfoxDataPackage(PacketId.Matchmaking);
            d.Add("1", (byte)MatchmakingOperation.WaitRatingRace);
            m_game.SendOthers(d, true, new int[] { receiver.NetworkID });
        }
        private void RECV_WaitRatingRace(NetworkPlayer sender, SmartfoxDataPackage data)
        {
            GameLog.Print(AlertLevel.Notify, "Matchmaking", "RECV_WaitRatingRace: " + sender.PlayerId);
            // Switching to SecondRace lets a later SEND_ReadyForSecondRace report ready again.
            if (NetworkController.InstanceGame.isMatchmaking)
            {
                m_ratingState = RatingRaceState.SecondRace;
                SyncNetFreerideRaceModeState state = States.mainCurrent as SyncNetFreerideRaceModeState;
                if (state != null) state.ShowWaitingRaceScreen();
            }
        }

        //Used to start the match
        private void SEND_ReadyForRace(NetworkPlayer receiver)
        {
            // Nothing is added to the package, so the server sees only the USER_READY_FOR_RACE
            // command. receiver is used only in the log line.
            var d = new SmartfoxDataPackage(PacketId.KeepAlive);
            m_game.SendServerCommand(ServerKeys.USER_READY_FOR_RACE, d.Data);
            GameLog.Print(AlertLevel.Notify, "Matchmaking", "SEND_ReadyForRace " + receiver.FilteredNickName);
        }

        //Used to start second match
        public void SEND_ReadyForSecondRace()
        {
            GameLog.Print(AlertLevel.Notify, "Matchmaking", "SEND_ReadyForSecondRace: " + m_ratingState);
            // Does nothing unless the state is SecondRace.
            if (m_ratingState == RatingRaceState.SecondRace)
            {
                SEND_ReadyForRace(m_game.LocalPlayer);
            }
        }

        public void SEND_RaceRatingFinished(NetworkPlayer receiver)
        {
            GameLog.Print(AlertLevel.Notify, "Matchmaking", $"Send race result to {receiver.FilteredNickName} {m_subrooms.myLastResult.asString} {m_subrooms.myLastResult.disqualifyReason}");

            GameLog.Print(AlertLevel.Notify, "Matchmaking", "SEND_RaceRatingFinished");

            // A receiver counts as disqualified if it has not finished or is not in the local
            // room. raceTime in seconds is turned into whole milliseconds, so 83.5 becomes 83500.
            // Convert.ToUInt32 rounds to the nearest value and throws OverflowException when the
            // result is negative or too large.
            var r = new RtgRaceResult
            {
                disqulified = !receiver.isFinished || !receiver.isInMyRoom,
                driftPoints = receiver.points.driftPoints,
                time = System.Convert.ToUInt32(receiver.points.raceTime * 1000),
                steamUserId = receiver.PlayerId.ToString()
            };
            GameLog.Print(AlertLevel.Notify, "Matchmaking", r.ToJson());

            // The payload holds the JSON result under rr, the track id under 2 and the serialized
            // last subroom result under 3.
            var d = new SmartfoxDataPackage(PacketId.KeepAlive);
            d.Add(ServerDataKeys.RACE_RESULT, r.ToJson());
            d.Add("2", m_game.lastRoomOptions.TrackID);
            d.Add("3", JSON.Serialize(m_subrooms.myLastResult));
            m_game.SendServerCommand(ServerKeys.RACE_FINISHED, d.Data);
        }

        /// <summary>
        /// Returns null when the scene has no ConfigurationManager.
        /// </summary>
        public string[] GetPoints()
        {
            ConfigurationManager nm = Object.FindObjectOfType<ConfigurationManager>();
            if (!nm)
                return null;
            return nm.GetAllNetworkNodes().ToArray();
        }

        /// <summary>
        /// Only the master client spawns the race, and only during matchmaking. Points whose
        /// lowercased name starts with drift or small, or whose name starts with clipping as
        /// written, are preferred. If none match, any point may be picked at random.
        /// </summary>
        public void SpawnRatingRace()
        {
            if (m_game.LocalPlayer.IsMasterClient && m_game.isMatchmaking)
            {
                List<string> drps = new List<string>();
                string[] valid = GetPoints();
                foreach (var itr in valid)
                {
                    if (itr.ToLower().StartsWith("drift") || itr.ToLower().StartsWith("small") || itr.StartsWith("clipping"))
                        drps.Add(itr);
                }

                if (drps.Count == 0)
                    drps.AddRange(valid);

                string name;
                name = drps[Random.Range(0, drps.Count)];
                // Spawns a two-player Challenge subroom at the chosen point, then moves to
                // SecondRace and hides the waiting screen.
                m_subrooms.SpawnRoom(new SubroomSettings()
                {
                    playersCount = 2,
                    pointName = name,
                    subroomMode = SubroomMode.Challenge
                });
                if (NetworkController.InstanceGame.isMatchmaking)
                {
                    m_ratingState = RatingRaceState.SecondRace;
                    SyncNetFreerideRaceModeState state = States.mainCurrent as SyncNetFreerideRaceModeState;
                    if (state != null) state.HideWaitingPlayersScreen();
                }
            }
        }
        /// <summary>
        /// Needs at least two players. The peer is whichever of the first two players is not local.
        /// In FirstRace this client tells the peer to wait and shows its own waiting screen. In any
        /// other state it calls SpawnRatingRace, which acts only on the master client.
        /// </summary>
        private void RECV_CreateRatingChallenge(ISFSObject data)
        {
            GameLog.Print(default(AlertLevel), "Matchmaking", "RECV_CreateRatingChallenge master" + m_game.LocalPlayer.IsMasterClient + "; matchmaking: " + m_game.isMatchmaking + "; players: " + m_game.Players.Count);
            if (m_game.isMatchmaking && m_game.Players.Count > 1)
            {
                NetworkPlayer receiver;
                if (m_game.Players[0].NetworkID == m_game.LocalPlayer.NetworkID)
                    receiver = m_game.Players[1];
                else
                    receiver = m_game.Players[0];
                if (m_ratingState == RatingRaceState.FirstRace)
                {
                    SEND_WaitRatingRace(receiver);
                    if (NetworkController.InstanceGame.isMatchmaking)
                    {
                        m_ratingState = RatingRaceState.SecondRace;
                        SyncNetFreerideRaceModeState state = States.mainCurrent as SyncNetFreerideRaceModeState;
                        if (state != null) state.ShowWaitingRaceScreen();
                    }
                }
                else
                {
                    SpawnRatingRace();
                }
            }
        }

        /// <summary>
        /// Parses the per-player results under rr, shows them and ends the current subroom race.
        /// The state is set to SecondRace, which lets SEND_ReadyForSecondRace report ready again.
        /// </summary>
        private void RECV_GetRaceChallengeResults(ISFSObject data)
        {
            GameLog.Print(AlertLevel.Notify, "Matchmaking", "RECV_GetRaceChallengeResults");
            if (!m_game.isMatchmaking)
                return;
            List<RtgRaceResult> results = JSON.Parse<List<RtgRaceResult>>(data.GetUtfString(ServerDataKeys.RACE_RESULT));
            if (NetworkController.InstanceGame.isMatchmaking)
            {
                m_ratingState = RatingRaceState.SecondRace;
                SyncNetFreerideRaceModeState state = States.mainCurrent as SyncNetFreerideRaceModeState;
                if (state != null) state.ShowFinishRatingScreen(results);
            }
            m_subrooms.ForceRaceEnd();
        }
        /// <summary>
        /// Sets Finish, parses the overall RatingGameResult under gr, shows it on the finish
        /// screen, then ends the current subroom race.
        /// </summary>
        private void RECV_GetGameChallengeResults(ISFSObject data)
        {
            GameLog.Print(AlertLevel.Notify, "Matchmaking", "RECV_GetGameChallengeResults");
            if (!m_game.isMatchmaking)
                return;
            m_ratingState = RatingRaceState.Finish;

            RatingGameResult result = JSON.Parse<RatingGameResult>(data.GetUtfString(ServerDataKeys.GAME_RESULT));
            GameLog.Print(AlertLevel.Notify, "Matchmaking", data.GetUtfString(ServerDataKeys.GAME_RESULT));

            if (NetworkController.InstanceGame.isMatchmaking)
            {
                SyncNetFreerideRaceModeState state = States.mainCurrent as SyncNetFreerideRaceModeState;
                if (state != null) state.ShowRatingFinishScreen(result);
                m_ratingState = RatingRaceState.Finish;
            }

            m_subrooms.ForceRaceEnd();
        }

        /// <summary>
        /// During matchmaking, a null result list goes to the finish screen and the state becomes
        /// Finish before the base disconnect handling runs.
        /// </summary>
        public override void OnDisconnect()
        {
            if (NetworkController.InstanceGame.isMatchmaking)
            {
                SyncNetFreerideRaceModeState state = States.mainCurrent as SyncNetFreerideRaceModeState;
                if (state != null) state.ShowFinishRatingScreen(null);
                m_ratingState = RatingRaceState.Finish;
            }
            base.OnDisconnect();
        }
    }
}
