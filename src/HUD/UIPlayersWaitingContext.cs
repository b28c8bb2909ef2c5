/*
 * Shows the waiting screen for a room the local player created or joined, built on a JoinRoomItem.
 * Show pushes the context and calls Init, which notes whether the local player is the creator and
 * fills the room row. Each frame the row is refreshed, and the screen hides once the room is gone,
 * out of live time or in the Init state or later. Backing out hides the screen and either destroys
 * the room, for its creator, or leaves it.
 */
using Binding;
using Binding.Base;
using SyncMultiplayer;
using System;
using UnityEngine;

namespace HUD
{
    [RaycastBlocker]
    public class UIPlayersWaitingContext : BaseBindingBehaviourTarget
    {
        private JoinRoomItem m_roomItem = new JoinRoomItem();

        private UIRaceHintsContext m_hintsPanel;
        private UIRaceNetworkModeContext m_raceContext;

        private bool m_isLocalCreator;

        private void Awake()
        {
            m_hintsPanel = GetComponentInChildren<UIRaceHintsContext>();
        }

        private void Start()
        {
            // The exit hint is added once, to the hints panel that is a child of this object.
            m_hintsPanel.AddElement(LocalizationKeys.Exit.Localized(), GameInput.ActionType.NavCancelBtnB, NavCancelBtnB);
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            if (m_raceContext == null)
                m_raceContext = owner.Get<UIRaceNetworkModeContext>();

            // Drift angles are disabled while waiting and turned back on in OnDeactivate.
            m_raceContext.driftAngles.enabled = false;
        }

        public void Init(SubroomInfo subroomInfo)
        {
            var player = subroomInfo != null ? NetworkController.InstanceGame.FindPlayer(subroomInfo.creatorId) : null;
            m_isLocalCreator = player != null ? player.IsLocal : false;
            // Init reads m_raceContext, so it has to run after OnActivate has set it.
            m_roomItem.Init(subroomInfo, m_raceContext.subroomModeIcons);
        }

        protected override void OnDeactivate()
        {
            m_raceContext.driftAngles.enabled = true;
            base.OnDeactivate();
        }

        protected override bool OnEscape()
        {
            return true;
        }

        public override bool IsTopOrBottomContext(BaseContext context) => context == m_hintsPanel;

        private void NavCancelBtnB()
        {
            Hide();

            if (m_roomItem != null)
            {
                // The creator destroys the room; any other player only leaves it.
                if (m_isLocalCreator)
                {
                    m_raceContext.roomsController.DestroyMyRoom(m_roomItem.roomInfo);
                }
                else
                {
                    m_raceContext.roomsController.LeveMyRoom(m_roomItem.roomInfo);
                }
            }
        }

        private void Update()
        {
            if(m_roomItem != null)
            {
                m_roomItem.Refresh();
                // Any of these three conditions ends the wait: the room no longer listed, zero
                // live time, or a state of Init or later.
                if (!m_raceContext.roomsController.roomInfos.Contains(m_roomItem.roomInfo) || m_roomItem.roomInfo.GetLiveTime() == 0 || m_roomItem.roomInfo.state >= SubroomState.Init)
                    Hide();
            }
        }

        public static void Show(ContextOwner owner, SubroomInfo subroomInfo)
        {
            owner.Push<UIPlayersWaitingContext>().Init(subroomInfo);
        }
    }
}
