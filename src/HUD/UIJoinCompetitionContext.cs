/*
 * Lists the joinable competition rooms and keeps the list in step with the rooms controller.
 * Activation fills the list with rooms in the Wait state and subscribes to subroom operations so
 * newly spawned rooms are appended. Each frame drops rooms that have moved past Wait or run out of
 * live time and refreshes the rest. Confirming the selection joins that room and hides the menu;
 * deactivation undoes the subscription, the input block, the hints and the list.
 */
using Binding;
using Binding.Base;
using SyncMultiplayer;
using System;
using UnityEngine;

namespace HUD
{
    [RaycastBlocker]
    public class UIJoinCompetitionContext : BaseBindingBehaviourTarget
    {
        private ListProperty m_roomsList = new ListProperty();
        private UIRaceNetworkModeContext m_raceContext;

        private void Awake()
        {
            // Subscribed once in Awake rather than per activation, so the click handler is not
            // attached again on each open.
            m_roomsList.OnClick += OnCkickRoomItem;
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            if (m_raceContext == null)
                m_raceContext = owner.Get<UIRaceNetworkModeContext>();


            UIRaceHintsContext.ShowHints(owner, new[] { new ActionHintData
                                                {
                                                    hint = LocalizationKeys.nav_hint_goto_back.Localized(),
                                                    type = GameInput.ActionType.NavCancelBtnB,
                                                    action = NavCancelBtnB
                                                },
                                                new ActionHintData
                                                {
                                                    hint = LocalizationKeys.nav_hint_select.Localized(),
                                                    type = GameInput.ActionType.NavSelectBtnA,
                                                    action = NavSelectBtnA
                                                }});

            FillRoomList();
            m_raceContext.SetBlockPlayerController(true);
            // Paired with the unsubscribe in OnDeactivate, so each open adds exactly one handler.
            m_raceContext.roomsController.onSubroomOperation += onSubroomOperation;
        }

        private void onSubroomOperation(SubroomInfo roomInfo, SubroomOperation operation)
        {
            if(operation == SubroomOperation.Spawn)
            {
                // Spawned rooms are added without the Wait check FillRoomList applies; Update
                // removes them later if their state is past Wait.
                m_roomsList.Add(new JoinRoomItem(roomInfo, m_raceContext.subroomModeIcons));
                // When the new room is the only entry it is selected, so the list is not left
                // without a selection.
                if (m_roomsList.count == 1)
                    m_roomsList.Selection(0, true);
            }
        }

        protected override void OnDeactivate()
        {
            m_raceContext.roomsController.onSubroomOperation -= onSubroomOperation;
            m_raceContext.SetBlockPlayerController(false);
            owner.Hide<UIRaceHintsContext>();
            m_roomsList.Clear();
            base.OnDeactivate();
        }

        protected override bool OnEscape()
        {
            return true;
        }

        public override bool IsTopOrBottomContext(BaseContext context) => context is UIRaceHintsContext;

        private void FillRoomList()
        {
            m_roomsList.Clear();
            foreach(var item in m_raceContext.roomsController.roomInfos)
            {
                // Only rooms still waiting for players are listed.
                if(item.state == SubroomState.Wait)
                    m_roomsList.Add(new JoinRoomItem(item, m_raceContext.subroomModeIcons));
            }

            m_roomsList.Selection(0, true);
        }

        private void NavSelectBtnA()
        {
            // The cast gives null when nothing suitable is selected; the menu then just hides
            // without joining.
            var item = m_roomsList.GetSelected() as JoinRoomItem;
            if (item != null)
            {
                m_raceContext.roomsController.JoinRoom(item.roomInfo);
            }
            Hide();
        }
        private void NavCancelBtnB()
        {
            Hide();
        }

        [GameHotkey(GameInput.ActionType.NavLeft)]
        private void NavLeft() => m_roomsList.Selection(m_roomsList.GetSelectedIndex() - 2, true);

        [GameHotkey(GameInput.ActionType.NavRight)]
        private void NavRight() => m_roomsList.Selection(m_roomsList.GetSelectedIndex() + 2, true);

        [GameHotkey(GameInput.ActionType.NavUp)]
        private void NavUp() => m_roomsList.Selection(m_roomsList.GetSelectedIndex() - 1, true);
        [GameHotkey(GameInput.ActionType.NavDown)]
        private void NavDown() => m_roomsList.Selection(m_roomsList.GetSelectedIndex() + 1, true);

        public void RemoveRoomById(string id)
        {
            // Calls while the menu is closed are ignored.
            if (!isActive)
                return;

            int index = m_roomsList.IndexOf<JoinRoomItem>(x => x.roomInfo.id == id);
            if (index >= 0)
                m_roomsList.RemoveAt(index);
        }

        private void OnCkickRoomItem(BaseListElementData obj)
        {
            // A click on an unselected room selects it; a click on the room already selected
            // confirms it like the A button.
            if (!obj.selected)
                m_roomsList.Selection(obj, true);
            else
                NavSelectBtnA();
        }

        private void Update()
        {
            for(int i = 0; i < m_roomsList.count; i++)
            {
                var item = m_roomsList[i] as JoinRoomItem;
                // Any state above Wait, or zero remaining live time, removes the row. The index is
                // stepped back so the row that moved into slot i is checked too.
                if(item.roomInfo.state > SubroomState.Wait || item.roomInfo.GetLiveTime() == 0)
                {
                    m_roomsList.RemoveAt(i--);
                }
                else
                    item.Refresh();
            }
        }
    }

    /// <summary>
    /// One list row for a SubroomInfo. Init sets the fields that do not change, while Refresh
    /// updates player count, timer, fill and status each time it is called.
    /// </summary>
    public class JoinRoomItem : Binding.BaseListElementData
    {
        public SubroomInfo roomInfo { get; private set; }

        private ColorProperty m_color = new ColorProperty(Color.red);
        private SpriteProperty m_icon = new SpriteProperty();

        private StringProperty m_name = new StringProperty();
        private StringProperty m_mode = new StringProperty();
        private StringProperty m_track = new StringProperty();

        private StringProperty m_count = new StringProperty();
        private IntProperty m_time = new IntProperty();
        private StringProperty m_status = new StringProperty();

        private FloatProperty m_timeFill = new FloatProperty();
        /// <summary>
        /// Empty row that UIPlayersWaitingContext creates up front and fills later with Init.
        /// </summary>
        public JoinRoomItem()
        {
            
        }

        public JoinRoomItem(SubroomInfo roomInfo, UnityEngine.U2D.SpriteAtlas atlas)
        {
            Init(roomInfo, atlas);
        }

        public void Init(SubroomInfo roomInfo, UnityEngine.U2D.SpriteAtlas atlas)
        {
            m_color.value = UIRaceNetworkModeContext.subroomColor[roomInfo.settings.subroomMode];
            m_icon.value = atlas.GetSprite(roomInfo.settings.subroomMode.ToString().ToLower());
            // OnTimerTick runs on changes of m_time, which Refresh sets to the rounded live time.
            m_time.OnValueChanged += OnTimerTick;

            this.roomInfo = roomInfo;
            m_mode.value = LocalizationKeys.network_room_mode_.AddLocalized(roomInfo.settings.subroomMode.ToString().ToLower());
            m_track.value = roomInfo.settings.pointName;

            var player = roomInfo != null ? NetworkController.InstanceGame.FindPlayer(roomInfo.creatorId) : null;
            if (player != null)
                m_name.value = LocalizationKeys.network_room_creator.LocalizedFormat(player.FilteredNickNameWithPlatformIcon);
            else
                m_name.value = "Player was not found";
        }

        public void Refresh()
        {
            m_count.value = $"{roomInfo.players.Count}/{roomInfo.settings.playersCount}";
            float time = roomInfo.GetLiveTime();
            // Fraction of the live time left. For example, 15 of a 60-second bound gives 0.25.
            m_timeFill.value = time / roomInfo.GetLiveTimeBound();
            m_time.value = Mathf.RoundToInt(time);
            m_status.value = LocalizationKeys.network_room_state_.AddLocalized(roomInfo.state.ToString().ToLower());
        }

        private void OnTimerTick()
        {
            int time = m_time.value;
            // Ticks for every value from 5 down and at 30, 20 and 10, giving ticks at 30, 20, 10,
            // 5, 4, 3, 2, 1 and 0.
            if(time <= 5 || (time <= 30 && time % 10 == 0))
                SoundController.Play2DUISound(SoundSample.MPTimerTick);
        }
    }
}
