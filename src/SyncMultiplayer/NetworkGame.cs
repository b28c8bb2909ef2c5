/*
 * Runs one multiplayer session on top of SmartFox: a lobby connection lists rooms and creates or
 * joins them. Once a room is entered, the lobby is dropped and a room client takes over. Its
 * events keep a player list indexed by network id, elect as master the player with the lowest id,
 * route room packets to the packet handler and server commands to registered callbacks. The
 * attached systems are driven from Update, FixedUpdate and LateUpdate while the main state is an
 * unfinished freeride race. Connect must run before any room is created or joined, because those
 * calls go through the lobby.
 */
using DB;
using DB.Meta;
using DI;
using GameOverlay;
using HUD;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SyncMultiplayer
{
    public class NetworkGame
    {
        public static string USER_CREATED_ROOM_NAME = null;
        /// <summary>
        /// Called with null when the lobby is joined, with an empty list when a room is added or
        /// updated, and with a list holding the removed room's name when a room is removed.
        /// </summary>
        public Action<List<string>> OnGameListUpdate;
        /// <summary>
        /// Holds the text of the last internal or authentication error; every assignment is also
        /// logged through DebugReturn.
        /// </summary>
        private string m_ErrorMessageToShow = null;

        /// <summary>
        /// Created by Connect and set to null once a room is entered or on Disconnect; while it
        /// exists it takes precedence in State and Update.
        /// </summary>
        private SmartfoxLobby m_lobby;
        /// <summary>
        /// Taken from the JoinedRoom event and kept until Disconnect; all room traffic and the Send
        /// methods go through it.
        /// </summary>
        private SmartfoxRoomClient m_client;
        private NetworkLOD m_networkLOD;

        /// <summary>
        /// Set by room creation, joining and PrepareForChangeMap; RoomFound consumes it so the
        /// collisions setting, stats reset and OnGameConnect happen once per entry, while
        /// OnReconnect runs on every entry.
        /// </summary>
        private bool m_firstRoomEnter = false;
        /// <summary>
        /// Makes Update call NetworkChat.ChangeRoom only once per joined room; reset whenever a
        /// room is created, joined, found or lost.
        /// </summary>
        private bool m_chatConnected = false;
        /// <summary>
        /// Guard that makes RoomFound and RoomLost no-ops when repeated, so the teardown and setup
        /// each run once per transition.
        /// </summary>
        private bool m_isInRoom = false;

        public SmartfoxRoomClient Client {
            get {
                return m_client;
            }
        }

        public MasterPacketsHandlerSystem packetHandler { get; private set; }

        public NetGameSystemsManager systems { get; private set; }

        public BaseModel baseModel { get; private set; }

        public GamePrefs prefs { get; private set; }

        public NetworkGameStats stats {
            get {
                return m_stats;
            }
        }

        /// <summary>
        /// Linear search over Players returning the first match or null; string.Equals here
        /// compares ordinally and is case-sensitive.
        /// </summary>
        public NetworkPlayer FindPlayer (string originalNickName) {
            return Players.Find ((NetworkPlayer x) => {
                return x.OriginaNickName.Equals (originalNickName);
            } );
        }

        public NetworkPlayer FindPlayer (GameOverlay.PlayerId playerId) {
            return Players.Find ((NetworkPlayer x) => {
                return x.PlayerId.Equals (playerId);
            } );
        }

        /// <summary>
        /// Dictionary lookup; TryGetValue leaves player as null when the id is unknown, so this
        /// returns null rather than throwing.
        /// </summary>
        public NetworkPlayer FindPlayerByNetworkId (int id) {
            NetworkPlayer player;
            m_playersByNetworkId.TryGetValue (id, out player);
            return player;
        }

        public NetworkPlayer MasterPlayer { get; private set; }

        public NetworkPlayer LocalPlayer { get; private set; }

        /// <summary>
        /// Null until a room client exists; afterwards it is whatever room the client last joined.
        /// </summary>
        public Room CurrentRoom {
            get {
                if (m_client == null) {
                    return null;
                }
                return m_client.LastJoinedRoom;
            }
        }

        public SmartfoxRoomOptions CurrentRoomOptions {
            get {
                if (m_client == null) {
                    return null;
                }
                return m_client.RoomOptions;
            }
        }

        /// <summary>
        /// The lobby's state wins while the lobby exists; otherwise the room client's state, or
        /// Uninitialized when neither exists.
        /// </summary>
        public ClientState State {
            get {
                if (m_lobby != null) {
                    return m_lobby.State;
                }
                if (m_client == null) {
                    return ClientState.Uninitialized;
                }
                return m_client.State;
            }
        }

        public ClientState LobbyState {
            get {
                if (m_lobby == null) {
                    return ClientState.Uninitialized;
                }
                return m_lobby.State;
            }
        }

        /// <summary>
        /// Returns -1 while no master has been chosen.
        /// </summary>
        public int MasterClientId {
            get {
                if (MasterPlayer != null) {
                    return MasterPlayer.NetworkID;
                }
                return -1;
            }
        }

        /// <summary>
        /// Only JoinByMeta can set this to true; Connect, Disconnect and JoinRoom reset it.
        /// </summary>
        public bool isMatchmaking { get; private set; }

        /// <summary>
        /// Maps a server command name to a delegate that may combine several callbacks, built by
        /// SubscribeOnServerCommand and read by OnServerMessage.
        /// </summary>
        private Dictionary<string, Action<ISFSObject> > m_serverCommandsHandler = new Dictionary<string, Action< ISFSObject > > ();
        private NetworkGameStats m_stats = new NetworkGameStats ();
        /// <summary>
        /// Options the last room was created with, replaced by the server's options in RoomFound;
        /// RestoreRoom recreates the room from it and LoadRace reads its track and mod name.
        /// </summary>
        public SmartfoxRoomOptions lastRoomOptions = new SmartfoxRoomOptions ();
        public List<NetworkPlayer> Players = new List<NetworkPlayer> ();
        /// <summary>
        /// Index over the same NetworkPlayer objects as Players, keyed by server user id;
        /// RoomFound, OnPlayerJoined, OnPlayerLeft, RoomLost and RestoreRoom keep the two in step.
        /// </summary>
        private Dictionary<int, NetworkPlayer> m_playersByNetworkId = new Dictionary<int, NetworkPlayer> ();
        /// <summary>
        /// Static cache of enabled track ids, filled on the first IsTrackIDAllowed call and shared
        /// by every instance; it is queried again only while it is still empty.
        /// </summary>
        private static HashSet<int> m_allowedTracks = new HashSet<int> ();

        /// <summary>
        /// Starts with a placeholder local player whose NetworkID of -1 marks it as not in a room,
        /// then builds the systems manager and registers a debug command and the UGC-ready handler.
        /// </summary>
        public NetworkGame () {
            prefs = DependencyInjector.Resolve<GamePrefs> ();
            baseModel = DependencyInjector.Resolve<BaseModel> ();
            isMatchmaking = false;
            m_networkLOD = new NetworkLOD (this);
            LocalPlayer = new NetworkPlayer (this, false, new SmartfoxPlayerProperties ());
            LocalPlayer.NetworkID = -1;
            packetHandler = MasterPacketsHandlerSystem.GetInstance ();
            // The collection initializer adds each system to the manager, and the value
            // AttachSystems returns is what gets stored in systems.
            systems = new NetGameSystemsManager (this) {
                new NetGameSyncTimeSystem (),
                new NetGameSyncSupport (),
                new NetGameSyncPosSystem (),
                new NetGameSyncPointsSystem (),
                new NetGameSubroomsSystem (),
                new NetGameMatchMakingSystem (),
                new NetGameCollisionManager (),
                new NetGameServerVoteSystem (),
                new DataSyncManager (),
                new NetRoomPlayersListSystem ()
            }.AttachSystems ();
            // Debug-only console command that asks NetworkController to create a room on track 15
            // with no password and flag byte 15.
            GameConsole.SetCmd ("net_test", new Action (() => {
                NetworkController.CreateRoom (15, "", "Dev room", 15);
            } ), GameConsole.Flags.Debug);
            GameEvents.OnUGCReady += new GameEventHandler<GameEvents.UGCReadyInfo> (UGCReadyHandle);
        }

        /// <summary>
        /// Disconnect runs first so no handlers stay attached to an earlier lobby or client. Local
        /// player data is refreshed before the new lobby is built, because the lobby is constructed
        /// with the player's id string and current properties.
        /// </summary>
        public void Connect () {
            Disconnect ();
            FillLocalPlayerData ();
            m_lobby = new SmartfoxLobby (LocalPlayer.PlayerId.ToString (), LocalPlayer.PlayerProperties);
            isMatchmaking = false;
            m_lobby.JoinedLobby += OnJoinedLobby;
            m_lobby.RoomAdded += OnRoomAdded;
            m_lobby.RoomUpdated += OnRoomUpdated;
            m_lobby.RoomRemoved += OnRoomRemoved;
            m_lobby.JoinedRoom += OnJoinedRoom;
            m_lobby.JoinRoomError += OnRoomJoinedError;
            m_lobby.CreateRoomError += OnCreateRoomError;
            m_lobby.AuthenticationError += OnAuthenticationError;
            m_lobby.Connect ();
        }

        /// <summary>
        /// Every handler is detached before disconnecting, so late events from the old lobby or
        /// client cannot reach this instance. Players and the id index are left untouched here.
        /// </summary>
        public void Disconnect () {
            isMatchmaking = false;
            if (m_lobby != null) {
                m_lobby.JoinedLobby -= OnJoinedLobby;
                m_lobby.RoomAdded -= OnRoomAdded;
                m_lobby.RoomUpdated -= OnRoomUpdated;
                m_lobby.RoomRemoved -= OnRoomRemoved;
                m_lobby.JoinedRoom -= OnJoinedRoom;
                m_lobby.JoinRoomError -= OnRoomJoinedError;
                m_lobby.CreateRoomError -= OnCreateRoomError;
                m_lobby.AuthenticationError -= OnAuthenticationError;
                // The lobby gets null here, whereas initializeClientAfetrEnterRoom passes the room
                // client that replaces it.
                m_lobby.Disconnect (null);
                m_lobby = null;
            }
            if (m_client != null) {
                m_client.InternalError -= OnInternalError;
                m_client.AuthenticationError -= OnAuthenticationError;
                m_client.JoinedRoom -= OnJoinedRoom;
                m_client.RoomOptionsChanged -= OnRoomOptionsChanged;
                m_client.UserVariablesUpdate -= OnUserVariablesUpdate;
                m_client.JoinRoomError -= OnRoomJoinedError;
                m_client.StateChanged -= OnStateChanged;
                m_client.PlayerJoined -= OnPlayerJoined;
                m_client.PlayerLeft -= OnPlayerLeft;
                m_client.RoomMessage -= OnRoomMessage;
                m_client.ServerCommand -= OnServerMessage;
                m_client.SocketError -= OnSocketError;
                m_client.Disconnect ();
                m_client.Destroy ();
                m_client = null;
            }
        }

        /// <summary>
        /// Tries an exact match on the internal Name first, then a case-insensitive match on the
        /// Caption; for example "DEV ROOM" finds a room captioned "Dev room". Returns null without
        /// a lobby or when nothing matches.
        /// </summary>
        public SmartfoxLobby.RoomLobbyInfo FindInUnfilteredRooms (string roomIdOrName) {
            if (m_lobby == null) {
                return null;
            }
            SmartfoxLobby.RoomLobbyInfo cref = m_lobby.UnfilteredRooms.Find ((SmartfoxLobby.RoomLobbyInfo r) => { 
                return r.options.Name == roomIdOrName;
            } );
            if (cref == null) {
                roomIdOrName = roomIdOrName.ToLower ();
                cref = m_lobby.UnfilteredRooms.Find ((SmartfoxLobby.RoomLobbyInfo r) => { 
                    return r.options.Caption.ToLower () == roomIdOrName;
                } );
            }
            return cref;
        }

        /// <summary>
        /// Removes every unfiltered entry with this room's Name and adds the room to the normal
        /// list unless a room with that Name is already there, so the normal list never gets a
        /// duplicate.
        /// </summary>
        public void RestoreFilteredRoomToNormalList (SmartfoxLobby.RoomLobbyInfo roomLobbyInfo) {
            if (m_lobby == null) {
                return;
            }
            m_lobby.UnfilteredRooms.RemoveAll ((SmartfoxLobby.RoomLobbyInfo x) => { 
                return x.options.Name == roomLobbyInfo.options.Name;
            } );

            SmartfoxLobby.RoomLobbyInfo roomLobbyInfo2 = m_lobby.Rooms.Find ((SmartfoxLobby.RoomLobbyInfo x) => { 
                return x.options.Name == roomLobbyInfo.options.Name;
            } );
            if (roomLobbyInfo2 == null) {
                m_lobby.Rooms.Add (roomLobbyInfo);
            }
        }

        /// <summary>
        /// Either the lobby or the room client must exist when this is called, since the client is
        /// used without a null check.
        /// </summary>
        public bool IsRoomExist (string name) {
            if (m_lobby != null) {
                return m_lobby.GetRoomByName (name) != null;
            }
            return m_client.GetRoomByName (name) != null;
        }

        /// <summary>
        /// Returns a new empty list when there is no lobby, so callers such as
        /// ReplaceRoomnameIfNeed can iterate without a null check.
        /// </summary>
        public List<SmartfoxLobby.RoomLobbyInfo> GetRooms () {
            if (m_lobby == null) {
                return new List<SmartfoxLobby.RoomLobbyInfo> ();
            }
            return m_lobby.Rooms;
        }

        private void OnJoinedLobby () {
            OnGameListUpdate.Call<List<string>> (null);
        }

        private void OnInternalError (string message) {
            m_ErrorMessageToShow = "Internal error " + message;
            DebugReturn (m_ErrorMessageToShow);
        }

        private void OnAuthenticationError (short code, string message) {
            m_ErrorMessageToShow = "Authentication error: " + code + " " + message;
            DebugReturn (m_ErrorMessageToShow);
        }

        /// <summary>
        /// An event is ignored when an existing client is no longer in a room. Otherwise the client
        /// is adopted and hooked up. RoomLost then clears any previous room before RoomFound
        /// rebuilds state from the new one, and only then is the race loaded from the new options.
        /// </summary>
        private void OnJoinedRoom (SmartfoxRoomClient client, SmartfoxRoom room) {
            if (m_client != null && m_client.CurrentRoom == null) {
                return;
            }
            this.m_client = client;
            initializeClientAfetrEnterRoom ();
            RoomLost ();
            RoomFound ();
            this.LoadRace ();
        }

        /// <summary>
        /// Error code 22 is silently ignored while a freeride race state is current; every other
        /// error unlocks input, shows the message for 10 seconds and tries to go back to the
        /// garage.
        /// </summary>
        private void OnRoomJoinedError (short code, string message) {
            if (States.mainCurrent as SyncNetFreerideRaceModeState != null && code == 22) {
                return;
            }
            ReplaceRoomnameIfNeed (ref message);
            UILockInputContext.DisableLock ();
            GUICommonGodVoice.ShowText ("Join room error: " + code + " " + message, 10f, null, false);
            NetworkController.TryReturnToGarageFromJoinRoomError ();
        }

        /// <summary>
        /// Same reporting as a join error, but without the attempt to return to the garage.
        /// </summary>
        private void OnCreateRoomError (short code, string message) {
            ReplaceRoomnameIfNeed (ref message);
            UILockInputContext.DisableLock ();
            GUICommonGodVoice.ShowText ("Create room error: " + code + " " + message, 10f, null, false);
        }

        /// <summary>
        /// Swaps every known room's internal Name for its Caption inside the error text. The Name
        /// is a GUID or the room password, so a message naming the room shows its caption instead.
        /// For example, "room X full" with Name X and Caption "Dev room" becomes "room Dev room
        /// full".
        /// </summary>
        private void ReplaceRoomnameIfNeed (ref string message) {
            List<SmartfoxLobby.RoomLobbyInfo> rooms = this.GetRooms ();
            foreach (SmartfoxLobby.RoomLobbyInfo rli in rooms) {
                if (rli != null && rli.options != null) {
                    if (string.IsNullOrEmpty (message)) {
                        continue;
                    }
                    if (message.Contains (rli.options.Name)) {
                        message = message.Replace (rli.options.Name, rli.options.Caption);
                    }
                }
            }
        }

        /// <summary>
        /// For each player whose network parts include the ready package, the visuals are converted
        /// to local parts. A player is marked ready for car construction only when the count of
        /// network parts drops from non-zero to zero. With 2 parts both resolved the count is 0 and
        /// the flag is set; with 1 still pending it is not.
        /// </summary>
        private void UGCReadyHandle (GameEvents.UGCReadyInfo info) {
            foreach (var p in this.Players) {
                if (p.PlayerProperties.VisualSettings.networkparts.ContainsKey (info.packageId)) {
                    var vis1 = p.PlayerProperties.VisualSettings;
                    int networkparts_count1 = p.PlayerProperties.VisualSettings.networkparts.Count;
                    p.PlayerProperties.VisualSettings = vis1.MutateToLocalParts ();
                    if (networkparts_count1 != 0 && p.PlayerProperties.VisualSettings.networkparts.Count == 0) {
                        p.ugcCarReadyForConstruction = true;
                    }
				}
            }
        }

        /// <summary>
        /// A player with the same network id is first removed from Players, and the index entry is
        /// overwritten below, so a rejoin never leaves two entries for one id.
        /// </summary>
        private void OnPlayerJoined (User user) {
            if (m_playersByNetworkId.TryGetValue (user.Id, out var result)) {
                Players.Remove (result);
            }
            NetworkPlayer player = CreatePlayer (false, new SmartfoxPlayerProperties (user));
            player.NetworkID = user.Id;
            m_playersByNetworkId [user.Id] = player;
            Players.Add (player);
            string playerNick = player.FilteredNickName;
            PlayerId playerId = player.PlayerId;
            UINotifications notificationsController = UINotifications.instance;
            // Friends get a join notification; an entry in m_invitedFriends is consumed here, so
            // only the first join after an invitation uses the invitation wording.
            if (notificationsController != null && Overlay.instance.IsFriend (playerId)) {
                Color color = Color.green;
                string notificationMesage = string.Empty;
                if (m_invitedFriends.Contains (playerId)) {
                    m_invitedFriends.Remove (playerId);
                    notificationMesage = LocalizationKeys.mp_joined_friend_by_invitation.LocalizedFormat (playerNick);
                } else {
                    notificationMesage = LocalizationKeys.mp_joined_friend.LocalizedFormat (playerNick);
                }
                notificationsController.Add (notificationMesage, color);
            }
            // The manager's own bool conversion decides whether systems hear about the entry and
            // whether the overlay records having played with this player.
            if ((bool)systems) {
                systems.DoPlayerEnter (player);
                Overlay.instance.SetPlayedWith (player.PlayerId);
            }
            // Master is the lowest network id: with master id 5 and a joiner with id 3, the joiner
            // becomes master and the old master's flag is cleared.
            if (MasterPlayer == null) {
                MasterPlayer = player;
                MasterPlayer.IsMasterClient = true;
            } else if (MasterPlayer.NetworkID > player.NetworkID) {
                MasterPlayer.IsMasterClient = false;
                MasterPlayer = player;
                MasterPlayer.IsMasterClient = true;
            }
            UpdateRoomMaskByMaster (player, false);
        }

        /// <summary>
        /// An unknown id skips the removal, but the mask update below still runs, with a null
        /// player.
        /// </summary>
        private void OnPlayerLeft (User user) {
            if (m_playersByNetworkId.TryGetValue (user.Id, out var result)) {
                if (result.IsLocal) {
                    LocalPlayer.NetworkID = -1;
                }
                result.OnLeave ();
                Players.Remove (result);
                m_playersByNetworkId.Remove (user.Id);
                // Re-election starts from LocalPlayer and picks the lowest remaining id. With ids
                // 7, 4 and 9 left, 4 becomes master; with nobody left, LocalPlayer stays master.
                if (MasterPlayer == result) {
                    MasterPlayer = LocalPlayer;
                    int minNetworkID = int.MaxValue;
                    foreach (NetworkPlayer player in Players) {
                        if (player.NetworkID < minNetworkID) {
                            MasterPlayer = player;
                            minNetworkID = player.NetworkID;
                        }
                    }
                    MasterPlayer.IsMasterClient = true;
                }
                Overlay.NotifyMPFeature (Players.Count > 1);
            }
            UpdateRoomMaskByMaster (result, true);
        }

        /// <summary>
        /// Only the master recomputes the room's current cross-play mask. It ANDs the initial mask
        /// with every remaining player's mask, leaving out a player who left. A result of 0 falls
        /// back to the current mask. After a leave, a result numerically below the current mask is
        /// also replaced by it. Example: initial 7, current 7, a player with mask 3 joins: 7 &amp;
        /// 3 = 3, so 3 is sent. When that player leaves: 7 is sent again.
        /// </summary>
        private void UpdateRoomMaskByMaster (NetworkPlayer player, bool isLeft) {
            if (!LocalPlayer.IsMasterClient) {
                return;
            }
            int oldMask2 = CurrentRoomOptions.InitialCrossPlayMask;
            int currentMask2 = CurrentRoomOptions.CurrentCrossPlayMask;
            foreach (NetworkPlayer networkPlayer in Players) {
                if (!isLeft || networkPlayer != player) {
                    oldMask2 &= networkPlayer.PlayerProperties.CrossPlayMask;
                }
            }
            if (oldMask2 == 0) {
                oldMask2 = currentMask2;
            }
            if (isLeft && oldMask2 < currentMask2) {
                oldMask2 = currentMask2;
            }
            string log = string.Format ("Master update room from: {0} to: {1} after player: {2}({3}) {4}", new object [ ] {
                currentMask2,
                oldMask2,
                player?.FilteredNickName,
                player?.PlayerProperties.CrossPlayMask,
                isLeft ? "left" : "entered"
            });
            GameLog.Print (AlertLevel.Notify, "Multiplayer", log, null);
            // Room options are sent only when the mask actually changed, and they go out as a
            // modified clone rather than by editing the current options in place.
            if (oldMask2 != currentMask2) {
                SmartfoxRoomOptions newOptions = CurrentRoomOptions.Clone ();
                newOptions.CurrentCrossPlayMask = oldMask2;
                SendChangedRoomOptions (newOptions);
            }
        }

        /// <summary>
        /// "na" and "e" are handled here directly; "e" shows the "cmd" and "em" strings from the
        /// parameters. Any other command goes to its registered callbacks, and unknown commands are
        /// ignored.
        /// </summary>
        private void OnServerMessage (string cmd, ISFSObject parameters) {
            if (cmd.Equals ("na")) {
                GUICommonGodVoice.ShowText ("Access denided!", 10f, null, false);
                return;
            }
            if (cmd.Equals ("e")) {
                GUICommonGodVoice.ShowText (parameters.GetUtfString ("cmd") + ": " + parameters.GetUtfString ("em"), 10f, null, false);
                return;
            }
            if (m_serverCommandsHandler.TryGetValue (cmd, out var value)) {
                value?.Invoke (parameters);
            }
        }

        /// <summary>
        /// Packets are passed on only from senders already in the id index; a null or unknown
        /// sender is dropped.
        /// </summary>
        private void OnRoomMessage (SFSUser sender, SmartfoxDataPackage data) {
            if (sender == null) {
                return;
            }
            if (m_playersByNetworkId.TryGetValue (sender.Id, out var result)) {
                packetHandler.Handle (result, data);
            }
        }

        private void OnRoomAdded (SmartfoxRoomClient client, SmartfoxRoom room) {
            OnGameListUpdate.Call<List<string>> (new List<string> ());
        }

        private void OnRoomUpdated (SmartfoxRoomClient client, SmartfoxRoomOptions options) {
            OnGameListUpdate.Call<List<string>> (new List<string> ());
        }

        private void OnRoomRemoved (SmartfoxRoomClient client, SmartfoxRoom room) {
            OnGameListUpdate.Call<List<string>> (new List<string> {
                room.Room.Name.ToString ()
            });
        }

        /// <summary>
        /// Filled by AddToInvitedFriends, consumed by OnPlayerJoined and cleared whenever the room
        /// is lost or restored.
        /// </summary>
        private System.Collections.Generic.HashSet<GameOverlay.PlayerId> m_invitedFriends = new System.Collections.Generic.HashSet<GameOverlay.PlayerId> ();


        /// <summary>
        /// Factory used for every player created after construction.
        /// </summary>
        protected NetworkPlayer CreatePlayer (bool isLocal, SmartfoxPlayerProperties playerProperties) {
            return new NetworkPlayer (this, isLocal, playerProperties);
        }

        /// <summary>
        /// Unlike Update and FixedUpdate, this runs the systems regardless of connection state, as
        /// long as an unfinished freeride race is current.
        /// </summary>
        public void LateUpdate () {
            var states = States.mainCurrent as SyncNetFreerideRaceModeState;
            if (states && !states.isRaceEnded)
                systems.LateUpdate ();
        }

        /// <summary>
        /// Only one connection is ticked each frame: the lobby while it exists, otherwise the room
        /// client.
        /// </summary>
        public void Update () {
            if (m_lobby != null) {
                m_lobby.Update ();
            } else if (m_client != null) {
                m_client.Update ();
            }
            SyncNetFreerideRaceModeState mainCurrent = States.mainCurrent as SyncNetFreerideRaceModeState;
            if (mainCurrent != null && !mainCurrent.isRaceEnded) {
                // During a race, a dropped or never-started connection re-enters the lobby unless
                // NetworkController is already active. Once the lobby is joined, RestoreRoom
                // recreates the last room from lastRoomOptions.
                if ((State == ClientState.Uninitialized || State == ClientState.Disconnected) && !NetworkController.IsActive) {
                    NetworkController.LobbyEnter ();
                }
                if (LobbyState == ClientState.JoinedLobby) {
                    RestoreRoom ();
                }
                // The chat room is switched once per joined room; systems and the level-of-detail
                // updater tick only while joined.
                if (State == ClientState.Joined) {
                    if (!m_chatConnected) {
                        m_chatConnected = true;
                        NetworkChat.ChangeRoom (CurrentRoom.Name);
                    }
                    systems.Update ();
                    m_networkLOD.Update ();
                }
            }
        }

        /// <summary>
        /// Fixed-step systems run only during an unfinished freeride race while the room client is
        /// joined.
        /// </summary>
        public void FixedUpdate () {
            var states = States.mainCurrent as SyncNetFreerideRaceModeState;
            if (!states || states.isRaceEnded)
                return;
            if (State == ClientState.Joined)
                systems.FixedUpdate ();
        }

        public void OnDrawGizmos () {
            if (!systems)
                return;
            if (State == ClientState.Joined)
                systems.OnDrawGizmos ();
        }

        /// <summary>
        /// Championship mode requires a password. The password, or a new GUID when there is none,
        /// becomes the room Name that JoinRoom later looks up. The track is fixed at 1. The mod
        /// name "#" plus the map id is what LoadRace parses back: map 12345 gives "#12345". Flag
        /// bit 32 makes ValidatePlayerData strip the tire controllers. Needs a connected lobby.
        /// </summary>
        public void CreateCustomRoom (ulong customMapID, string password, string roomName, byte flags) {
            if (GameConsole.Bool ["ChampionshipMode"] && string.IsNullOrEmpty (password)) {
                UILockInputContext.DisableLock ();
                GUICommonGodVoice.ShowText ("Championship rooms should be password protected.", 10f, null, false);
                return;
            }
            FillLocalPlayerData ();
            lastRoomOptions.MaxPlayers = GameConsole.Int ["sv_maxplayers"];
            lastRoomOptions.TrackID = 1;
            lastRoomOptions.Name = (string.IsNullOrEmpty (password) ? Guid.NewGuid ().ToString () : password);
            lastRoomOptions.Caption = roomName;
            lastRoomOptions.Version = GameVersion.networkVersion;
            lastRoomOptions.InitialCrossPlayMask = GetCurrentCrossPlayMask ();
            lastRoomOptions.ModName = "#" + customMapID.ToString ();
            lastRoomOptions.RoomSettings = (NetworkRoomListItem.RoomSettingFlags) flags;
            ValidatePlayerData ((((byte) lastRoomOptions.RoomSettings) & 32) > 0);
            m_lobby.CreateRoom (lastRoomOptions);
            m_firstRoomEnter = true;
            m_chatConnected = false;
        }

        public void CreateRoom (int trackID, string password, string roomName, byte flags) {
            if (GameConsole.Bool ["ChampionshipMode"] && string.IsNullOrEmpty (password)) {
                UILockInputContext.DisableLock ();
                GUICommonGodVoice.ShowText ("Championship rooms should be password protected.", 10f, null, false);
                return;
            }

            // Tracks 37 and 38 switch the last car to winter tires and save that before
            // FillLocalPlayerData runs, so the properties sent with the room already carry the
            // change.
            var gp = DependencyInjector.Resolve<GamePrefs> ();
            var v = gp.carSettings.GetVisualForCar (gp.globals.lastCarId);
            v.winterTires = new bool? ((new int [ ] {37, 38}).Contains (trackID));

            gp.carSettings.SetVisualForCar (gp.globals.lastCarId, v);
            if (v.winterTires.Value) {
                GUICommonGodVoice.ShowText (LocalizationKeys.tires_changed_to_winter_type.Localized (), 10f);
            }
            FillLocalPlayerData ();
            lastRoomOptions.MaxPlayers = GameConsole.Int ["sv_maxplayers"];
            lastRoomOptions.TrackID = trackID;
            lastRoomOptions.Name = (string.IsNullOrEmpty (password) ? Guid.NewGuid ().ToString () : password);
            lastRoomOptions.Caption = roomName;
            lastRoomOptions.Version = GameVersion.networkVersion;
            lastRoomOptions.InitialCrossPlayMask = GetCurrentCrossPlayMask ();
            // Uses the local model name as ModName, which JoinRoom compares against the joining
            // player's own model name.
            lastRoomOptions.ModName = ModelValidator.modelName;
            lastRoomOptions.RoomSettings = (NetworkRoomListItem.RoomSettingFlags) flags;

            ValidatePlayerData ((((byte) lastRoomOptions.RoomSettings) & 32) > 0);
            m_lobby.CreateRoom (lastRoomOptions);
            m_firstRoomEnter = true;
            m_chatConnected = false;
        }

        public void AddToInvitedFriends (GameOverlay.PlayerId playerId) {
            m_invitedFriends.Add (playerId);
        }

        /// <summary>
        /// With cross-platform play enabled, the server-configured mask is used; otherwise only
        /// this player's own platform bit.
        /// </summary>
        public int GetCurrentCrossPlayMask () {
            if (prefs.globals.crossPlatformPlay) {
                return WebConfigManager.CrossPlatformMask;
            } else {
                return Overlay.playerId.platformMask;
            }
        }

        /// <summary>
        /// Reports true only when the effective mask differs from the own platform mask, so a
        /// configured mask equal to the platform mask counts as disabled.
        /// </summary>
        public bool IsCrossPlatformGloballyEnabled () {
            return GetCurrentCrossPlayMask () != Overlay.playerId.platformMask;
        }

        /// <summary>
        /// Builds the cache on first use from every enabled Track in the base model, through
        /// NetworkController's game instance.
        /// </summary>
        public static bool IsTrackIDAllowed (int trackId) {
            if (m_allowedTracks.Count == 0) {
                foreach (Track t in NetworkController.InstanceGame.baseModel.QueryAll<Track> ()) {
                    if (t.enabled) {
                        m_allowedTracks.Add (t.id);
                    }
                }
            }
            return m_allowedTracks.Contains (trackId);
        }

        /// <summary>
        /// Starts from ALLOW and ORs in a flag for each problem, so several flags can be set at
        /// once. The sv_crazyNetworkTracks console switch marks a room as the wrong track whenever
        /// Random.value exceeds 0.5, roughly half the time.
        /// </summary>
        public static JOIN_FLAG GetJoinFlag (SmartfoxRoomOptions options) {
            JOIN_FLAG flag = JOIN_FLAG.ALLOW;
            if (string.IsNullOrEmpty (options.Version)) {
                flag |= JOIN_FLAG.EMPTY_V;
            }
            if (!NetworkController.InstanceGame.IsAllowCross (options.CurrentCrossPlayMask)) {
                flag |= JOIN_FLAG.CROSS_DISABLE;
            }
            if (options.Version != GameVersion.networkVersion) {
                flag |= JOIN_FLAG.WRONG_V;
            }
            if (!IsTrackIDAllowed (options.TrackID)) {
                flag |= JOIN_FLAG.WRONG_TRACK;
            }
            if (GameConsole.Bool["sv_crazyNetworkTracks"] && UnityEngine.Random.value > 0.5f) {
                flag |= JOIN_FLAG.WRONG_TRACK;
            }
            return flag;
        }

        /// <summary>
        /// With cross-play off locally or on the server, the room mask must equal the own platform
        /// mask exactly. Otherwise the player mask, the room mask and the own platform bits must
        /// share a bit. With platform 2 and player mask 7, room 6 gives 7 &amp; 6 &amp; 2 = 2
        /// (allowed) and room 5 gives 0 (refused).
        /// </summary>
        private bool IsAllowCross (int roomMask) {
            if (!prefs.globals.crossPlatformPlay || !WebConfigManager.ServerAllowCrossPlatform) {
                return roomMask == GameOverlay.Overlay.playerId.platformMask;
            }
            int playerMask = GetCurrentCrossPlayMask ();
            return ((playerMask & roomMask) & GameOverlay.Overlay.playerId.platformMask) != 0;
        }

        public bool JoinRoom (string roomID) {
            FillLocalPlayerData ();
            isMatchmaking = false;

            // The id is looked up as a room Name, and a room created with a password has that
            // password as its Name, so a miss is reported as a wrong room password.
            var roomLobbyInfo = m_lobby.GetRoomByName (roomID);
            if (roomLobbyInfo != null) {
                SmartfoxRoomOptions options = roomLobbyInfo.options;
                // A room made with a different mod is refused; the hint is shown only while a
                // BaseGameState is current, and its text depends on whether the local model is
                // valid.
                if (options.ModName != ModelValidator.modelName) {
                    UILockInputContext.DisableLock ();
                    if (States.current as BaseGameState != null) {
                        if (ModelValidator.isValid) {
                            UIMessageBox.ShowHint ("", LocalizationKeys.mod_wrong_version_info.Localized (), LocalizationKeys.mod_wrong_version.Localized ());
                        } else {
                            UIMessageBox.ShowHint ("", LocalizationKeys.mod_wrong_version_info2.Localized (), LocalizationKeys.mod_wrong_version.Localized ());
                        }
                    }
                    return false;
                }
                // Flag-32 rooms first lose the tire controllers. They also refuse a car that still
                // has unresolved network parts.
                ValidatePlayerData ((((byte) options.RoomSettings) & 32) > 0);
                if (((byte) options.RoomSettings & 32) > 0) {
                    if (LocalPlayer.PlayerProperties.VisualSettings.networkparts.Count > 0) {
                        if (States.current as BaseGameState != null) {
                            UILockInputContext.DisableLock ();
                            UIMessageBox.ShowHint ("", LocalizationKeys.mod_wrong_version_info2.Localized (), LocalizationKeys.mod_wrong_version.Localized ());
                        }
                        return false;
                    }
                }
            }
            else {
                UILockInputContext.DisableLock ();
                GUICommonGodVoice.ShowText (LocalizationKeys.wrong_room_pass.Localized (), 3f, null, false);
                return false;
            }
            // The entry flags are set only when the lobby accepts the join request; the room
            // itself arrives later through OnJoinedRoom.
            if (m_lobby.JoinRoom (roomID)) {
                m_firstRoomEnter = true;
                m_chatConnected = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins a room on an explicit host and port, bypassing the lobby room-list checks JoinRoom
        /// performs.
        /// </summary>
        public void JoinByMeta (string roomId, string host, int port, bool matchmaking) {
            isMatchmaking = matchmaking;
            FillLocalPlayerData ();
            m_lobby.JoinByMeta (roomId, host, port);
            m_firstRoomEnter = true;
            m_chatConnected = false;
        }

        /// <summary>
        /// Must run after m_client is assigned. Dropping the lobby here is what makes State and
        /// Update switch over to the room client.
        /// </summary>
        private void initializeClientAfetrEnterRoom () {
            if (m_lobby != null) {
                m_lobby.Disconnect (m_client);
                m_lobby = null;
            }
            m_client.InternalError += OnInternalError;
            m_client.AuthenticationError += OnAuthenticationError;
            m_client.JoinedRoom += OnJoinedRoom;
            m_client.RoomOptionsChanged += OnRoomOptionsChanged;
            m_client.UserVariablesUpdate += OnUserVariablesUpdate;
            m_client.JoinRoomError += OnRoomJoinedError;
            m_client.StateChanged += OnStateChanged;
            m_client.PlayerJoined += OnPlayerJoined;
            m_client.PlayerLeft += OnPlayerLeft;
            m_client.RoomMessage += OnRoomMessage;
            m_client.ServerCommand += OnServerMessage;
            m_client.SocketError += OnSocketError;
        }

        /// <summary>
        /// Without a lobby this tears down the connection instead. Otherwise it releases all
        /// players and asks the lobby to create a room with the last options.
        /// </summary>
        public void RestoreRoom () {
            if (m_lobby == null) {
                Disconnect ();
                return;
            }
            foreach (NetworkPlayer player in Players) {
                player.OnLeave ();
            }
            Players.Clear ();
            m_playersByNetworkId.Clear ();
            m_invitedFriends.Clear ();
            m_lobby.CreateRoom (lastRoomOptions);
        }

        /// <summary>
        /// Makes the next RoomFound run the first-entry work again: collisions, stats reset and
        /// OnGameConnect.
        /// </summary>
        public void PrepareForChangeMap()
        {
            m_firstRoomEnter = true;
        }

        /// <summary>
        /// Builds the player list from the server's room list with the local player at index 0 and
        /// elects the lowest user id as master. For ids 12 (self), 8 and 15 this gives Players [12,
        /// 8, 15] with master 8. The id index is not cleared here; OnJoinedRoom relies on RoomLost
        /// having cleared it.
        /// </summary>
        private void RoomFound () {
            if (m_isInRoom) {
                return;
            }
            m_chatConnected = false;
            m_isInRoom = true;
            // The server's room options replace the ones used for creation, so later restores and
            // LoadRace use what the server reports.
            SmartfoxRoomOptions lastRoomOptions = m_client.RoomOptions;
            this.lastRoomOptions = lastRoomOptions;
            Players.Clear ();
            int networkID = int.MaxValue;
            MasterPlayer = null;
            foreach (User user in m_client.CurrentRoom.PlayerList) {
                NetworkPlayer player = CreatePlayer (m_client.SelfUser.Id == user.Id, new SmartfoxPlayerProperties (user));
                player.NetworkID = user.Id;
                player.IsMasterClient = false;
                m_playersByNetworkId [player.NetworkID] = player;
                if (m_client.SelfUser.Id == user.Id) {
                    Players.Insert (0, player);
                    LocalPlayer = player;
                } else {
                    Players.Add (player);
                    Overlay.instance.SetPlayedWith (player.PlayerId);
                }
                if (user.Id < networkID) {
                    networkID = user.Id;
                    MasterPlayer = player;
                }
            }
            // Falls back to the local player when the room list was empty.
            MasterPlayer = (MasterPlayer ?? LocalPlayer);
            MasterPlayer.IsMasterClient = true;
            if (m_firstRoomEnter) {
                // Bit 16 of the room settings turns collisions on.
                GameConsole.SetCollisions ((((byte) lastRoomOptions.RoomSettings) & 16) > 0);
                m_firstRoomEnter = false;
                stats.Clear ();
                systems.OnGameConnect ();
            }
            systems.OnReconnect ();
        }

        /// <summary>
        /// Notifies systems before players are released. LocalPlayer stays as master with NetworkID
        /// -1 until the next RoomFound.
        /// </summary>
        private void RoomLost () {
            if (!m_isInRoom) {
                return;
            }
            systems.GameLost ();
            foreach (NetworkPlayer player in Players) {
                player.OnLeave ();
            }
            MasterPlayer = LocalPlayer;
            Players.Clear ();
            m_playersByNetworkId.Clear ();
            m_invitedFriends.Clear ();
            LocalPlayer.NetworkID = -1;
            m_chatConnected = false;
            m_isInRoom = false;
        }

        /// <summary>
        /// Rebuilds the local player's properties from saved prefs on every call. The profile and
        /// visuals come through Copy, and the visuals are converted to network parts. The premium
        /// flag is read from the Steam subscription manager only when showing premium status is
        /// enabled.
        /// </summary>
        private void FillLocalPlayerData () {
            var carSettings = this.prefs.carSettings;
            var globals = this.prefs.globals;
            int profileId = carSettings.GetProfileIdForCar (globals.lastCarId);
            SmartfoxPlayerProperties props = new SmartfoxPlayerProperties ();
            props.Name = this.prefs.playerProfile.name;
            props.CarId = globals.lastCarId;
            props.ProfileId = profileId;
            props.PlayerID = this.prefs.playerProfile.id;
            props.CrossPlayMask = GetCurrentCrossPlayMask ();
            props.Profile = carSettings.GetProfileInfo (profileId).Copy ();
            props.VisualSettings = carSettings.GetVisualForCar (globals.lastCarId).Copy ().MutateToNetworkParts ();
            var overlay = Overlay.instance;
            var steamOverlay = overlay as SteamOverlay;
            props.Premium = globals.showPrimiumStatus ? steamOverlay.steamSubscribtionManager.hasSubscription : false;
            // The constructor already creates LocalPlayer, so normally only its properties are
            // replaced here.
            if (LocalPlayer == null) {
                LocalPlayer = CreatePlayer (true, props);
                LocalPlayer.PlayerId = this.prefs.playerProfile.id;
            } else {
                LocalPlayer.PlayerProperties = props;
            }
        }

        /// <summary>
        /// Removes the front and rear tire-type controllers from the local profile only when the
        /// flag is set and a local player exists.
        /// </summary>
        private void ValidatePlayerData (bool championshipMode) {
            if (!championshipMode || LocalPlayer == null) {
                return;
            }
            var profile = LocalPlayer.PlayerProperties.Profile;
            profile.controllers.Remove ("front_tire_type");
            profile.controllers.Remove ("rear_tire_type");
        }

        /// <summary>
        /// Does nothing while a race is already loading. A mod name of the form "#&lt;number&gt;"
        /// loads an external race: "#42" gives id 42. Any other name, or "#" followed by something
        /// that is not a number, loads the room's local track instead. Either path reloads only
        /// when no race is current or the id differs.
        /// </summary>
        public void LoadRace () {
            int lastTrackId = lastRoomOptions.TrackID;
            if (States.mainCurrent as LoadRaceState != null) {
                return;
            }

            var cur = States.mainCurrent as SyncNetFreerideRaceModeState;
            string modelName = lastRoomOptions.ModName;
            ulong id = 0uL;
            if (!string.IsNullOrEmpty (modelName) && modelName.StartsWith ("#") && ulong.TryParse (modelName.Substring (1), out id)) {
                if (cur == null || prefs.globals.lastExternalID != id) {
                    prefs.globals.lastExternalID = id;
                    SoundController.Play2DUISound (SoundSample.RaceStart);
                    States.State<LoadRaceState> ().LoadExternalRace (id, LoadRaceState.StartArgs.LoadingType.Normal);
                    // A one-shot subscription: systems hear about the loaded race only if the
                    // network controller is still active by then.
                    GameEvents.OnRaceLoaded.Subscribe (GameEventFlag.OneCall, (GameEvents.EventInfo e) => {
                        if (NetworkController.IsActive) {
                            systems.OnRaceLoaded ();
                        }
                    });
                }
            } else if (cur == null || prefs.globals.lastTrackId != lastTrackId) {
                SoundController.Play2DUISound (SoundSample.RaceStart);
                prefs.globals.lastTrackId = lastTrackId;
                prefs.stats.SetLastRaceModeForTrack (prefs.globals.lastTrackId, RaceMode.NetworkFreeride);
                States.State<LoadRaceState> ().LoadLocalRace ();
                GameEvents.OnRaceLoaded.Subscribe (GameEventFlag.OneCall, (GameEvents.EventInfo e) => {
                    if (NetworkController.IsActive) {
                        systems.OnRaceLoaded ();
                    }
                });
            }
        }

        public void DebugReturn (string message) {
            GameLog.Print (AlertLevel.Notify, "Photon", message);
        }

        /// <summary>
        /// A connection-level failure drops the lobby and the client completely before the warning
        /// is logged.
        /// </summary>
        public void OnSocketError (short code, string message) {
            Disconnect ();
            Debug.LogWarning ("Exception on connection level: " + code + " " + message);
        }

        /// <summary>
        /// Callbacks for the same command are combined into one delegate, so subscribing the same
        /// action twice makes it run twice.
        /// </summary>
        public void SubscribeOnServerCommand (string cmd, Action<ISFSObject> action) {
            if (m_serverCommandsHandler.TryGetValue (cmd, out var handler)) {
                m_serverCommandsHandler [cmd] = handler + action;
            } else {
                m_serverCommandsHandler.Add (cmd, action);
            }
        }

        /// <summary>
        /// This and every Send method below need a room client, so they only work after a room has
        /// been entered.
        /// </summary>
        public void SendServerCommand (string cmd, ISFSObject data) {
            m_client.SendServerCommand (cmd, data);
        }

        /// <summary>
        /// Realtime data is sent unreliably; the overload below limits delivery to the single
        /// network id given.
        /// </summary>
        public void SendRealtimeData (SmartfoxDataPackage data) {
            m_client.Send (data, false);
        }

        public void SendRealtimeData (SmartfoxDataPackage data, int receiver) {
            m_client.Send (data, false, new int [ ] { receiver });
        }

        public void SendOthers (SmartfoxDataPackage data, bool reliable) {
            m_client.Send (data, reliable);
        }

        public void SendOthers (SmartfoxDataPackage data, bool reliable, int[ ] receivers) {
            m_client.Send (data, reliable, receivers);
        }

        public void SendIncludeSelf (SmartfoxDataPackage data, bool reliable) {
            m_client.SendIncludingSelf (data, reliable);
        }

        public void SendChangedRoomOptions (SmartfoxRoomOptions options) {
            m_client.SendChangedRoomOptions (options);
        }

        public void SendRAW (IRequest data) {
            m_client.SendRAW (data);
        }

        /// <summary>
        /// Ignored outside a freeride race. A known user's properties are rebuilt from their server
        /// variables and passed, with the changed names, to the vote system.
        /// </summary>
        private void OnUserVariablesUpdate (SmartfoxRoomClient client, SFSUser user, HashSet<string> changed) {
            if (user == null) {
                return;
            }
            var cur = States.mainCurrent as SyncNetFreerideRaceModeState;
            if (!cur) {
                return;
            }
            if (m_playersByNetworkId.TryGetValue (user.Id, out var result)) {
                SmartfoxPlayerProperties properties = new SmartfoxPlayerProperties (user);
                result.PlayerProperties = properties;
                systems.Get<NetGameServerVoteSystem> ().OnUserPropsChanged (properties, changed);
            }
        }

        /// <summary>
        /// Changes for any room other than the current one are ignored.
        /// </summary>
        private void OnRoomOptionsChanged (SmartfoxRoomClient client, SmartfoxRoomOptions options, HashSet<string> changed) {
            if (CurrentRoom == null) {
                return;
            }
            Room current = CurrentRoom;
            if (options.Room.Id == current.Id) {
                systems.Get<NetGameServerVoteSystem> ().OnRoomPropsChanged (options, changed);
            }
        }

        /// <summary>
        /// Losing the current room or moving to Uninitialized or Disconnected triggers RoomLost;
        /// both conditions may hold at once, which is harmless because RoomLost does nothing when
        /// not in a room.
        /// </summary>
        private void OnStateChanged (ClientState previousState, ClientState newState) {
            if (this.m_client != null && this.m_client.CurrentRoom == null)
                RoomLost ();
            if (newState == ClientState.Uninitialized || newState == ClientState.Disconnected)
                RoomLost ();
        }

        /// <summary>
        /// Ticks only the room client, even while a lobby exists, unlike Update.
        /// </summary>
        public void Service () {
            if (m_client != null) {
                m_client.Update ();
            }
        }
    }
}
