using System;
using System.Collections.Generic;
using GameOverlay;
using SimpleJSON;
using UnityEngine;

namespace SyncMultiplayer
{
    // Sub-room competitions inside a room. A player spawns a sub-room (mode, players, start point); the others join
    // it while it waits (SubroomInfo.ROOM_LIVE_TIME); its creator launches it when it is full or, with at least two
    // players (or a one-player room), when the wait is over: the start order is drawn, the cars are placed on the
    // start point's grid and released after the ignition time (5 s, 7 s before a tandem's second run). Each player's
    // run ends at the finish (one lap from the start point), at the race time, or by disqualification; its result
    // goes to the others, and when all are in (or a while after the race time) every participant ranks them
    // (SubroomInfo.TryFinalizeRace) and the HUD shows them. The sub-rooms are kept by every player and synced by
    // PacketId.Subroom packets (op "1"): the creator decides who is in and when it starts. Times travel as seconds
    // relative to sending, so unsynced clocks do not matter; a newcomer gets the list from the master (DataSync).
    public partial class NetGameSubroomsSystem : BaseNetGameSystem
    {
        // a participant's result is waited for this long after the race time
        public const float RESULTS_WAIT = 5f;

        private const string DATA_SYNC_KEY = "subrooms";

        private enum Op : byte
        {
            Spawn = 1,
            Update = 2,
            Join = 3,
            Leave = 4,
            Destroy = 5,
            Result = 6
        }

        private const string K_OP = "1";
        private const string K_ROOM = "r";
        private const string K_INFO = "i";
        private const string K_RESULT = "rr";
        private const string K_ROOMS = "l";

        private NetworkGame m_game;
        private NetGameCollisionManager m_collisions;
        private NetGameMatchMakingSystem m_matchmaking;
        private NetGameSyncPointsSystem m_points;
        private readonly List<SubroomInfo> m_rooms = new List<SubroomInfo>();

        // the local car's run in its room: placed for the launch at m_placedLaunch, released, finished
        private float m_placedLaunch = -1f;
        private bool m_released;
        private bool m_localFinished;

        public List<SubroomInfo> roomInfos
        {
            get { return m_rooms; }
        }

        public event Action<SubroomInfo, SubroomOperation> onSubroomOperation;

        // The local player's room has its final results (ranked in validatedResults).
        public event Action<SubroomInfo> onRoomFinished;

        public SubroomInfo myRoom
        {
            get { return m_game != null && m_game.LocalPlayer != null ? m_game.LocalPlayer.attachedRoom : null; }
        }

        public SubroomInfoRaceResult myLastResult { get; private set; }

        // In a sub-room at all (started false), or in one that has been launched and is not finished (started true).
        public bool IsPlayerInRoom(bool started)
        {
            SubroomInfo room = myRoom;
            if (room == null)
                return false;
            return !started || (room.state >= SubroomState.Init && room.state < SubroomState.Finished && room.launchTime > 0f);
        }

        public override void Attach(NetGameSystemsManager owner)
        {
            base.Attach(owner);
            m_game = owner.host;
            m_collisions = owner.Get<NetGameCollisionManager>();
            m_matchmaking = owner.Get<NetGameMatchMakingSystem>();
            m_points = owner.Get<NetGameSyncPointsSystem>();
            m_game.packetHandler.Subscribe(PacketId.Subroom, Handle);
            owner.Get<DataSyncManager>().Register(DATA_SYNC_KEY, Snapshot, ApplySnapshot);
        }

        public override void OnGameConnect()
        {
            myLastResult = null;
            ClearAll();
        }

        public override void OnReconnect()
        {
            ClearAll();
        }

        public override void OnDisconnect()
        {
            ClearAll();
        }

        public override void DoPlayerLeave(NetworkPlayer player)
        {
            foreach (var room in m_rooms.ToArray())
            {
                if (!room.players.ContainsKey(player.PlayerId) || room.state != SubroomState.Wait)
                    continue;
                if (room.creatorId == player.PlayerId)
                {
                    RemoveRoom(room);
                    continue;
                }
                room.players.Remove(player.PlayerId);
                if (IsMine(room))
                    SendInfo(Op.Update, room);
            }
        }

        #region Public operations

        // A new sub-room of the local player (null when the player is in one already).
        public SubroomInfo SpawnRoom(SubroomSettings settings)
        {
            if (myRoom != null || settings == null || m_game.LocalPlayer.NetworkID == -1)
                return null;
            var room = new SubroomInfo(settings);
            room.state = SubroomState.Wait;
            m_rooms.Add(room);
            m_game.LocalPlayer.attachedRoom = room;
            SendInfo(Op.Spawn, room);
            Raise(room, SubroomOperation.Spawn);
            return room;
        }

        // Asks the creator of a waiting sub-room to let the local player in.
        public void JoinRoom(SubroomInfo room)
        {
            if (room == null || room.state != SubroomState.Wait || myRoom == room)
                return;
            if (room.players.Count >= room.settings.playersCount)
            {
                GUICommonGodVoice.ShowText(LocalizationKeys.network_game_room_full.Localized(), 3f);
                return;
            }
            if (myRoom != null)
                LeaveRoom(myRoom);
            var package = Package(Op.Join, room.id);
            m_game.SendOthers(package, true);
        }

        public void LeveMyRoom(SubroomInfo room)
        {
            LeaveRoom(room);
        }

        public void DestroyMyRoom(SubroomInfo room)
        {
            if (room == null || !IsMine(room))
                return;
            m_game.SendOthers(Package(Op.Destroy, room.id), true);
            RemoveRoom(room);
        }

        // The rating game's server ended the race: the room is left as it is.
        public void ForceRaceEnd()
        {
            SubroomInfo room = myRoom;
            if (room == null)
                return;
            if (IsMine(room))
                m_game.SendOthers(Package(Op.Destroy, room.id), true);
            RemoveRoom(room);
        }

        public void DisqualifyYourself(DisqualifyReason reason)
        {
            SubroomInfo room = myRoom;
            if (!IsPlayerInRoom(true) || !m_released || m_localFinished)
                return;
            room.disqualifyReason = reason;
            FinishLocalRun(room, false);
        }

        // The race state: the local car completed the run's lap.
        public void OnLocalRunCompleted()
        {
            SubroomInfo room = myRoom;
            if (room != null && m_released && !m_localFinished)
                FinishLocalRun(room, false);
        }

        #endregion

        public override void Update()
        {
            float now = Time.unscaledTime;

            foreach (var room in m_rooms.ToArray())
            {
                if (room == myRoom)
                    continue;
                bool waitOver = room.state == SubroomState.Wait && room.GetLiveTime() <= 0f;
                bool raceOver = room.state > SubroomState.Wait && room.launchTime > 0f && now > room.launchTime + room.raceTime + RESULTS_WAIT;
                if (waitOver || raceOver)
                    RemoveRoom(room);
            }

            SubroomInfo mine = myRoom;
            if (mine == null)
                return;

            if (IsMine(mine) && mine.state == SubroomState.Wait)
            {
                UpdateWaitingRoom(mine);
                if (myRoom == null)
                    return;
            }

            if (mine.state < SubroomState.Init || mine.launchTime <= 0f || !mine.positions.Contains(m_game.LocalPlayer.PlayerId))
                return;

            if (m_placedLaunch != mine.launchTime && mine.state != SubroomState.WaitingResults)
                PlaceForRace(mine);
            if (!m_released && now >= mine.launchTime)
                Release(mine);
            if (m_released && !m_localFinished && now >= mine.launchTime + mine.raceTime)
                FinishLocalRun(mine, true);
            if (m_localFinished && (AllResultsIn(mine) || now > mine.launchTime + mine.raceTime + RESULTS_WAIT))
                FinalizeRoom(mine);
        }

        // The creator starts a full room, or when the wait is over one with enough players; an empty one goes.
        private void UpdateWaitingRoom(SubroomInfo room)
        {
            bool full = room.players.Count >= room.settings.playersCount;
            if (full)
            {
                Launch(room);
                return;
            }
            if (room.GetLiveTime() > 0f)
                return;
            if (room.players.Count >= 2)
                Launch(room);
            else
                DestroyMyRoom(room);
        }

        private void Launch(SubroomInfo room)
        {
            if (room.tandemState != TandemState.SecondRace)
                room.raceTime = RaceTimeFor(room.settings.subroomMode);
            room.launchTime = Time.unscaledTime + (room.tandemState == TandemState.SecondRace ? SubroomInfo.ROOM_TANDEM_IGNITION_TIME : SubroomInfo.ROOM_RACE_IGNITION_TIME);
            room.state = SubroomState.Init;
            room.roomResults.Clear();

            var state = raceState;
            GhostPlayer ghost = state != null ? state.ghostPlayer : null;
            GhostRecorder recorder = state != null ? state.ghostRecorder : null;
            // PrepareStartRace is false when a one-player tandem has no saved ghost: it turns to recording one, asked again
            if (ghost == null || recorder == null)
                DrawPositions(room);
            else if (!room.PrepareStartRace(ghost, recorder))
                room.PrepareStartRace(ghost, recorder);
            // the leader is the last of the start order (SubroomInfo: "creator leads" puts the creator last, a ghost
            // lead is the invalid id after the player)
            room.tandemLeadId = room.tandemState != TandemState.None && room.positions.Count > 0 ? room.positions[room.positions.Count - 1] : PlayerId.Invalid;

            SendInfo(Op.Update, room);
            OnLaunched(room);
        }

        // without the race state's ghost parts: every player in, in a random order
        private static void DrawPositions(SubroomInfo room)
        {
            if (room.tandemState == TandemState.SecondRace)
            {
                room.positions.Reverse();
                return;
            }
            room.positions.Clear();
            room.positions.AddRange(room.players.Keys);
            room.positions.Shuffle();
        }

        // Race time of a sub-race: the layout's time limit of the mode.
        private static float RaceTimeFor(SubroomMode mode)
        {
            var data = TrackLayout.Behaviours.TrackLayoutController.instance.GetData();
            float time = mode == SubroomMode.TimeAttack ? data.timeAttackTime : data.driftTime;
            return time > 0f ? time : SubroomInfo.ROOM_LIVE_TIME;
        }

        // Everyone: the launched room's players race in their own collision group.
        private void OnLaunched(SubroomInfo room)
        {
            foreach (var id in room.positions)
            {
                NetworkPlayer player = m_game.FindPlayer(id);
                if (player == null)
                    continue;
                player.attachedRoom = room;
                player.isFinished = false;
                m_collisions.MovePlayerToColliderGroup(room.id, player);
            }
        }

        #region The local run

        private void PlaceForRace(SubroomInfo room)
        {
            NetworkPlayer local = m_game.LocalPlayer;
            m_placedLaunch = room.launchTime;
            m_released = false;
            m_localFinished = false;
            room.disqualifyReason = DisqualifyReason.Unknown;
            room.state = SubroomState.Init;

            foreach (var player in m_game.Players)
                player.isInMyRoom = player.IsLocal || room.positions.Contains(player.PlayerId);

            int index = Mathf.Max(0, room.positions.IndexOf(local.PlayerId));
            local.Restart(room.settings.pointName, index, room.positions.Count == 1, false);
            local.isFinished = false;
            if (PlayerCarControl.instance)
                PlayerCarControl.instance.SetBlockControl(true);

            var state = raceState;
            if (state != null)
                state.HideWaitingPlayersScreen();

            if (IsXDS(room.settings.subroomMode) && UIXDSInfoContext.instance != null && UIXDSInfoContext.instance.controller != null)
            {
                UIXDSInfoContext.instance.PrepareForStart(Mathf.Max(0f, room.launchTime - Time.unscaledTime));
                if (room.tandemState != TandemState.None)
                {
                    NetworkPlayer lead = room.tandemLeadId == local.PlayerId ? null : m_game.FindPlayer(room.tandemLeadId);
                    UIXDSInfoContext.instance.SetupTandemLead(lead != null ? lead.userCar : null);
                }
            }
        }

        private void Release(SubroomInfo room)
        {
            m_released = true;
            room.OnStartRace();
            if (PlayerCarControl.instance)
                PlayerCarControl.instance.SetBlockControl(false);
        }

        // The local run is over (finish, time out, disqualification): its result goes to the others.
        private void FinishLocalRun(SubroomInfo room, bool timedOut)
        {
            m_localFinished = true;
            NetworkPlayer local = m_game.LocalPlayer;
            var state = raceState;
            if (UIXDSInfoContext.instance != null)
            {
                if (UIXDSInfoContext.instance.controller != null && IsXDS(room.settings.subroomMode))
                    UIXDSInfoContext.instance.HoldResult();
                if (state != null)
                    m_points.UpdatePoints();
            }

            SubroomInfoRaceResult result;
            bool lapDone = state != null && state.currentLapTime.HasValue && !timedOut;
            if (room.settings.subroomMode == SubroomMode.TimeAttack && !lapDone)
                result = new SubroomInfoRaceResult(room.raceTime, false, room.disqualifyReason);
            else if (IsXDS(room.settings.subroomMode) && (UIXDSInfoContext.instance == null || UIXDSInfoContext.instance.controller == null))
                result = new SubroomInfoRaceResult(0, false, room.disqualifyReason);
            else
                result = room.CalcRaceResult(room.tandemState == TandemState.SecondRace ? (myLastResult ?? new SubroomInfoRaceResult()) : null);

            myLastResult = result;
            room.roomResults[local.PlayerId] = result;
            room.state = SubroomState.WaitingResults;
            local.isFinished = result.isFinished;
            if (PlayerCarControl.instance)
                PlayerCarControl.instance.SetBlockControl(true);

            if (state != null && state.ghostRecorder != null && state.ghostRecorder.isRecording)
            {
                state.ghostRecorder.Stop();
                if (result.isFinished)
                    state.ghostRecorder.data.Save(m_game.prefs.globals.lastTrackId, SubroomMode.Tandem, room.settings.pointName);
            }

            var package = Package(Op.Result, room.id);
            package.Add(K_RESULT, JSON.Serialize(result));
            m_game.SendOthers(package, true);
        }

        private bool AllResultsIn(SubroomInfo room)
        {
            foreach (var id in room.positions)
            {
                if (id.IsInvalid || room.roomResults.ContainsKey(id))
                    continue;
                if (id == m_game.LocalPlayer.PlayerId || m_game.FindPlayer(id) != null)
                    return false;
            }
            return true;
        }

        private void FinalizeRoom(SubroomInfo room)
        {
            var state = raceState;
            float delay = 0f;
            bool final = state == null || state.ghostPlayer == null
                ? FinalizeWithoutGhost(room)
                : room.TryFinalizeRace(state.ghostPlayer, ref delay);

            if (!final)
            {
                // a tandem's second run: the creator launches it, the others wait for that
                ResetLocalRun();
                if (IsMine(room))
                    Launch(room);
                else
                    room.launchTime = 0f;
                return;
            }

            CountResult(room);
            if (m_game.isMatchmaking)
                m_matchmaking.SEND_RaceRatingFinished(m_game.LocalPlayer);
            if (IsMine(room))
                m_game.SendOthers(Package(Op.Destroy, room.id), true);
            RemoveRoom(room);
            if (onRoomFinished != null)
                onRoomFinished(room);
        }

        // SubroomInfo.TryFinalizeRace without the ghost: a tandem's first run leads to the second one.
        private bool FinalizeWithoutGhost(SubroomInfo room)
        {
            room.state = SubroomState.Finished;
            room.UpdateValidatedResults();
            if (room.tandemState == TandemState.FirstRace && room.roomResults.Count == room.players.Count)
            {
                room.tandemState = TandemState.SecondRace;
                room.state = SubroomState.WaitingStart;
                room.roomResults.Clear();
                return false;
            }
            return true;
        }

        private void CountResult(SubroomInfo room)
        {
            PlayerId local = m_game.LocalPlayer.PlayerId;
            bool win = room.players.Count > 1 && room.validatedResults.Count > 0 && room.validatedResults[0].playerId == local;
            m_game.stats.IncSubroomStat(room.settings.subroomMode, win);
            if (!win)
                return;
            StatsManager.IncStat(StatsManager.EStats.MpWins);
            foreach (var id in room.players.Keys)
            {
                if (id != local && Overlay.instance != null && Overlay.instance.IsFriend(id))
                {
                    StatsManager.IncStat(StatsManager.EStats.MpFriendWins);
                    break;
                }
            }
        }

        #endregion

        #region Rooms

        private void LeaveRoom(SubroomInfo room)
        {
            if (room == null)
                return;
            if (IsMine(room))
            {
                DestroyMyRoom(room);
                return;
            }
            room.players.Remove(m_game.LocalPlayer.PlayerId);
            if (myRoom == room)
                Detach(room);
            m_game.SendOthers(Package(Op.Leave, room.id), true);
            Raise(room, SubroomOperation.Leave);
        }

        private void RemoveRoom(SubroomInfo room)
        {
            if (myRoom == room)
                Detach(room);
            foreach (var player in new List<NetworkPlayer>(room.runtimePlayers))
            {
                player.attachedRoom = null;
                player.isFinished = false;
                m_collisions.MovePlayerToColliderGroup("", player);
            }
            if (m_rooms.Remove(room))
                Raise(room, SubroomOperation.Destroy);
        }

        // The local player is out of the room: back to free ride.
        private void Detach(SubroomInfo room)
        {
            NetworkPlayer local = m_game.LocalPlayer;
            bool placed = m_placedLaunch >= 0f;
            local.attachedRoom = null;
            local.isFinished = false;
            m_collisions.MovePlayerToColliderGroup("", local);
            foreach (var player in m_game.Players)
                player.isInMyRoom = player.IsLocal;
            ResetLocalRun();
            if (!placed)
                return;

            local.FlushMapToDefault();
            var state = raceState;
            if (state != null)
            {
                state.Reset(true);
                if (state.ghostPlayer != null)
                    state.ghostPlayer.ClearPlayers();
                if (state.ghostRecorder != null && state.ghostRecorder.isRecording)
                    state.ghostRecorder.Stop();
            }
            if (PlayerCarControl.instance)
                PlayerCarControl.instance.SetBlockControl(false);
        }

        private void ClearAll()
        {
            foreach (var room in m_rooms.ToArray())
                RemoveRoom(room);
            m_rooms.Clear();
            ResetLocalRun();
        }

        private void ResetLocalRun()
        {
            m_placedLaunch = -1f;
            m_released = false;
            m_localFinished = false;
        }

        private bool IsMine(SubroomInfo room)
        {
            return room.creatorId == m_game.LocalPlayer.PlayerId;
        }

        private SubroomInfo Find(string id)
        {
            return m_rooms.Find(r => r.id == id);
        }

        private void Raise(SubroomInfo room, SubroomOperation operation)
        {
            if (onSubroomOperation != null)
                onSubroomOperation(room, operation);
        }

        private static bool IsXDS(SubroomMode mode)
        {
            return mode == SubroomMode.XDS || mode == SubroomMode.TandemXDS;
        }

        private static SyncNetFreerideRaceModeState raceState
        {
            get { return States.mainCurrent as SyncNetFreerideRaceModeState; }
        }

        #endregion
    }
}
