using System.Collections.Generic;
using Binding;
using GameInput;
using SyncMultiplayer;
using UnityEngine;
using UnityEngine.U2D;

namespace HUD
{
    // The HUD of a multiplayer room (the race mode context of RaceMode.NetworkFreeride). In free ride it shows the
    // lap time, the drift points and wrong way; while the player's sub-room is started, the view of its mode
    // (SubroomView: race timer, points or time attack, pair points) and the standings of its players. It opens the
    // room's screens: the waiting screen of the player's sub-room, the competition and vote screens of the buttons
    // panel, the players list (RaceStats), and the results of a finished competition.
    public class UIRaceNetworkModeContext : UIRaceModeContext
    {
        public static readonly Dictionary<SubroomMode, Color> subroomColor = new Dictionary<SubroomMode, Color>
        {
            { SubroomMode.Challenge, new Color(1f, 0.6f, 0.1f) },
            { SubroomMode.TimeAttack, new Color(0.2f, 0.6f, 1f) },
            { SubroomMode.XDS, new Color(0.9f, 0.2f, 0.2f) },
            { SubroomMode.TandemXDS, new Color(0.8f, 0.2f, 0.8f) },
            { SubroomMode.Tandem, new Color(0.55f, 0.3f, 0.95f) },
            { SubroomMode.ClippingDuel, new Color(0.25f, 0.85f, 0.35f) },
            { SubroomMode.ShowTrack, Color.white }
        };

        [SerializeField]
        private SpriteAtlas m_subroomModeIcons;

        [SerializeField]
        private UIMultiplayerButtonsPanel m_buttonsPanel;

        private readonly StringProperty m_lapTime = new StringProperty();
        private readonly StringProperty m_penaltyTime = new StringProperty();
        private readonly BoolProperty m_isPenaltyGrowing = new BoolProperty();
        private readonly IntProperty m_playersCount = new IntProperty();

        // the started sub-room of the player
        private readonly BoolProperty m_inSubroom = new BoolProperty();
        private readonly StringProperty m_subroomMode = new StringProperty();
        private readonly ColorProperty m_subroomColor = new ColorProperty();
        private readonly ListProperty m_roomPlayers = new ListProperty();

        // the two players of a pair mode (tandem, XDS): leader left
        private readonly StringProperty m_leftName = new StringProperty();
        private readonly StringProperty m_leftPoints = new StringProperty();
        private readonly StringProperty m_rightName = new StringProperty();
        private readonly StringProperty m_rightPoints = new StringProperty();

        private SubroomView m_view;
        private float m_viewLaunch;
        private SubroomInfo m_waitingShownFor;
        private NetGameSubroomsSystem m_subscribed;
        private int m_blockCount;

        public SpriteAtlas subroomModeIcons
        {
            get { return m_subroomModeIcons; }
        }

        public SyncNetFreerideRaceModeState raceState { get; private set; }

        public NetGameSubroomsSystem roomsController
        {
            get
            {
                NetworkGame game = NetworkController.InstanceGame;
                return game != null && game.systems ? game.systems.Get<NetGameSubroomsSystem>() : null;
            }
        }

        protected override void OnActivate()
        {
            raceState = States.mainCurrent as SyncNetFreerideRaceModeState;
            base.OnActivate();
            m_blockCount = 0;
            InitXDS();

            m_subscribed = roomsController;
            if (m_subscribed != null)
                m_subscribed.onRoomFinished += OnRoomFinished;
        }

        protected override void OnDeactivate()
        {
            if (m_subscribed != null)
                m_subscribed.onRoomFinished -= OnRoomFinished;
            m_subscribed = null;
            DestroyView();
            base.OnDeactivate();
        }

        // The car's XDS judge for XDS sub-races (its panel is a child of this HUD).
        private void InitXDS()
        {
            if (m_userCar == null)
                return;
            UIXDSInfoContext info = GetComponentInChildren<UIXDSInfoContext>(true);
            if (info == null)
                return;
            DriftControllerXDS judge = m_userCar.GetComponent<DriftControllerXDS>();
            if (judge == null)
                judge = m_userCar.gameObject.AddComponent<DriftControllerXDS>();
            if (info.controller != judge)
                info.Init(judge);
        }

        protected override void Update()
        {
            base.Update();
            if (raceState == null)
                return;

            NetGameSubroomsSystem rooms = roomsController;
            SubroomInfo room = rooms != null ? rooms.myRoom : null;
            ShowWaitingScreen(room);
            UpdateView(room);

            if (m_view != null)
            {
                m_view.Update();
                UpdateStandings(m_view.subroom);
            }
            else
            {
                SetTimer(raceState.currentLapTime);
                RefreshDriftPointAction();
                UpdateWrongWay();
            }

            NetworkGame game = NetworkController.InstanceGame;
            m_playersCount.value = game != null ? game.Players.Count : 0;
        }

        // The waiting screen when the player gets into a waiting sub-room (not in rating games, which start alone).
        private void ShowWaitingScreen(SubroomInfo room)
        {
            if (room == null || room.state != SubroomState.Wait || room == m_waitingShownFor)
                return;
            m_waitingShownFor = room;
            NetworkGame game = NetworkController.InstanceGame;
            if (game != null && !game.isMatchmaking && !owner.IsActive<UIPlayersWaitingContext>())
                UIPlayersWaitingContext.Show(owner, room);
        }

        private void UpdateView(SubroomInfo room)
        {
            bool started = room != null && room.launchTime > 0f && room.state >= SubroomState.Init && room.state < SubroomState.Finished
                && room.positions.Contains(NetworkController.InstanceGame.LocalPlayer.PlayerId);
            if (!started)
            {
                DestroyView();
                return;
            }
            if (m_view != null && m_view.subroom == room && m_viewLaunch == room.launchTime)
                return;

            DestroyView();
            m_view = SubroomView.Create(this, room);
            m_viewLaunch = room.launchTime;
            m_inSubroom.value = true;
            m_subroomMode.value = LocalizationKeys.network_room_mode_.AddLocalized(room.settings.subroomMode.ToString().ToLower());
            m_subroomColor.value = subroomColor[room.settings.subroomMode];
            m_roomPlayers.Clear();
            foreach (var id in room.positions)
            {
                if (!id.IsInvalid)
                    m_roomPlayers.Add(new PlayerInRoomItem(m_roomPlayers.count + 1));
            }
        }

        private void DestroyView()
        {
            if (m_view == null)
                return;
            m_view.Destroy();
            m_view = null;
            m_inSubroom.value = false;
            m_roomPlayers.Clear();
        }

        // The players of the sub-room in their order: a time attack by time, the others by points; finished runs by
        // their result.
        private void UpdateStandings(SubroomInfo room)
        {
            NetworkGame game = NetworkController.InstanceGame;
            var rows = new List<KeyValuePair<GameOverlay.PlayerId, float>>();
            bool byTime = room.settings.subroomMode == SubroomMode.TimeAttack;
            foreach (var id in room.positions)
            {
                if (id.IsInvalid)
                    continue;
                SubroomInfoRaceResult result;
                NetworkPlayer player = game.FindPlayer(id);
                float key;
                if (room.roomResults.TryGetValue(id, out result))
                    key = result.isFinished ? (byTime ? result.time : -result.points) : float.MaxValue;
                else if (player != null)
                    key = byTime ? float.MaxValue / 2f - player.points.raceProgress : -player.points.driftPoints;
                else
                    key = float.MaxValue;
                rows.Add(new KeyValuePair<GameOverlay.PlayerId, float>(id, key));
            }
            rows.Sort((a, b) => a.Value.CompareTo(b.Value));

            for (int i = 0; i < rows.Count && i < m_roomPlayers.count; i++)
            {
                GameOverlay.PlayerId id = rows[i].Key;
                NetworkPlayer player = game.FindPlayer(id);
                SubroomInfoRaceResult result;
                bool finished = room.roomResults.TryGetValue(id, out result);
                string text = finished ? result.asString : LiveResult(room, player);
                int progress = finished ? 100 : player != null ? player.points.raceProgress : 0;
                var item = m_roomPlayers.GetByIndex<PlayerInRoomItem>(i);
                item.Fill(id, room.GetFilteredNickName(id), text, progress, id == game.LocalPlayer.PlayerId, finished && !result.isFinished);
            }
        }

        private static string LiveResult(SubroomInfo room, NetworkPlayer player)
        {
            if (player == null)
                return string.Empty;
            if (room.settings.subroomMode == SubroomMode.TimeAttack)
                return UIUtils.TimeToMSMString(player.points.raceTime);
            return PointsText(room, player.points.driftPoints);
        }

        private static string PointsText(SubroomInfo room, int points)
        {
            SubroomMode mode = room.settings.subroomMode;
            return mode == SubroomMode.XDS || mode == SubroomMode.TandemXDS
                ? DriftControllerXDS.ConvertScoresToResultString(points)
                : points.ToString();
        }

        #region Readouts the sub-room views drive

        public void RefreshDriftPointAction()
        {
            SetDriftPoints(raceState.currentDriftPoints);
            RefreshDriftPointAction(raceState.currentDriftPoints);
        }

        public void RefreshTimeAttack()
        {
            m_lapTime.value = UIUtils.TimeToMSMString(raceState.currentLapTime);
            float? penalty = raceState.currentPenaltyTime;
            m_penaltyTime.value = penalty.HasValue && penalty.Value > 0f ? "+" + UIUtils.TimeToMSMString(penalty) : string.Empty;
            m_isPenaltyGrowing.value = raceState.isPenaltyGrowing;
        }

        public void RefreshPairPlayersPoints()
        {
            if (m_view == null)
                return;
            SubroomInfo room = m_view.subroom;
            var pair = new List<GameOverlay.PlayerId>();
            foreach (var id in room.positions)
            {
                if (pair.Count < 2)
                    pair.Add(id);
            }
            if (room.tandemState != TandemState.None && pair.IndexOf(room.tandemLeadId) > 0)
                pair.Reverse();
            FillPair(room, pair.Count > 0 ? pair[0] : GameOverlay.PlayerId.Invalid, m_leftName, m_leftPoints);
            FillPair(room, pair.Count > 1 ? pair[1] : GameOverlay.PlayerId.Invalid, m_rightName, m_rightPoints);
        }

        private static void FillPair(SubroomInfo room, GameOverlay.PlayerId id, StringProperty name, StringProperty points)
        {
            NetworkPlayer player = id.IsInvalid ? null : NetworkController.InstanceGame.FindPlayer(id);
            SubroomInfoRaceResult result;
            name.value = player != null ? player.FilteredNickNameWithPlatformIcon : room.GetFilteredNickName(id) ?? string.Empty;
            if (room.roomResults.TryGetValue(id, out result))
                points.value = result.asString;
            else
                points.value = player != null ? PointsText(room, player.points.driftPoints) : string.Empty;
        }

        #endregion

        #region Room screens and controls

        // Menus over the HUD block the car while any is open.
        public void SetBlockPlayerController(bool block)
        {
            m_blockCount = Mathf.Max(0, m_blockCount + (block ? 1 : -1));
            if (PlayerCarControl.instance)
                PlayerCarControl.instance.SetBlockControl(m_blockCount > 0);
        }

        public void ShowUIHUDMultiplayerButtonsPanel(bool show)
        {
            if (m_buttonsPanel)
                m_buttonsPanel.gameObject.SetActive(show);
        }

        public void ToggleButtonsPanel()
        {
            if (m_buttonsPanel)
                m_buttonsPanel.Toggle();
        }

        public void SpawnRoom(SubroomSettings settings)
        {
            NetGameSubroomsSystem rooms = roomsController;
            SubroomInfo room = rooms != null ? rooms.SpawnRoom(settings) : null;
            if (room == null)
                return;
            m_waitingShownFor = room;
            UIPlayersWaitingContext.Show(owner, room);
        }

        public void ShowCreateCompetition()
        {
            NetGameSubroomsSystem rooms = roomsController;
            if (rooms == null)
                return;
            if (rooms.IsPlayerInRoom(false))
            {
                if (rooms.myRoom.state == SubroomState.Wait)
                    UIPlayersWaitingContext.Show(owner, rooms.myRoom);
                return;
            }
            owner.Push<UICreateCompetitionContext>();
        }

        public void ShowJoinCompetition()
        {
            if (roomsController != null && !roomsController.IsPlayerInRoom(true))
                owner.Push<UIJoinCompetitionContext>();
        }

        public void ShowVote()
        {
            NetworkGame game = NetworkController.InstanceGame;
            if (game == null || game.lastRoomOptions == null)
                return;
            if ((game.lastRoomOptions.RoomSettings & NetworkRoomListItem.RoomSettingFlags.VOTE_ALLOWED) > 0)
                owner.Push<UIVoteContext>();
        }

        [GameHotkey(ActionType.RaceStats)]
        public void ShowRaceStats()
        {
            if (!owner.IsActive<UIRaceStatsContext>())
                owner.Push<UIRaceStatsContext>();
        }

        private void OnRoomFinished(SubroomInfo room)
        {
            NetworkGame game = NetworkController.InstanceGame;
            if (game == null || game.isMatchmaking || !isActive)
                return;

            int results = room.validatedResults.Count;
            foreach (var kv in room.roomResults)
            {
                if (room.validatedResults.Find(r => r.playerId == kv.Key) == null)
                    results++;
            }

            SubroomMode mode = room.settings.subroomMode;
            if ((mode == SubroomMode.XDS || mode == SubroomMode.TandemXDS) && results == 2)
                owner.Push<UIXDSPostCombatNetworkContext>().Fill(room);
            else
                owner.Push<UIPostCombatNetworkContext>().Fill(room);
        }

        #endregion
    }
}
