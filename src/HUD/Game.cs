/*
 * Drives the in-race HUD for networked multiplayer. SubroomView and its subclasses refresh a
 * shared UIRaceNetworkModeContext once per frame, and each race mode gets its own set of refresh
 * calls. UIVoteContext runs the vote screen. It moves between picking a category, picking a
 * candidate from a list, and following a running vote reported by the server vote system.
 * UIWatchPlayerContext lets the local player spectate other cars and hands the camera back when
 * closed. UIXDSPostCombatNetworkContext merges a two-player subroom result into side-by-side
 * bindings, and ClipZoneBindingsItem mirrors one clipping zone's state into bindable state and
 * colour values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PelvaLix.Gameplay;
using Binding;
using Binding.Base;
using GameOverlay;
using DG.Tweening;
using SimpleJSON;

namespace HUD
{
    /// <summary>
    /// Per-subroom HUD driver. The end time is fixed once at construction, and every Update derives
    /// the countdown from it and pushes it to the race context.
    /// </summary>
    public class SubroomView
    {
        /// <summary>
        /// Absolute end of the race on the Time.unscaledTime clock: launchTime + raceTime, so
        /// launchTime 100 and raceTime 180 give 280.
        /// </summary>
        private float m_endRaceTime;

        //CONTROL
        public static SubroomView Create(UIRaceNetworkModeContext context, SyncMultiplayer.SubroomInfo subroom)
        {
            // Chooses the view class from the subroom mode. Each subclass differs only in which
            // context refresh calls its Update makes.
            switch (subroom.settings.subroomMode)
            {
                case SyncMultiplayer.SubroomMode.TimeAttack:
                    return new TimeAttackView(context, subroom);
                case SyncMultiplayer.SubroomMode.Tandem:
                    return new TandemView(context, subroom);
                case SyncMultiplayer.SubroomMode.TandemXDS:
                    return new TandemXDSView(context, subroom);
                case SyncMultiplayer.SubroomMode.XDS:
                    return new XDSView(context, subroom);
                case SyncMultiplayer.SubroomMode.ClippingDuel:
                    return new ClippingDuelView(context, subroom);
                case SyncMultiplayer.SubroomMode.Challenge:
                    return new ChallengeView(context, subroom);
                // Modes with no dedicated view still get a countdown through the base Update, but
                // no other HUD refresh.
                default:
                    return new SubroomView(context, subroom);

            }
        }

        /// <summary>
        /// Protected, so views come from Create or from subclass constructors. It stores both
        /// references before any subclass constructor body runs, so subclasses can already touch
        /// context.
        /// </summary>
        protected SubroomView(UIRaceNetworkModeContext context, SyncMultiplayer.SubroomInfo subroom)
        {
            this.context = context;
            this.subroom = subroom;
            m_endRaceTime = subroom.launchTime + subroom.raceTime;
            // The drift-point action widget is optional; when present it is cleared so a new
            // subroom does not show leftover values.
            if(context.raceDpAction)
                context.raceDpAction.ResetAll();
        }

        public SyncMultiplayer.SubroomInfo subroom { get; private set; }
        public UIRaceNetworkModeContext context { get; private set; }
        /// <summary>
        /// Seconds left until m_endRaceTime. It is larger than raceTime before launch and goes
        /// negative once the race time has passed.
        /// </summary>
        public float timer { get { return m_endRaceTime - Time.unscaledTime; } }

        public virtual void Destroy() { }
        public virtual void Update() {
            // Clamps the pre-launch countdown. With end time 280 and raceTime 180, at time 90
            // timer is 190, so 180 is shown; at time 300 timer is -20 and is passed on unclamped.
            if (timer > subroom.raceTime) //Для проверки старта в distant mode
                context.SetTimer(subroom.raceTime);
            else
                context.SetTimer(timer);
        }
    }

    /// <summary>
    /// Time attack refreshes the timer, the time-attack panel and the wrong-way indicator each
    /// frame.
    /// </summary>
    public class TimeAttackView : SubroomView
    {
        public TimeAttackView(UIRaceNetworkModeContext context, SyncMultiplayer.SubroomInfo subroom) : base(context, subroom)
        {
        }

        public override void Update()
        {
            base.Update();
            context.RefreshTimeAttack();
            context.UpdateWrongWay();
        }
    }

    /// <summary>
    /// Clipping duel refreshes the timer, the wrong-way indicator and the drift-point action
    /// display.
    /// </summary>
    public class ClippingDuelView : SubroomView
    {
        public ClippingDuelView(UIRaceNetworkModeContext context, SyncMultiplayer.SubroomInfo subroom) : base(context, subroom)
        {
        }

        public override void Update()
        {
            base.Update();
            context.UpdateWrongWay();
            context.RefreshDriftPointAction();
        }
    }
    
    /// <summary>
    /// Challenge runs the same per-frame refreshes as ClippingDuelView.
    /// </summary>
    public class ChallengeView : SubroomView
    {
        public ChallengeView(UIRaceNetworkModeContext context, SyncMultiplayer.SubroomInfo subroom) : base(context, subroom)
        {
        }

        public override void Update()
        {
            base.Update();
            context.UpdateWrongWay();
            context.RefreshDriftPointAction();
        }
    }

    public class XDSView : SubroomView
    {
        public XDSView(UIRaceNetworkModeContext context, SyncMultiplayer.SubroomInfo subroom) : base(context, subroom)
        {
            // Wrong-way is switched off once here, and Update never calls UpdateWrongWay, so it
            // stays off for this subroom.
            context.wrongWay = false;
        }

        public override void Update()
        {
            base.Update();
            context.RefreshPairPlayersPoints();
        }
    }

    public class TandemView : SubroomView
    {
        public TandemView(UIRaceNetworkModeContext context, SyncMultiplayer.SubroomInfo subroom) : base(context, subroom)
        {
        }

        public override void Update()
        {
            base.Update();
            context.UpdateWrongWay();

            // Copies the live drift score from the race state into the HUD every frame, before the
            // pair-points panel is refreshed.
            context.SetDriftPoints(context.raceState.currentDriftPoints);

            context.RefreshPairPlayersPoints();
        }
    }

    public class TandemXDSView : SubroomView
    {
        public TandemXDSView(UIRaceNetworkModeContext context, SyncMultiplayer.SubroomInfo subroom) : base(context, subroom)
        {
            // As in XDSView, the wrong-way flag is cleared once and never updated again in this
            // mode.
            context.wrongWay = false;
        }

        public override void Update()
        {
            base.Update();
            context.RefreshPairPlayersPoints();
        }
    }

    /// <summary>
    /// Vote screen with three modes: Category (initial picker), List (kick, ban or map candidates
    /// in m_list) and Vote (a running vote with counts and timer). Update keeps the mode in step
    /// with the server vote system.
    /// </summary>
    [RaycastBlocker(true)]
    public class UIVoteContext : BaseBindingBehaviourTarget
    {
        /// <summary>
        /// Injected data model, read only when building the map list.
        /// </summary>
        [DI.Dependency]
        DB.BaseModel m_model;

        /// <summary>
        /// Rows per column of the candidate grid. Left and right move the selection by this many
        /// items, so index 5 goes to 1 on Left and to 9 on Right.
        /// </summary>
        private const int ROWS = 4;

        private UIRaceNetworkModeContext m_raceContext;

        /// <summary>
        /// One list shared by the kick, ban and map candidates. It is cleared on activation, on
        /// deactivation and before every refill.
        /// </summary>
        private ListProperty m_list = new ListProperty();
        private IntProperty m_mode = new IntProperty();
        FloatProperty m_voteTime = new FloatProperty();
        FloatProperty m_voteTimeFill = new FloatProperty();
        StringProperty m_voteText = new StringProperty();
        StringProperty m_voteMapName = new StringProperty();

        /// <summary>
        /// Looked up on first activation and kept afterwards. Every handler below assumes it has
        /// been set.
        /// </summary>
        SyncMultiplayer.NetGameServerVoteSystem m_votesController;

        /// <summary>
        /// Every assignment rebuilds the action hints, because the hint set depends on the mode.
        /// </summary>
        Mode voteMode { get { return (Mode)m_mode.value; } set { m_mode.value = (int)value; ShowHints(); } }

        private void Awake()
        {
            // Subscribed once for the component's lifetime, unlike the vote events, which are
            // bound only while active.
            m_list.OnClick += OnClickItem;
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // The controller and race context are resolved lazily here, before the mode is chosen,
            // because the mode check below reads the current vote.
            if (m_votesController == null)
                m_votesController = SyncMultiplayer.NetworkController.InstanceGame.systems.Get<SyncMultiplayer.NetGameServerVoteSystem>();

            if (m_raceContext == null)
                m_raceContext = owner.Get<UIRaceNetworkModeContext>();

            if (m_votesController.currentVote != null)
            {
                // A vote already in progress sends the screen straight to Vote. The cached target
                // name is cleared so UpdateVoteInfo resolves it again.
                voteMode = Mode.Vote;
                m_voteMapName.value = string.Empty;
            }
            else
                voteMode = Mode.Category;


            // Player driving is blocked for as long as the screen is open. OnDeactivate lifts the
            // block.
            m_raceContext.SetBlockPlayerController(true);

            m_list.Clear();
            ShowHints();

            // Paired with the unsubscribes in OnDeactivate. Without them, every reactivation would
            // add another handler.
            m_votesController.onVoteFinished += Hide;
            m_votesController.onVoteStart += OnVoteStart;
        }

        protected override void OnDeactivate()
        {
            // Teardown mirrors OnActivate: it drops the event handlers, unblocks driving, hides
            // the hint bar and empties the list.
            m_votesController.onVoteFinished -= Hide;
            m_votesController.onVoteStart -= OnVoteStart;
            m_raceContext.SetBlockPlayerController(false);
            owner.Hide<UIRaceHintsContext>();
            m_list.Clear();
            base.OnDeactivate();
        }

        protected override bool OnEscape()
        {
            return true;
        }

        /// <summary>
        /// Both arguments are ignored. Any vote start moves the screen to Vote and clears the
        /// cached target name, unless it is already in Vote.
        /// </summary>
        private void OnVoteStart(SyncMultiplayer.VoteType voteType, string user)
        {
            if (voteMode != Mode.Vote)
            {
                voteMode = Mode.Vote;
                m_voteMapName.value = string.Empty;
            }
        }

        /// <summary>
        /// Builds the hint bar. Back is always present; Vote mode adds Yes and No, and any other
        /// mode adds Select.
        /// </summary>
        private void ShowHints()
        {
            List<ActionHintData> hints = new List<ActionHintData>();

            hints.Add(new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = NavCancelBtnB });

            if (voteMode == Mode.Vote)
            {
                // The cast gives null for votes that do not target a player, and also when no
                // controller is set. In those cases Yes and No are shown.
                SyncMultiplayer.IServerVotePlayer kickVote = m_votesController?.currentVote as SyncMultiplayer.IServerVotePlayer;
                // A player who is the target of a vote gets no Yes or No hints, only Back.
                if (kickVote == null || kickVote.targetId != SyncMultiplayer.NetworkController.InstanceGame.LocalPlayer.PlayerId)
                {
                    hints.Add(new ActionHintData { hint = LocalizationKeys.Yes.Localized(), type = GameInput.ActionType.NavSelectBtnA, action = NavSelectBtnA });
                    hints.Add(new ActionHintData { hint = LocalizationKeys.No.Localized(), type = GameInput.ActionType.NavAdditional0BtnX, action = NavAdditional0BtnX });
                }
            }
            else
            {
                hints.Add(new ActionHintData { hint = LocalizationKeys.nav_hint_select.Localized(), type = GameInput.ActionType.NavSelectBtnA, action = NavSelectBtnA });
            }

            UIRaceHintsContext.ShowHints(owner, hints);
        }

        public void FillPlayersKick()
        {
            // The player count includes the local player, who is never a candidate. With two
            // players there would be just one other person, so the vote is refused with a message.
            if (SyncMultiplayer.NetworkController.InstanceGame.Players.Count <= 2)
            {
                GUICommonGodVoice.ShowText(LocalizationKeys.vote_few_players.Localized(), 5);
                return;
            }

            FillPlayersList(SyncMultiplayer.VoteType.Kick);
        }

        public void FillPlayersBan()
        {
            if (SyncMultiplayer.NetworkController.InstanceGame.Players.Count <= 2)
            {
                GUICommonGodVoice.ShowText(LocalizationKeys.vote_few_players.Localized(), 5);
                return;
            }

            FillPlayersList(SyncMultiplayer.VoteType.Ban);
        }

        /// <summary>
        /// Lists every non-local player. Each item shows the decorated nickname, keeps the original
        /// nickname as the vote target and the PlayerId as the id, and the first item is
        /// preselected.
        /// </summary>
        private void FillPlayersList(SyncMultiplayer.VoteType voteType)
        {
            m_list.Clear();

            foreach (var p in SyncMultiplayer.NetworkController.InstanceGame.Players)
                if (!p.IsLocal)
                    m_list.Add(new VoteListItem(p.FilteredNickNameWithPlatformIcon, p.OriginaNickName, voteType, p.PlayerId));

            m_list.Selection(0);
            voteMode = Mode.List;
        }

        /// <summary>
        /// Lists tracks that are enabled, not hidden, not DLC, not the last track played and whose
        /// configuration is "default" in any letter case. Items show the localized name but keep
        /// the raw name as the target.
        /// </summary>
        public void FillMapList()
        {
            m_list.Clear();

            var maps = m_model.QueryAll<DB.Meta.Track>();
            var globals = DI.DependencyInjector.Resolve<GamePrefs>();
            foreach (var m in maps)
            {
                if (m.enabled && !m.hidden && m.dlcCode == DLCCode.NONE && globals.globals.lastTrackId != m.id && m.configuration.ToLower() == "default")
                    m_list.Add(new VoteListItem(LocalizationService.Localize(m.name), m.name, SyncMultiplayer.VoteType.Map, m.id));
            }

            m_list.Selection(0);
            voteMode = Mode.List;
        }

        /// <summary>
        /// The A button depends on the mode. In List it starts a vote for the selection, in Vote it
        /// casts Yes, and in Category it submits the selected category entry.
        /// </summary>
        private void NavSelectBtnA()
        {
            if (voteMode == Mode.List)
            {
                var selected = m_list.GetSelected() as VoteListItem;
                if (selected != null)
                {
                    // The vote payload carries the item id as text (a PlayerId or a track id) and
                    // the target string under "name".
                    var data = new Dictionary<string, string>()
                    {
                        { "id", selected.id.ToString() },
                        { "name", selected.target }
                    };

                    m_votesController.StartVote(selected.voteType, data);
                    // The name is cleared and the mode switched right away, so the screen shows
                    // the new vote without waiting for the start event.
                    m_voteMapName.value = string.Empty;
                    voteMode = Mode.Vote;
                }
            }
            else if (voteMode == Mode.Vote)
            {
                if (m_votesController.currentVote != null)
                    m_votesController.SetVote(true);
            }
            else if (voteMode == Mode.Category)
            {
                SubmitCurrentSelected();
            }
        }

        /// <summary>
        /// Casts No whenever a vote exists, whatever the mode. The hint for it is only shown in
        /// Vote mode.
        /// </summary>
        private void NavAdditional0BtnX()
        {
            if (m_votesController.currentVote != null)
                m_votesController.SetVote(false);
        }

        void Update()
        {
            // Keeps the mode in step with the server. A vote that appears forces Vote, and a vote
            // that ends drops back to Category even if the user was browsing.
            if (m_votesController.currentVote != null && voteMode != Mode.Vote)
                voteMode = Mode.Vote;
            else if (voteMode == Mode.Vote && m_votesController.currentVote == null)
                voteMode = Mode.Category;

            if (voteMode == Mode.Vote)
                UpdateVoteInfo();
        }

        /// <summary>
        /// Refreshes the title, counts, countdown and target name for the current vote. It does
        /// nothing when there is no vote.
        /// </summary>
        public void UpdateVoteInfo()
        {
            var currentVote = m_votesController.currentVote;
            if (currentVote != null)
            {//Update Info

                m_votesController.GetVoteStats(out int yesVotes, out int noVotes, out int totalVotes, out bool? curUserVoted);
                // The local user's choice shows in green: yes when curUserVoted is true, no when
                // it is false. Both stay white while it is null.
                string yesStr = ChatTools.WrapColor(yesVotes.ToString(), curUserVoted.HasValue && curUserVoted.Value ? Color.green : Color.white);
                string noStr = ChatTools.WrapColor(noVotes.ToString(), curUserVoted.HasValue && !curUserVoted.Value ? Color.green : Color.white);
                m_voteText.value = currentVote.GetTitle() + " (" + yesStr + " : " + noStr + ")";

                // Fixed 60-second window, truncated to whole seconds. With voteStarted 100 and now
                // 115.4, 44.6 becomes 44 and the fill is 44/60, about 0.73. After expiry Max holds
                // it at 0.
                m_voteTime.value = Mathf.Max(0, (int)(m_votesController.voteStarted + 60f - Time.unscaledTime));
                m_voteTimeFill.value = m_voteTime.value / 60f;

                // The target name is resolved once per vote and cached in m_voteMapName. An empty
                // result, such as a player who left, is retried on the next frame.
                if (string.IsNullOrEmpty(m_voteMapName.value))
                {
                    string title = currentVote.GetTarget();
                    // For player votes the target is looked up as a player; map votes carry a
                    // track name to localize.
                    if (currentVote.voteType != SyncMultiplayer.VoteType.Map)
                    {
                        var player = SyncMultiplayer.NetworkController.InstanceGame.FindPlayer(title);
                        title = player != null ? player.FilteredNickNameWithPlatformIcon : string.Empty;
                    }
                    else
                        title = LocalizationService.Localize(title);

                    m_voteMapName.value = title;
                }
            }
        }

        /// <summary>
        /// Back steps out of List to Category. From Category or Vote it closes the screen.
        /// </summary>
        private void NavCancelBtnB()
        {
            switch (voteMode)
            {
                case Mode.Category:
                case Mode.Vote:
                    Hide();
                    break;
                case Mode.List:
                    voteMode = Mode.Category;
                    break;
            }
        }

        public override bool IsAllowNavigation()
        {
            return true;
        }

        public override bool IsTopOrBottomContext(BaseContext context) => context is UIRaceHintsContext;
        
        /// <summary>
        /// In List mode arrows move through the candidate grid; in the other modes navigation is
        /// left to the base class.
        /// </summary>
        public override void SelectionMove(NavigateDirection direction)
        {
            if (voteMode == Mode.List)
            {
                switch (direction)
                {
                    case NavigateDirection.Left: NavLeft(); break;
                    case NavigateDirection.Right: NavRight(); break;
                    case NavigateDirection.Up: NavUp(); break;
                    case NavigateDirection.Down: NavDown(); break;
                }
            }
            else
            {
                base.SelectionMove(direction);
            }
        }

        private void NavLeft()
        {
            m_list.Selection(m_list.GetSelectedIndex() - ROWS);
        }

        private void NavRight()
        {
            m_list.Selection(m_list.GetSelectedIndex() + ROWS);
        }

        private void NavUp()
        {
            m_list.Selection(m_list.GetSelectedIndex() - 1);
        }

        private void NavDown()
        {
            m_list.Selection(m_list.GetSelectedIndex() + 1);
        }

        /// <summary>
        /// A first click on an item only selects it. A click on the item that is already selected
        /// confirms it, as the A button does.
        /// </summary>
        private void OnClickItem(BaseListElementData obj)
        {
            if (!obj.selected)
            {
                m_list.Selection(obj);
            }
            else
            {
                NavSelectBtnA();
            }
        }

        enum Mode
        {
            Category,
            List,
            Vote
        }

        /// <summary>
        /// Candidate entry. m_name is the bound display text, target is sent as the vote "name",
        /// and id is sent as the vote "id".
        /// </summary>
        private class VoteListItem : BaseListElementData
        {
            public string target;

            public object id { get; private set; }
            public SyncMultiplayer.VoteType voteType { get; private set; }

            private StringProperty m_name = new StringProperty();

            public VoteListItem(string text, string target, SyncMultiplayer.VoteType voteType, object id)
            {
                this.id = id;
                this.voteType = voteType;
                m_name.value = text;
                this.target = target;
            }
        }
    }

    /// <summary>
    /// Spectator screen. While it is active, local control is blocked, the multiplayer buttons are
    /// hidden, and the camera follows m_target. Any camera switch to a different car closes it.
    /// </summary>
    [GameHotkeyBlocker(true)]
    public class UIWatchPlayerContext : BaseBindingBehaviourTarget
    {
        /// <summary>
        /// Car currently watched. WatchPlayer sets it, and OnSwitchCarHandler compares against it.
        /// </summary>
        private RaceCar m_target;

        private StringProperty m_title = new StringProperty();

        private RaceStatsPlayersContainer m_raceStatsPlayers;

        protected override void OnActivate()
        {
            base.OnActivate();

            // The multiplayer buttons are hidden here and shown again at the very end of
            // OnDeactivate.
            ShowMultiplayerButtonsPanel(false);

            var control = PlayerCarControl.instance;
            var raceCameraSwitch = CameraSwitch.instance;

            // Subscribed before any target is set. WatchPlayer has to assign m_target first, or
            // its own SetCar call would close the screen through this handler.
            raceCameraSwitch.onSwitchCar += OnSwitchCarHandler;

            // Only when a local car controller exists: its input is blocked and the camera view is
            // re-announced for that car.
            if (control)
            {
                control.SetBlockControl(true);
                raceCameraSwitch.InformChangeCameraView(control.car.carX, true, false);
            }
        }

        protected override void OnDeactivate()
        {
            m_title.value = string.Empty;
            owner.Hide<UIRaceHintsContext>();

            var control = PlayerCarControl.instance;
            var raceCameraSwitch = CameraSwitch.instance;

            raceCameraSwitch.onSwitchCar -= OnSwitchCarHandler;

            // Turns the watched car's UI name back on before the camera returns to the local car.
            if (m_target)
            {
                m_target.SetVisibleUIName(true);
                raceCameraSwitch.InformChangeCameraView(m_target.carX, true, false);
            }

            // Unblocks the local car and points the camera back at it.
            if (control)
            {
                control.SetBlockControl(false);
                raceCameraSwitch.SetCar(control.car, true);
            }

            base.OnDeactivate();

            ShowMultiplayerButtonsPanel(true);
        }

        /// <summary>
        /// Supplies the player list used for next and previous cycling. Without it, ShowNextCar and
        /// ShowPrevCar get no target.
        /// </summary>
        public void SetPlayersListData(RaceStatsPlayersContainer raceStatsPlayers)
        {
            m_raceStatsPlayers = raceStatsPlayers;
        }

        public void WatchPlayer(RaceCar target, string nickName)
        {
            // Assigned before SetCar so OnSwitchCarHandler sees a match and does not hide. A null
            // target leaves the title and camera unchanged, but the exit hint is still shown.
            m_target = target;
            if (m_target)
            {
                // The title is the nickname with NGUI colour tags turned into rich text, then " |
                // " and the car's name.
                m_title.value = UIUtils.ConvertNGUIColorToRich(nickName) + " | " + target.metaInfo.name;
                CameraSwitch.instance.SetCar(target, true);
            }

            UIRaceHintsContext.ShowHints(owner, new ActionHintData[] { new ActionHintData { hint = LocalizationKeys.nav_hint_exit_watch_mode.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = NavCancelBtnB } });
        }

        protected override bool OnEscape()
        {
            return true;
        }

        /// <summary>
        /// Acts only when the race network context exists and is active.
        /// </summary>
        private void ShowMultiplayerButtonsPanel(bool show)
        {
            UIRaceNetworkModeContext raceModeManager = owner.Get<UIRaceNetworkModeContext>();
            if (raceModeManager != null && raceModeManager.isActiveAndEnabled)
            {
                raceModeManager.ShowUIHUDMultiplayerButtonsPanel(show);
            }
        }

        /// <summary>
        /// Skips cars that are missing or inactive, and never watches the local player's own car.
        /// </summary>
        private void SetAndWatchTarget(UIRaceStatsContext.PlayerStatsItem item)
        {
            RaceCar target = item.player.userCar;
            if (target != null && target.gameObject.activeSelf)
            {
                if (item.player.IsLocal)
                    return;

                WatchPlayer(target, item.player.FilteredNickName);
            }
        }

        /// <summary>
        /// A camera switch to the same car is ignored. A switch to any other car, including one
        /// made from outside, closes spectating.
        /// </summary>
        private void OnSwitchCarHandler(RaceCar target)
        {
            if (m_target != target)
            {
                Hide();
            }
        }

        private void NavCancelBtnB()
        {
            Hide();
        }

        [GameHotkey(GameInput.ActionType.RaceStats)]
        public void ShowStatsPanel()
        {
            owner.Push<UIRaceStatsContext>();
        }

        [GameHotkey(GameInput.ActionType.NavRight)]
        public void ShowNextCar()
        {
            // The bool passed to GetNextTarget is true for the next car (NavRight) and false for
            // the previous one (ShowPrevCar, NavLeft).
            UIRaceStatsContext.PlayerStatsItem target = m_raceStatsPlayers?.GetNextTarget(true);
            SetAndWatchTarget(target);
        }

        [GameHotkey(GameInput.ActionType.NavLeft)]
        public void ShowPrevCar()
        {
            UIRaceStatsContext.PlayerStatsItem target = m_raceStatsPlayers?.GetNextTarget(false);
            SetAndWatchTarget(target);
        }

        /// <summary>
        /// Keeps the local controller's camera-switch logic running on the physics step while
        /// spectating.
        /// </summary>
        private void FixedUpdate()
        {
            if (PlayerCarControl.instance)
                PlayerCarControl.instance.FixedUpdateCameraSwitch();
        }

        void Update()
        {
            // While the stats panel is open, the player container is not refreshed from here.
            UIRaceStatsContext uiRaceStats = owner.Get<UIRaceStatsContext>();
            if (uiRaceStats != null && uiRaceStats.isActiveAndEnabled)
                return;

            m_raceStatsPlayers?.Update();
        }

    }

    /// <summary>
    /// Post-race screen for a two-player XDS subroom. Fill merges the results, parses per-sector
    /// details and binds the left and right columns. Driving is blocked while it is shown.
    /// </summary>
    [GameHotkeyBlocker(true)]
    public class UIXDSPostCombatNetworkContext : BaseBindingBehaviourTarget
    {
        public TextureProperty leftAvatar = new TextureProperty();
        public TextureProperty rightAvatar = new TextureProperty();
        public StringProperty leftName = new StringProperty();
        public StringProperty rightName = new StringProperty();

        public StringProperty disqStr = new StringProperty();

        public ListProperty leftSectors = new ListProperty();
        public ListProperty rightSectors = new ListProperty();

        public StringProperty leftTotal = new StringProperty();
        public StringProperty leftTotalLeader = new StringProperty();
        public StringProperty leftTotalSecond = new StringProperty();
        public StringProperty rightTotal = new StringProperty();
        public StringProperty rightTotalLeader = new StringProperty();
        public StringProperty rightTotalSecond = new StringProperty();

        /// <summary>
        /// Assigned in the inspector or, failing that, found among the children in Awake.
        /// </summary>
        [SerializeField]
        private UIRaceHintsContext m_hints;

        private void Awake()
        {
            if (m_hints == null)
                m_hints = GetComponentInChildren<UIRaceHintsContext>();
        }

        /// <summary>
        /// Sets a single exit hint bound to Close.
        /// </summary>
        private void Start()
        {
            if (m_hints)
            {
                m_hints.Clear();
                m_hints.AddElement(LocalizationKeys.nav_hint_exit.Localized(), GameInput.ActionType.NavCancelBtnB, Close);
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Brought to the front first, then local car control is blocked until OnDeactivate.
            BringForwardByDepth();
            if (PlayerCarControl.instance)
                PlayerCarControl.instance.SetBlockControl(true);
        }

        protected override void OnDeactivate()
        {
            if (PlayerCarControl.instance)
                PlayerCarControl.instance.SetBlockControl(false);

            base.OnDeactivate();
        }

        protected override bool OnEscape()
        {
            return true;
        }

        public void Close()
        {
            Hide();
        }

        /// <summary>
        /// One clipping zone marker: 1 means active, and any other value inactive.
        /// </summary>
        private class ClipingZoneItem : BaseListElementData
        {
            public BoolProperty active = new BoolProperty();

            public ClipingZoneItem(int active)
            {
                this.active.value = active == 1;
            }
        }

        /// <summary>
        /// One sector row with the leader's and chaser's points and its zone markers.
        /// </summary>
        private class SectorReultItem : BaseListElementData
        {
            public StringProperty pointsLeader = new StringProperty();
            public StringProperty sectorName = new StringProperty();
            public StringProperty pointsChaser = new StringProperty();
            public ListProperty zones = new ListProperty();

            public SectorReultItem(string name, string leader, string chaser, ICollection<int> zones)
            {
                this.sectorName.value = name;
                this.pointsLeader.value = leader;
                this.pointsChaser.value = chaser;

                FillZones(zones);
            }

            public void FillZones(ICollection<int> zones)
            {
                foreach (var z in zones)
                {
                    this.zones.Add(new ClipingZoneItem(z));
                }
            }
        }

        /// <summary>
        /// Validated results come first. Raw room results are added only for players not already
        /// present, so a validated entry wins. Exactly two results are required; otherwise an error
        /// is logged and the screen closes.
        /// </summary>
        public void Fill(SyncMultiplayer.SubroomInfo info)
        {
            var results = new List<SyncMultiplayer.ValidatedRoomResult>(info.validatedResults);
            foreach (var roomResult in info.roomResults)
            {
                bool findPlayer = false;
                foreach (var result in results)
                {
                    if (result.playerId == roomResult.Key)
                    {
                        findPlayer = true;
                        break;
                    }
                }
                if (!findPlayer)
                    results.Add(new SyncMultiplayer.ValidatedRoomResult(roomResult.Key, roomResult.Value));
            }

            if (results.Count != 2)
            {
                GameLog.Print(AlertLevel.Error, "Multiplayer", "UIXDSPostCombat results.Count != 2", null);
                Hide();
                return;
            }

            // Left and right follow list order, so the validated results take the left side first.
            var leftRes = results[0];
            var rightRes = results[1];

            // Details are JSON under the "rd" key of each detailed result. A missing or empty
            // entry gives an empty string to parse.
            var leftDetails = SimpleJSON.JSON.Parse<SyncMultiplayer.SubroomInfoRaceResult.XDSResultDatails>(GetString(leftRes.result.detailedResult, "rd", string.Empty));
            var rightDetails = SimpleJSON.JSON.Parse<SyncMultiplayer.SubroomInfoRaceResult.XDSResultDatails>(GetString(rightRes.result.detailedResult, "rd", string.Empty));

            // If the two players report different sector counts, both lists are emptied, so no
            // sector rows are shown rather than misaligned ones.
            if (leftDetails.s.Count != rightDetails.s.Count)
            {
                leftDetails.s.Clear();
                rightDetails.s.Clear();
            }

            FilterResultNickname(leftName, leftRes, info);
            ResolveAvatar(leftAvatar, leftRes.playerId);
            FillSectors(leftSectors, leftDetails);
            leftTotalLeader.value = ValidResultStr(leftDetails.tl);
            leftTotalSecond.value = ValidResultStr(leftDetails.tc);
            leftTotal.value = leftRes.result.asString;

            FilterResultNickname(rightName, rightRes, info);
            // Only the right-hand result's disqualification is shown. Unknown means none;
            // otherwise the reason's enum name, lowercased, is appended to the xds_rsn_
            // localization key.
            disqStr.value = rightRes.result.disqualifyReason == SyncMultiplayer.DisqualifyReason.Unknown ? string.Empty : LocalizationKeys.xds_rsn_.AddLocalized(rightRes.result.disqualifyReason.ToString().ToLower());
            ResolveAvatar(rightAvatar, rightRes.playerId);
            FillSectors(rightSectors, rightDetails);
            rightTotalLeader.value = ValidResultStr(rightDetails.tl);
            rightTotalSecond.value = ValidResultStr(rightDetails.tc);
            rightTotal.value = rightRes.result.asString;
        }

        /// <summary>
        /// Prefers the live player's decorated nickname. For a player no longer in the session it
        /// falls back to the nickname stored in the subroom plus a platform icon tag.
        /// </summary>
        private void FilterResultNickname(StringProperty stringProperty, SyncMultiplayer.ValidatedRoomResult roomResult, SyncMultiplayer.SubroomInfo info)
        {
            SyncMultiplayer.NetworkPlayer player = SyncMultiplayer.NetworkController.InstanceGame.FindPlayer(roomResult.playerId);
            if (player != null)
            {
                stringProperty.value = player.FilteredNickNameWithPlatformIcon;
                return;
            }
            stringProperty.value = info.GetFilteredNickName(roomResult.playerId) + UIUtils.GetPlatfomIconTagIfNeed(roomResult.playerId.platform);
        }

        /// <summary>
        /// Rows are labelled from S0. A sector with b == 1 is a blank row with empty points.
        /// Otherwise the leader and chaser points default to "0.00" when empty, and the zone
        /// markers are always added.
        /// </summary>
        private void FillSectors(ListProperty list, SyncMultiplayer.SubroomInfoRaceResult.XDSResultDatails datails)
        {
            list.Clear();

            for (int i = 0; i < datails.s.Count; ++i)
            {
                var s = datails.s[i];
                if (s.b == 1)
                {
                    list.Add(new SectorReultItem(string.Format("S{0} BLANK", i), string.Empty, string.Empty, s.z));
                }
                else
                {
                    list.Add(new SectorReultItem(string.Format("S{0}", i), ValidResultStr(s.l), ValidResultStr(s.c), s.z));
                }
            }
        }

        /// <summary>
        /// The local player's avatar is set at once. Other avatars are requested asynchronously,
        /// and the callback writes the texture into the property whenever it arrives.
        /// </summary>
        private void ResolveAvatar(TextureProperty prop, PlayerId playerId)
        {
            if (playerId == SyncMultiplayer.NetworkController.InstanceGame.LocalPlayer.PlayerId)
            {
                prop.value = GameManager.GetMainPlayerAvatarNotNull();
                return;
            }

            GameOverlay.Overlay.instance.RequestUserAvatarAndName(playerId, (id, name, texture) => { prop.value = texture; }, GameOverlay.AvatarSize.Normal);
        }

#region Utils
        /// <summary>
        /// Empty or null point strings display as "0.00".
        /// </summary>
        private static string ValidResultStr(string str)
        {
            return string.IsNullOrEmpty(str) ? "0.00" : str;
        }

        /// <summary>
        /// A missing key and an empty value both fall back to def.
        /// </summary>
        private string GetString(Dictionary<string, string> data, string key, string def)
        {
            if (!data.TryGetValue(key, out var res) || res == "")
                res = def;

            return res;
        }

        #endregion
    }

    /// <summary>
    /// Bindable clipping-zone indicator. Built from a bool it only sets a fixed colour. Built from
    /// a zone it follows that zone's state through repeated Update calls.
    /// </summary>
    public class ClipZoneBindingsItem : BaseBindingBehaviourTarget
    {
        public IntProperty state = new IntProperty();
        public Property<Color> color = new Property<Color>(default(Color));
        
        /// <summary>
        /// True only during the Update call that first observes the zone entering Failed, and
        /// cleared at the start of the next call.
        /// </summary>
        public bool failedInCurrentFrame;

        private PelvaLix.Gameplay.ClippingZone.BaseClipping m_host;
        private PelvaLix.Gameplay.ClippingZone.BaseClipping.State m_oldState;

        /// <summary>
        /// Static form: green for true, red for false. state keeps its initial value.
        /// </summary>
        public ClipZoneBindingsItem(bool state)
        {
            ApplyState(state);
        }

        public ClipZoneBindingsItem(PelvaLix.Gameplay.ClippingZone.BaseClipping host)
        {
            m_host = host;
            // Starts one step past the zone's current state so the first comparison in Update
            // differs and the bindings are filled right away.
            m_oldState = m_host.state + 1;
            Update();
        }

        public void Update()
        {
            failedInCurrentFrame = false;
            // Bindings change only when the zone's state changes, so steady states cost one
            // comparison per call.
            if (m_oldState != m_host.state)
            {
                m_oldState = m_host.state;
                // None maps to 0 and white. Activated maps to 1 and green. Every other state,
                // Failed included, maps to -1 and red.
                if (m_host.state == PelvaLix.Gameplay.ClippingZone.BaseClipping.State.None)
                {
                    state.value = 0;
                    color.value = Color.white;
                }
                else
                {
                    state.value = (m_host.state == PelvaLix.Gameplay.ClippingZone.BaseClipping.State.Activated ? 1 : -1);
                    ApplyState(state.value == 1);
                }
                if (m_host.state == PelvaLix.Gameplay.ClippingZone.BaseClipping.State.Failed)
                    failedInCurrentFrame = true;
            }
        }

        private void ApplyState(bool state)
        {
            color.value = state ? Color.green : Color.red;
        }

    }
}
