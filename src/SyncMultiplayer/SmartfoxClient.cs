/*
 * Wraps a SmartFox connection into one client that drives a fixed sequence: connect, log in with a
 * token, subscribe to the "default" room group as a lobby, publish player variables, then join
 * rooms and exchange messages. Each server event goes through a private handler, which updates
 * State and forwards a simplified call to the ISmartfoxEventsHandler given at construction.
 * Because ThreadSafeMode is on, events are queued and only dispatched when Update calls
 * ProcessEvents, so Update must be called regularly. Messages go out reliably as object messages
 * or unreliably as UDP extension requests, and incoming unreliable packets are filtered by packet
 * id and sender.
 */
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SyncMultiplayer
{
    /// <summary>
    /// State moves Uninitialized → StartedConnection → ConnectedToGameserver → Authenticated →
    /// JoinedLobby → Joined on success, and falls back to Disconnected or Uninitialized on errors.
    /// </summary>
    public class SmartfoxClient
    {
        private const string REALTIME_DATA_CMD = "1";
        private const string NOT_ALLOWED_ENTER_CMD = "na";
        /// <summary>
        /// Subscribe error code that OnJoinLobbyError treats as success rather than a failure.
        /// </summary>
        private const short ERROR_ALREADY_SUBSCRIBED = 24;
        /// <summary>
        /// Key under which the unreliable path stores the sender's user id, because extension
        /// responses carry no sender of their own.
        /// </summary>
        private const string REALTIME_DATA_USER_KEY = "_";
        private const string REALTIME_DATA_RECIPIENTS = "rs";
        private string m_nickname;
        private string m_token;
        private string m_zone;
        private SmartfoxPlayerProperties m_playerProperties;
        private ISmartfoxEventsHandler m_eventsHandler;
        /// <summary>
        /// Highest realtime packet id accepted so far; it starts at 0, so a packet whose id is 0 or
        /// below is never delivered.
        /// </summary>
        private long m_lastPacketReceived;

        public SmartFox Sfs { get; private set; }
        public ClientState State { get; private set; }

        public SmartfoxClient(string nickname, string token, ISmartfoxEventsHandler eventsHandler,
            SmartfoxPlayerProperties playerProperties)
        {
            m_nickname = nickname;
            m_token = token;
            m_playerProperties = playerProperties;
            m_eventsHandler = eventsHandler;
            bool debug = false;
            // All listeners are registered before any Connect call, so no early event is missed.
            Sfs = new SmartFox(debug);
            Sfs.ThreadSafeMode = true;
            Sfs.AddEventListener(SFSEvent.CONNECTION, new EventListenerDelegate(OnConnection));
            Sfs.AddEventListener(SFSEvent.CONNECTION_LOST, new EventListenerDelegate(OnConnectionLost));
            Sfs.AddEventListener(SFSEvent.LOGIN, new EventListenerDelegate(OnLogin));
            Sfs.AddEventListener(SFSEvent.LOGIN_ERROR, new EventListenerDelegate(OnLoginError));
            Sfs.AddEventListener(SFSEvent.ROOM_GROUP_SUBSCRIBE, new EventListenerDelegate(OnJoinLobby));
            Sfs.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, new EventListenerDelegate(OnUserVariableUpdate));
            Sfs.AddEventListener(SFSEvent.ROOM_GROUP_SUBSCRIBE_ERROR, new EventListenerDelegate(OnJoinLobbyError));
            Sfs.AddEventListener(SFSEvent.ROOM_ADD, new EventListenerDelegate(OnRoomAdd));
            Sfs.AddEventListener(SFSEvent.ROOM_REMOVE, new EventListenerDelegate(OnRoomRemoved));
            Sfs.AddEventListener(SFSEvent.ROOM_CREATION_ERROR, new EventListenerDelegate(OnRoomAddError));
            Sfs.AddEventListener(SFSEvent.ROOM_JOIN, new EventListenerDelegate(OnRoomJoin));
            Sfs.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, new EventListenerDelegate(OnRoomJoinError));
            Sfs.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, new EventListenerDelegate(OnRoomVariablesUpdate));
            Sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, new EventListenerDelegate(OnExtensionResponse));
            Sfs.AddEventListener(SFSEvent.OBJECT_MESSAGE, new EventListenerDelegate(OnObjectMessage));
            Sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, new EventListenerDelegate(OnUserEnterRoom));
            Sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, new EventListenerDelegate(OnUserExitRoom));
            Sfs.AddEventListener(SFSEvent.SOCKET_ERROR, new EventListenerDelegate(OnSocketError));
            Sfs.AddEventListener(SFSEvent.UDP_INIT, new EventListenerDelegate(OnUDPInit));

            // Both errors and warnings from the library's log reach the handler's OnInternalError.
            Sfs.AddLogListener(LogLevel.ERROR, new EventListenerDelegate(OnInternalError));
            Sfs.AddLogListener(LogLevel.WARN, new EventListenerDelegate(OnInternalError));
        }

        private void OnInternalError(BaseEvent evt)
        {
            m_eventsHandler.OnInternalError((string)evt.Params["message"]);
        }

        public void Connect(string host, int port, string zone)
        {
            // Only blocks a second call while a connection is in progress; after Disconnected or
            // any other state, calling Connect starts over.
            if (ClientState.StartedConnection == State)
                return;

            State = ClientState.StartedConnection;
            ConfigData data = new ConfigData();
            data.Host = host;
            data.Port = port;
            data.UdpHost = host;
            // UDP uses the same host on the next port, e.g. TCP 9933 gives UDP 9934.
            data.UdpPort = port + 1;
            data.Zone = zone;
            m_zone = zone;
            Sfs.Connect(data);
        }

        public void Update()
        {
            // With ThreadSafeMode on, every listener above runs inside this call on the caller's
            // thread.
            Sfs.ProcessEvents();
        }

        public void Disconnect()
        {
            Sfs.Disconnect();
        }

        public void JoinRoom(string roomName, string password)
        {
            Sfs.Send(new JoinRoomRequest(roomName, password));
        }

        public void LeaveRoom(Room room)
        {
            Sfs.Send(new LeaveRoomRequest(room));
        }

        public void SendServerCommand(string cmd, ISFSObject data)
        {
            Sfs.Send(new ExtensionRequest(cmd, data, Sfs.LastJoinedRoom));
        }

        /// <summary>
        /// Reliable sends go as object messages to the last joined room; unreliable ones go as a
        /// UDP extension request whose payload carries the sender id and an optional recipient id
        /// list.
        /// </summary>
        public void Send(ISFSObject data, bool reliable, ICollection<User> recipients = null)
        {
            // Without a joined room, the send is dropped and reported as a lost connection with
            // code 0.
            if (Sfs.LastJoinedRoom == null)
            {
                State = ClientState.Disconnected;
                m_eventsHandler.OnSocketError(0, "Connection lost");
                return;
            }

            if (reliable)
            {
                if (recipients == null)
                {
                    Sfs.Send(new ObjectMessageRequest(data, Sfs.LastJoinedRoom));
                }
                else
                {
                    Sfs.Send(new ObjectMessageRequest(data, Sfs.LastJoinedRoom, recipients));
                }
            }
            else
            {
                // This writes into the caller's data object, so the same object passed again
                // already contains the sender id.
                data.PutInt(REALTIME_DATA_USER_KEY, Sfs.MySelf.Id);

                if (recipients != null)
                {
                    // Recipients become a flat id array, e.g. users with ids 4 and 9 give [4, 9]
                    // under the recipients key.
                    int i = 0;
                    int[] ids = new int[recipients.Count];
                    foreach (var user in recipients)
                    {
                        ids[i++] = user.Id;
                    }
                    data.PutIntArray(REALTIME_DATA_RECIPIENTS, ids);
                }

                // The last argument asks the library to send this request over UDP, which needs
                // the InitUDP call made in OnLogin.
                Sfs.Send(new ExtensionRequest(REALTIME_DATA_CMD, data, Sfs.LastJoinedRoom, true));
            }
        }

        private void OnConnection(BaseEvent evt)
        {
            // A failed connect is reported through OnSocketError with code 0, the same channel as
            // socket failures.
            if (!(bool)evt.Params["success"])
            {
                State = ClientState.Disconnected;
                m_eventsHandler.OnSocketError(0, "Connection failed");
                return;
            }

            State = ClientState.ConnectedToGameserver;
            string token = m_token;
            ISFSObject data = new SFSObject();
            // The token travels in the login parameters object for the server to check.
            data.PutUtfString("token", token);
            Sfs.Send(new LoginRequest(m_nickname, "123", m_zone, data));
        }

        private void OnConnectionLost(BaseEvent evt)
        {
            State = ClientState.Disconnected;
            // Only logged here; the events handler is not told about this event.
            GameLog.Print(AlertLevel.Error, "Multiplayer", "Node connection lost");
        }

        private void OnLogin(BaseEvent evt)
        {
            State = ClientState.Authenticated;
            // UDP setup starts right after login, and its outcome arrives later in OnUDPInit.
            Sfs.InitUDP();
            Sfs.Send(new SubscribeRoomGroupRequest("default"));
        }

        private void OnLoginError(BaseEvent evt)
        {
            State = ClientState.Uninitialized;
            short errorCode = (short)evt.Params["errorCode"];
            string message = (string)evt.Params["errorMessage"];
            m_eventsHandler.OnLoginError(errorCode, message);
        }

        private void OnJoinLobby(BaseEvent evt)
        {
            State = ClientState.JoinedLobby;
            // The variables are set on the local user and sent to the server, so local reads match
            // before the server confirms them.
            ICollection<UserVariable> playerVariables = m_playerProperties.ToSfsVariables();
            Sfs.MySelf.SetVariables(playerVariables);
            Sfs.Send(new SetUserVariablesRequest(playerVariables));
            m_eventsHandler.OnJoinedLobby(this);
        }

        private void OnJoinLobbyError(BaseEvent evt)
        {
            State = ClientState.Uninitialized;
            short errorCode = (short)evt.Params["errorCode"];
            string message = (string)evt.Params["errorMessage"];
            if (errorCode == ERROR_ALREADY_SUBSCRIBED)
            {
                // State first drops to Uninitialized and is then set to JoinedLobby by
                // OnJoinLobby, so an existing subscription counts as success.
                OnJoinLobby(evt);
            }
            else
            {
                m_eventsHandler.OnLoginError(errorCode, message);
            }
        }

        private void OnRoomAdd(BaseEvent evt)
        {
            Room room = (Room)evt.Params["room"];
            m_eventsHandler.OnRoomAdded(room);
        }

        private void OnRoomRemoved(BaseEvent evt)
        {
            Room room = (Room)evt.Params["room"];
            m_eventsHandler.OnRoomRemoved(room);
        }

        private void OnRoomAddError(BaseEvent evt)
        {
            short errorCode = (short)evt.Params["errorCode"];
            string message = (string)evt.Params["errorMessage"];
            m_eventsHandler.OnRoomCreateError(errorCode, message);
        }

        private void OnRoomJoin(BaseEvent evt)
        {
            State = ClientState.Joined;
            Room room = (Room)evt.Params["room"];
            // Player variables are sent again on each room join, using a fresh ToSfsVariables
            // result.
            Sfs.Send(new SetUserVariablesRequest(m_playerProperties.ToSfsVariables()));
            m_eventsHandler.OnRoomJoined(room);
        }

        private void OnRoomJoinError(BaseEvent evt)
        {
            short errorCode = (short)evt.Params["errorCode"];
            string message = (string)evt.Params["errorMessage"];
            m_eventsHandler.OnRoomJoinError(errorCode, message);
        }

        private void OnRoomVariablesUpdate(BaseEvent evt)
        {
            Room room = (Room)evt.Params["room"];
            ICollection changedVars = (ICollection)evt.Params["changedVars"];
            // Changed variable names are copied into a set; an entry that is not a string is added
            // as null.
            HashSet<string> changed = new HashSet<string>();
            foreach (var v in changedVars)
            {
                changed.Add(v as string);
            }
            m_eventsHandler.OnRoomVariablesUpdate(room, changed);
        }

        private void OnUserVariableUpdate(BaseEvent evt)
        {
            SFSUser user = (SFSUser)evt.Params["user"];
            ICollection changedVars = (ICollection)evt.Params["changedVars"];
            HashSet<string> changed = new HashSet<string>();
            foreach (var v in changedVars)
            {
                changed.Add(v as string);
            }
            m_eventsHandler.OnUserVariablesUpdate(user, changed);
        }

        private void OnExtensionResponse(BaseEvent evt)
        {
            string cmd = (string)evt.Params["cmd"];

            // Any command other than the realtime one goes straight to OnServerCommand with no
            // packet-id check.
            if (!cmd.Equals(REALTIME_DATA_CMD))
            {
                m_eventsHandler.OnServerCommand(cmd, (ISFSObject)evt.Params["params"]);
                return;
            }

            long lastPacketId = (long)evt.Params["packetId"];

            // Stale or duplicate UDP packets are dropped; e.g. with last id 5, a packet with id 5
            // is dropped, while 7 is accepted and becomes the new last id.
            if (lastPacketId <= m_lastPacketReceived)
                return;

            m_lastPacketReceived = lastPacketId;

            if (Sfs.LastJoinedRoom == null)
            {
                State = ClientState.Disconnected;
                m_eventsHandler.OnSocketError(0, "Connection lost");
                return;
            }

            ISFSObject data = (ISFSObject)evt.Params["params"];
            int userId = data.GetInt(REALTIME_DATA_USER_KEY);

            // The server can send our own realtime packet back to us, and those echoes are skipped
            // here.
            if (userId == Sfs.MySelf.Id)
                return;

            // The sender is looked up in the last joined room; a user who is not in that room
            // gives a null sender.
            User sender = Sfs.LastJoinedRoom.GetUserById(userId);

            m_eventsHandler.OnRoomMessage((SFSUser)sender, data);
        }

        private void OnObjectMessage(BaseEvent evt)
        {
            SFSUser sender = (SFSUser)evt.Params["sender"];
            ISFSObject data = (ISFSObject)evt.Params["message"];
            m_eventsHandler.OnRoomMessage(sender, data);
        }

        private void OnUserEnterRoom(BaseEvent evt)
        {
            User user = (User)evt.Params["user"];
            Room room = (Room)evt.Params["room"];
            m_eventsHandler.OnPlayerJoinedRoom(user);
        }

        private void OnUserExitRoom(BaseEvent evt)
        {
            User user = (User)evt.Params["user"];
            Room room = (Room)evt.Params["room"];
            m_eventsHandler.OnPlayerLeftRoom(user);
        }

        private void OnUDPInit(BaseEvent evt)
        {
            // Only a failure is reported; a successful UDP init needs no action.
            if (!(bool)evt.Params["success"])
            {
                GameLog.Print(AlertLevel.FatalError, "Multiplayer", "UDP failed!");
                GUICommonGodVoice.ShowText("UDP failed!", 10f);
            }
        }

        private void OnSocketError(BaseEvent evt)
        {
            State = ClientState.Disconnected;
            short code = (short)evt.Params["errorCode"];
            string message = (string)evt.Params["errorMessage"];
            m_eventsHandler.OnSocketError(code, message);
        }

        public void Destroy()
        {
            // Listeners are removed first, then the handler is replaced with a no-op one, so no
            // queued or late event reaches the old handler.
            Sfs.RemoveAllEventListeners();
            m_eventsHandler = new SmartfoxEventsNOOPHandler();

            try
            {
                // Any exception from closing the socket is swallowed so Destroy always completes.
                Sfs.KillConnection();
            }
            catch { }
        }
    }
}
