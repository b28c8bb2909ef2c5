/*
 * Drives the in-race stats overlay, which has two lists. The players list holds PlayerStatsItem
 * rows built by a RaceStatsPlayersContainer. The friends list is paged and shows overlay friends
 * who are not in the room, so the user can invite them. OnActivate builds the container and the
 * friend pages, opens the players list and blocks the race player controller until OnDeactivate.
 * SetVisibleFriends switches lists by repointing m_selectedList, which every navigation hotkey and
 * click acts on, and it rebuilds the hint bar. While the players list is shown, Update rebuilds or
 * refreshes its rows every frame.
 */
using System;
using System.Collections.Generic;
using Binding;
using GameInput;
using GameOverlay;
using SyncMultiplayer;
using UnityEngine;
using DependencyInjector = DI.DependencyInjector;

namespace HUD
{
    [GameHotkeyBlocker(handleOnlyActive:true)]
    [RaycastBlocker(handleOnlyActive : true)]
    public class UIRaceStatsContext : Binding.Base.BaseBindingBehaviourTarget
	{
        /// <summary>
        /// ROWS is the step used by left/right navigation, so a sideways move jumps 8 entries.
        /// ITEM_MAX is the number of friends taken per page.
        /// </summary>
        private const int ROWS = 8;
        private const int ITEM_MAX = 16;

        private readonly StringProperty m_topTitle = new StringProperty();
        private readonly BoolProperty m_friendsMode = new BoolProperty(false);

        private readonly BoolProperty m_canNextPage = new BoolProperty(false);
        private readonly BoolProperty m_canPrevPage = new BoolProperty(false);
        
        private readonly ListProperty m_playersList = new ListProperty();
        private readonly ListProperty m_friendsList = new ListProperty();
        private readonly StringProperty m_pageInfo = new StringProperty();
        private readonly StringProperty m_roomName = new StringProperty();
        private readonly StringProperty m_carName = new StringProperty();
        
        private readonly StringProperty m_playerExp = new StringProperty();
        private readonly StringProperty m_playerLevel = new StringProperty();
        private readonly FloatProperty m_playerExpBar = new FloatProperty();
        
        private readonly TextureProperty m_playerAvatar = new TextureProperty();

        [SerializeField] private UIRaceHintsContext m_hintsPanel;
        
        /// <summary>
        /// Points at m_friendsList or m_playersList. It stays null until the first
        /// SetVisibleFriends call, and the Nav hotkeys dereference it.
        /// </summary>
        private ListProperty m_selectedList;

        /// <summary>
        /// Set by InitFriendList to ceil(friends / 16), which is 0 when there are no friends.
        /// m_currentPages is the zero-based page shown.
        /// </summary>
        private int m_pagesCount = 1;
        private int m_currentPages;
        
        private GamePrefs m_prefs;

        /// <summary>
        /// Created lazily in OnActivate and discarded by ClearContainerData. Update and the
        /// selection handlers expect it to exist while the context is active.
        /// </summary>
        private RaceStatsPlayersContainer m_raceStatsPlayers;
        
        public bool isFriendsMode => m_friendsMode.value;
        
        public UIRaceNetworkModeContext raceContext {get; private set;}

        #region UI binding
        
        /// <summary>
        /// The hints panel can be assigned in the inspector; if it is not, the first child
        /// UIRaceHintsContext is used.
        /// </summary>
        private void Awake()
        {
            if (m_hintsPanel == null)
            {
                m_hintsPanel = GetComponentInChildren<UIRaceHintsContext>();
            }
        }

        /// <summary>
        /// A friend row that subscribes to the overlay's presence event in its constructor. Release
        /// must be called before the row is dropped, as FillFriendsList does, or the handler stays
        /// attached to the overlay.
        /// </summary>
        class FriendsItem : BaseListElementData
        {
            public IPlayer player { get; private set; }
            
            public StringProperty nickName = new StringProperty();
            
            public SpriteProperty avatar = new SpriteProperty();
            
            public IntProperty number = new IntProperty();
            
            public BoolProperty isOnline = new BoolProperty();

            public FriendsItem(IPlayer player, int number)
            {
                this.player = player;
                this.number.value = number;
                var texture2D = player.avatar;
                // The sprite covers the whole avatar texture with its pivot at the centre.
                avatar.value = Sprite.Create(texture2D, new Rect(0f,0f, texture2D.width, texture2D.height), Vector2.one *.5f);
                nickName.value = UIUtils.ConvertNGUIColorToRich(player.nickName);
                isOnline.value = player.state == PlayerState.Online;

                Overlay.instance.friendPresenceChangedAction += OnPresenceChanged;
            }

            private void OnPresenceChanged(PlayerId playerId, PlayerState state)
            {
                if (player.id.Equals(playerId))
                {
                    isOnline.value = state == PlayerState.Online;
                }
            }

            public void Release()
            {
                Overlay.instance.friendPresenceChangedAction -= OnPresenceChanged;
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            BringForwardByDepth();

            if (m_raceStatsPlayers == null)
            {
                m_raceStatsPlayers = new RaceStatsPlayersContainer();
            }

            // The friend pages are computed and page 0 is filled first. SetVisibleFriends(false)
            // then refills the players list and makes it the selected list, with row 0 selected.
            InitFriendList();
            
            SetVisibleFriends(false);
            
            // Replaces that row-0 selection with the item the container reports for the selected
            // car.
            m_playersList.Selection(m_raceStatsPlayers.GetItemWithSelectedCar(), true);
            if (raceContext == null)
            {
                raceContext = owner.Get<UIRaceNetworkModeContext>();
            }
            if (m_prefs == null)
            {
                m_prefs = DependencyInjector.Resolve<GamePrefs>();
            }

            m_playerAvatar.value = GameManager.GetMainPlayerAvatarNotNull();
            m_playerLevel.value = "lvl " + m_prefs.playerProfile.level;
            m_playerExp.value = m_prefs.playerProfile.exp + "/" + m_prefs.playerProfile.nextLevelExp;
            // Exp bar fraction is progress inside the current level. For example, prev 100, next
            // 200 and exp 150 give 50/100 = 0.5. The cast to float keeps this from being integer
            // division.
            m_playerExpBar.value = (float)(m_prefs.playerProfile.exp - m_prefs.playerProfile.prevLevelExp)
                                   / (m_prefs.playerProfile.nextLevelExp - m_prefs.playerProfile.prevLevelExp);
            m_roomName.value = NetworkController.GetCurrentRoomName(); 
            m_carName.value = DependencyInjector.Resolve<DB.BaseModel>().GetNameById<DB.Meta.PlayerCar>(m_prefs.globals.lastCarId);
            
            raceContext.SetBlockPlayerController(true);
            // Subscribed only after the initial Selection calls, so those calls are not routed to
            // OnListSelectionChangedHandler.
            m_playersList.OnSelectionChanged += OnListSelectionChangedHandler;
        }

        
        /// <summary>
        /// Undoes the subscription and the controller block from OnActivate.
        /// </summary>
        protected override void OnDeactivate()
        {
            m_playersList.OnSelectionChanged -= OnListSelectionChangedHandler;
            raceContext.SetBlockPlayerController(false);
            base.OnDeactivate();
        }

        protected override bool OnEscape()
        {
            return true;
        }

        /// <summary>
        /// The next OnActivate will then build a fresh container.
        /// </summary>
        public void ClearContainerData()
        {
            if (m_raceStatsPlayers != null)
            {
                m_raceStatsPlayers.ClearData();
                m_raceStatsPlayers = null;
            }
        }

        public void NavRaceStats()
        {
            Hide();
        }
        
        /// <summary>
        /// In friends mode B returns to the players list; otherwise it closes the overlay.
        /// </summary>
        public void NavCancelBtnB()
        {
            if (isFriendsMode)
            {
                SetVisibleFriends(false);
                return;
            }

            Hide();
        }
        
        /// <summary>
        /// In friends mode A sends an invite to the selected friend and, if a game is running,
        /// records the friend in its invited set. Otherwise A starts watching the selected player.
        /// </summary>
        public void NavSelectBtnA()
        {
            if (isFriendsMode)
            {
                if (m_friendsList.GetSelected() is FriendsItem item)
                {
                    Overlay.instance.InviteFriend(item.player.id);
                    
                    NetworkGame currentGame = NetworkController.InstanceGame;
                    currentGame?.AddToInvitedFriends(item.player.id);
                }

                return;
            }

            StartWatchPlayer(m_raceStatsPlayers.GetSelectedItem());
        }

        /// <summary>
        /// Acts only when the row's car exists and its GameObject is active. This overlay and any
        /// active watch view are hidden first, so choosing the local player just closes them. For
        /// other players a watch view is pushed on that car and given the container so it can show
        /// the same player list.
        /// </summary>
        private void StartWatchPlayer(PlayerStatsItem item)
        {
            if (item != null)
            {
                RaceCar car = item.player.userCar;
                if (car != null && car.gameObject.activeSelf)
                {
                    Hide();
                    
                    var watchPlayerContext = owner.Get<UIWatchPlayerContext>();
                    if (watchPlayerContext != null && watchPlayerContext.isActiveAndEnabled)
                    {
                        owner.Hide<UIWatchPlayerContext>();
                    }

                    if (item.player.IsLocal)
                        return;

                    owner.Push<UIWatchPlayerContext>().WatchPlayer(car, item.player.FilteredNickName);
                    owner.Get<UIWatchPlayerContext>().SetPlayersListData(m_raceStatsPlayers);
                }
            }
        }

        /// <summary>
        /// Keeps the container's selection in step with the bound list. Elements that are not
        /// PlayerStatsItem arrive as null.
        /// </summary>
        private void OnListSelectionChangedHandler(BaseListElementData baseListElement)
        {
            m_raceStatsPlayers.SetSelectedIndex(baseListElement as PlayerStatsItem);
        }

        public void NavAdditional1BtnY()
        {
            SetVisibleFriends(true);
        }
                
        /// <summary>
        /// Moves by one entry; keeping the index in range is left to the list's Selection.
        /// </summary>
        [GameHotkey(ActionType.NavDown)]
        public void NavDown()
        {
            m_selectedList.Selection(m_selectedList.GetSelectedIndex()+1);
        }

        [GameHotkey(ActionType.NavUp)]
        public void NavUp()
        {
            m_selectedList.Selection(m_selectedList.GetSelectedIndex()-1);
        }
        
        /// <summary>
        /// In friends mode, stepping 8 entries right from a row that would reach index 16 or beyond
        /// turns to the next page when there is one, keeping the row. For example, index 10 gives
        /// 18 ≥ 16, so the next page loads and the index becomes 2. Otherwise the selection simply
        /// moves 8 entries.
        /// </summary>
        [GameHotkey(ActionType.NavRight, repeat: false)]
        public void NavRight()
        {
            if (isFriendsMode)
            {
                var index = m_selectedList.GetSelectedIndex();
                if (index + ROWS >= ITEM_MAX && m_currentPages < m_pagesCount - 1)
                {
                    FillFriendsList(m_currentPages + 1);
                    index = Mathf.Clamp(index - ROWS, 0, m_selectedList.count);
                    m_selectedList.Selection(index);
                    return;
                }
            }
            
            m_selectedList.Selection(m_selectedList.GetSelectedIndex()+ROWS);
        }

        /// <summary>
        /// Mirror of NavRight. For example, index 3 on page 1 gives 3 − 8 &lt; 0, so page 0 loads
        /// and index 11 is selected.
        /// </summary>
        [GameHotkey(ActionType.NavLeft, repeat: false)]
        public void NavLeft()
        {
            if (isFriendsMode)
            {
                var index = m_selectedList.GetSelectedIndex();
                if(index - ROWS < 0 && m_currentPages > 0)
                {
                    FillFriendsList(m_currentPages - 1);
                    index = Mathf.Clamp(index + ROWS, 0, m_selectedList.count);
                    m_selectedList.Selection(index);
                    return;
                }
            }
            
            m_selectedList.Selection(m_selectedList.GetSelectedIndex()-ROWS);
        }
        
        /// <summary>
        /// Page keys only work in friends mode, and only when FillFriendsList has flagged a further
        /// page. The first row is selected after the turn.
        /// </summary>
        [GameHotkey(ActionType.NavNextPage, repeat: false)]
        public void NextPage()
        {
            if (isFriendsMode && m_canNextPage.value)
            {
                FillFriendsList(m_currentPages+1);
                m_friendsList.Selection(0);
            }
        }

        [GameHotkey(ActionType.NavPrevPage, repeat: false)]
        public void PrevPage()
        {
            if (isFriendsMode && m_canPrevPage.value)
            {
                FillFriendsList(m_currentPages - 1);
                m_friendsList.Selection(0);
            }
        }
        #endregion
        
        #region UI hints

        /// <summary>
        /// The title is updated even when there is no hints panel; only the button hints depend on
        /// it.
        /// </summary>
        private void ShowHints()
        {
            if (isFriendsMode)
            {
                m_topTitle.value = LocalizationKeys.friends_title.Localized();
            }
            else
            {
                m_topTitle.value = LocalizationKeys.race_stats_title.Localized();
            }
            
            if (m_hintsPanel == null)
            {
                return;
            }

            // Hints are rebuilt from scratch on each mode switch. Friends mode offers back and
            // invite; players mode offers exit, watch, and Y to open the friends list.
            m_hintsPanel.Clear();

            if (isFriendsMode)
            {
                m_hintsPanel.AddElement(LocalizationKeys.nav_hint_goto_back.Localized(), ActionType.NavCancelBtnB, NavCancelBtnB);
                m_hintsPanel.AddElement(LocalizationKeys.nav_hint_invite.Localized(), ActionType.NavSelectBtnA, NavSelectBtnA);
                return;
            }

            m_hintsPanel.AddElement(LocalizationKeys.nav_hint_exit.Localized(), ActionType.NavCancelBtnB, NavCancelBtnB);
            m_hintsPanel.AddElement(LocalizationKeys.nav_hint_watch.Localized(), ActionType.NavSelectBtnA, NavSelectBtnA);
            m_hintsPanel.AddElement(LocalizationKeys.nav_hint_invtite_friend.Localized(), ActionType.NavAdditional1BtnY, NavAdditional1BtnY);
        }
        
        /// <summary>
        /// Only the hints panel counts as a top or bottom context for this overlay.
        /// </summary>
        public override bool IsTopOrBottomContext(BaseContext context)
        {
            return context == m_hintsPanel;
        }
        #endregion

        #region Layouts

        /// <summary>
        /// The mode is set before ShowHints and before the list swap, since both read
        /// isFriendsMode. The click handler is moved from the old list to the new one, so only the
        /// visible list reacts to clicks, and the selection restarts at row 0.
        /// </summary>
        private void SetVisibleFriends(bool visibleFriends)
        {
            m_friendsMode.value = visibleFriends;
            ShowHints();
            if (!isFriendsMode)
            {
                FillPlayersList();
            }
            if(m_selectedList != null)
                m_selectedList.OnClick -= OnClickPlayer;
            m_selectedList = isFriendsMode ? m_friendsList : m_playersList;
            m_selectedList.Selection(0);
            m_selectedList.OnClick += OnClickPlayer;
        }

        /// <summary>
        /// Does nothing while the friends list is shown. When the container reports a change, the
        /// rows are rebuilt and the old index is restored, clamped to the new last row; row 5 in a
        /// list that shrinks to 4 rows becomes row 3. Otherwise the existing rows only refresh
        /// their values.
        /// </summary>
        private void Update()
        {
            if(isFriendsMode) return;
            
            if (m_raceStatsPlayers.UpdateListIfNeed())
            {
                int currentSelection = m_playersList.GetSelectedIndex();
                FillPlayersList();
                currentSelection = Mathf.Clamp(currentSelection, 0, m_playersList.count-1);
                m_playersList.Selection(currentSelection);
            }
            else
            {
                m_raceStatsPlayers.RefreshListViewData();
            }
        }

        /// <summary>
        /// Pressing the race-stats action closes the overlay only when the last input came from the
        /// keyboard.
        /// </summary>
        private void FixedUpdate()
        {
            if (InputManager.instance.IsActionPressed(ActionType.RaceStats) && InputManager.instance.lastActionDevice == GameInput.DeviceType.Keyboard)
            {
                Hide();
            }
        }

        /// <summary>
        /// The bound list is cleared, the container rebuilds its items, and then the new item list
        /// is assigned to the bound property.
        /// </summary>
        private void FillPlayersList()
        {
            m_playersList.Clear();
            m_raceStatsPlayers.FillPlayersList();
            m_playersList.value = m_raceStatsPlayers.playersList;
        }

        private void InitFriendList()
        {
            List<IPlayer> list = new List<IPlayer>(Overlay.instance.friends);

            // For example, 17 friends give ceil(17 / 16) = 2 pages.
            m_pagesCount = Mathf.CeilToInt(list.Count / (float)ITEM_MAX);
            FillFriendsList(0);
            m_friendsList.Selection(0);
        }
        
        private void FillFriendsList(int page)
        {
            // Old rows are released first so their presence handlers detach before the rows are
            // discarded.
            for (int i = 0; i < m_friendsList.count; i++)
            {
                (m_friendsList[i] as FriendsItem)?.Release();
            }
            m_friendsList.Clear();
            
            List<IPlayer> list = new List<IPlayer>(Overlay.instance.friends);

            int num = 1;
            // Takes the page's window of up to 16 entries from the full friends list. Friends
            // already in the room are skipped, so a page can show fewer than 16 rows. The numbers
            // num stay consecutive from 1 over the rows that are shown.
            for (int i = page*ITEM_MAX, j = 0; i < list.Count && j < ITEM_MAX; i++, j++)
            {
                IPlayer friend = list[i];
                if (!IsFriendInRoom(friend))
                {
                    m_friendsList.Add(new FriendsItem(friend, num));
                    num++;
                }
            }

            m_currentPages = page;
            // The page text is one-based, for example "2 / 3" for page index 1.
            m_pageInfo.value = string.Format("{0} / {1}", m_currentPages+1, m_pagesCount);
            m_canNextPage.value = page < m_pagesCount-1;
            m_canPrevPage.value = page > 0;
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// A friend counts as in the room when any PlayerStatsItem in the players list has the same
        /// PlayerId.
        /// </summary>
        private bool IsFriendInRoom(IPlayer friend)
        {
            for (int i = 0; i < m_playersList.count; i++)
            {
                if (m_playersList[i] is PlayerStatsItem item && item.player.PlayerId == friend.id)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// A click on an unselected row only selects it; a click on the already selected row acts
        /// like pressing A.
        /// </summary>
        private void OnClickPlayer(BaseListElementData data)
        {
            if (data.selected == false)
            {
                m_selectedList.Selection(data);
                return;
            }
            
            NavSelectBtnA();
        }

        
        #endregion

        /// <summary>
        /// A bindable row for one network player in the race. The avatar starts as the default. The
        /// local player gets the main player avatar. Other players use a texture cached by uid in
        /// the container, or request one from the overlay and cache it on arrival. Without a
        /// container the default avatar stays.
        /// </summary>
        public class PlayerStatsItem : BaseListElementData
        {
            private RaceStatsPlayersContainer m_raceStatsPlayers;

            public NetworkPlayer player { get; private set; }

            public StringProperty nickName = new StringProperty();

            public SpriteProperty avatar = new SpriteProperty();
            
            public BoolProperty watching = new BoolProperty(false);
            
            public BoolProperty showPlatformIcon = new BoolProperty();

            public IntProperty points = new IntProperty();
            
            public IntProperty number = new IntProperty();
            
            public IntProperty ping = new IntProperty();
            
            public IntProperty platform = new IntProperty();

            public PlayerStatsItem(RaceStatsPlayersContainer raceStatsPlayers, NetworkPlayer player, int number)
            {
                this.player = player;
                m_raceStatsPlayers = raceStatsPlayers;

                nickName.value = player.FilteredNickName;
                this.number.value = number;

                var platform = player.PlayerId.platform;
                showPlatformIcon.value = NetworkController.InstanceGame.IsCrossPlatformGloballyEnabled() && UserPlatform.IsNeedShowLocalPlatformIcon(platform);
                this.platform.value = (int)platform;

                SetSprite(avatar, GameManager.instance.defaultAvatar);
                if (m_raceStatsPlayers != null)
                {
                    if (player.PlayerId == Overlay.playerId)
                    {
                        SetSprite(avatar, GameManager.GetMainPlayerAvatarNotNull());
                    }
                    else if(!m_raceStatsPlayers.ContainsAvatar(player.PlayerId.uid))
                    {
                        Overlay.instance.RequestUserAvatarAndName(player.PlayerId, OnLoadedAvatar, AvatarSize.Small);
                    }
                    else
                    {
                        SetSprite(avatar, m_raceStatsPlayers.GetCachedAvatar(player.PlayerId.uid) as Texture2D);
                    }
                }

                Refresh();
            }

            /// <summary>
            /// Called again by the container to update live values. watching is true when the
            /// camera's current car is this player's car.
            /// </summary>
            public void Refresh()
            {
                if (player != null)
                {
                    points.value = player.points.points;
                    ping.value = player.ping;
                    watching.value = CameraSwitch.instance.GetCar() == player.userCar;
                }
                
            }
            
            private void OnLoadedAvatar(PlayerId id, string name, Texture2D texture)
            {
                SetSprite(avatar, texture);
                m_raceStatsPlayers?.CacheAvatar(id.uid, texture);
            }

            /// <summary>
            /// A null texture falls back to the default avatar, and the sprite spans the whole
            /// texture.
            /// </summary>
            private void SetSprite(SpriteProperty property, Texture2D texture)
            {
                Texture2D use = texture ?? GameManager.instance.defaultAvatar;
                property.value = Sprite.Create(use, new Rect(0, 0, use.width, use.height), Vector2.one * .5f);
            }
        }
    }
}
