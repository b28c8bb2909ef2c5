/*
 * Wraps one SmartfoxClient connection to a single game node. It passes itself to that client as
 * the events handler, and its On* methods turn those callbacks into C# events for lobby and game
 * code. Before reporting a joined room, it checks the room's join flag and leaves rooms this game
 * cannot use, raising JoinRoomError instead. It also tracks the options of its room, ignoring
 * variable updates for other rooms, and retries a join when creation reports that the room already
 * exists. It offers send helpers for room messages, server commands and room variables.
 */
using System.Linq;

using System.Collections.Generic;

using GameOverlay;

using Sfs2X.Entities;
using Sfs2X.Requests;
using Sfs2X.Entities.Data;

namespace SyncMultiplayer {
	public class SmartfoxRoomClient : ISmartfoxEventsHandler {
		
		public SmartfoxRoomOptions RoomOptions { get; private set; }
		public string Host { get; private set; }
		public int Port { get; private set; }
		private SmartfoxClient m_client;
		public ClientState State {
			get {return m_client.State;}
		}
		public Sfs2X.Entities.User SelfUser {
			get {return m_client.Sfs.MySelf;}
		}
		/// <summary>
		/// CurrentRoom and LastJoinedRoom both return the client's last joined room.
		/// </summary>
		public Sfs2X.Entities.Room CurrentRoom {
			get {return m_client.Sfs.LastJoinedRoom;}
		}
		public Sfs2X.Entities.Room LastJoinedRoom {
			get {return m_client.Sfs.LastJoinedRoom;}
		}
		public List<Sfs2X.Entities.Room> Rooms {
			get {return m_client.Sfs.RoomList;}
		}
		/// <summary>
		/// Room name from the last OpJoinRoom, reused when creation reports that the room already
		/// exists.
		/// </summary>
		private string m_roomName;

		public event InternalErrorReport InternalError;
		public event ErrorDelegate AuthenticationError;
		public event StateChanged StateChanged;
		public event ClientEvent JoinedLobby;
		public event RoomMessage RoomMessage;
		public event ServerCommand ServerCommand;
		public event PlayerEvent PlayerJoined;
		public event PlayerEvent PlayerLeft;
		public event RoomEvent JoinedRoom;
		public event RoomOptionsEvent RoomOptionsChanged;
		public event UserVariablesUpdate UserVariablesUpdate;
		public event ErrorDelegate JoinRoomError;
		public event ErrorDelegate CreateRoomError;
		public event RoomEvent RoomAdded;
		public event RoomEvent RoomRemoved;
		public event ErrorDelegate SocketError;

		private const short SAME_ROOM_ALREADY_EXISTS_CODE = 24;

		public SmartfoxRoomClient(
			string nickname,
			string token,
			string host,
			int port,
			SmartfoxPlayerProperties playerProperties) {
			m_client = new SmartfoxClient(nickname, token, this, playerProperties);

			Host = host;
			Port = port;
		}

		/// <summary>
		/// True only when the socket is neither connected nor still connecting, so a node
		/// mid-handshake does not count as dead.
		/// </summary>
		public bool IsConnectionDead() {
			return !m_client.Sfs.IsConnected && !m_client.Sfs.IsConnecting;
		}

		/// <summary>
		/// Connected here means the inner client has reached the lobby state, not merely opened a
		/// socket; the lobby waits for this before joining.
		/// </summary>
		public bool IsConnected() {
			return m_client.State == ClientState.JoinedLobby;
		}

		public Sfs2X.Entities.Room GetRoomByName(string name) {
			return m_client.Sfs.GetRoomByName(name);
		}

		public void Connect(string zone) {
			m_client.Connect(Host, Port, zone);
		}

		public void Disconnect() {
			m_client.Disconnect();
		}

		public void Update() {
			m_client.Update();
		}

		public void SendRAW(IRequest data) {
			m_client.Sfs.Send(data);
		}

		/// <summary>
		/// Sends only the changed room variables, and sends nothing when none have changed.
		/// </summary>
		public void SendChangedRoomOptions(SmartfoxRoomOptions options) {
			var roomVariables = options.ToChangedSfsVariables();
			if (roomVariables.Count > 0) {
				m_client.Sfs.Send(new SetRoomVariablesRequest(roomVariables));
			}
		}

		public void SendServerCommand(string cmd, Sfs2X.Entities.Data.ISFSObject data) {
			m_client.SendServerCommand(cmd, data);
		}

		public void Send(SmartfoxDataPackage data, bool reliable) {
			m_client.Send(data.ToDataPackage(), reliable, null);
		}

		/// <summary>
		/// Maps receiver ids to users of the current room before sending.
		/// </summary>
		public void Send(SmartfoxDataPackage data, bool reliable, int[] receivers) {
			var receiversSet = receivers.Map((id) => {return CurrentRoom.GetUserById(id);}).ToList();
			m_client.Send(data.ToDataPackage(), reliable, receiversSet);
		}

		/// <summary>
		/// Also raises RoomMessage locally, with this client's own user as the sender.
		/// </summary>
		public void SendIncludingSelf(SmartfoxDataPackage data, bool reliable) {
			Send(data, reliable);
			OnRoomMessage((Sfs2X.Entities.SFSUser)SelfUser, data);
		}

		public void OpJoinRoom(string roomID) {
			m_roomName = roomID;
			m_client.JoinRoom(roomID, "");
		}

		public void OnInternalError(string message) {
			GameLog.Print(AlertLevel.Error, "Multiplayer", "RoomClient internal error: " + message);
			if (InternalError != null) {
				InternalError(message);
			}
		}

		public void OnStateChanged(ClientState previousState, ClientState newState) {
			if (StateChanged != null) {
				StateChanged(previousState, newState);
			}
		}

		public void OnJoinedLobby(SmartfoxClient client) {
			if (JoinedLobby != null) {
				JoinedLobby(client);
			}
		}

		/// <summary>
		/// Stores the room's options and checks its join flag. Any flag other than ALLOW makes the
		/// client leave the room at once and raise JoinRoomError. The first matching flag, checked
		/// in the order version, cross-play mask, track, picks the message, and an unmatched flag
		/// is passed on as the error code.
		/// </summary>
		public void OnRoomJoined(Room room) {
			RoomOptions = new SmartfoxRoomOptions(room);
			var joinFlag = NetworkGame.GetJoinFlag(RoomOptions);
			if (joinFlag != JOIN_FLAG.ALLOW) {
				m_client.LeaveRoom(room);
				if (joinFlag.HasFlag(JOIN_FLAG.WRONG_V)) {
					JoinRoomError?.Invoke(0, "Error: wrong game version");
				}
				else if (joinFlag.HasFlag(JOIN_FLAG.CROSS_DISABLE)) {
					JoinRoomError?.Invoke(0, "Error: wrong room mask");
				}
				else if (joinFlag.HasFlag(JOIN_FLAG.WRONG_TRACK)) {
					JoinRoomError?.Invoke(0, "Error: wrong track id");
				}
				else {
					JoinRoomError?.Invoke((short)joinFlag, "Error: unknown");
				}
			}
			else if (JoinedRoom != null) {
				JoinedRoom(this, new SmartfoxRoom(room));
			}
		}

		public void OnUserVariablesUpdate(Sfs2X.Entities.SFSUser user, HashSet<string> changedProps) {
			if (UserVariablesUpdate != null) {
				UserVariablesUpdate(this, user, changedProps);
			}
		}

		/// <summary>
		/// Ignores a null room and, once options are held, any update for a room with a different
		/// name. Otherwise it replaces the stored options and forwards the changed keys.
		/// </summary>
		public void OnRoomVariablesUpdate(Room room, HashSet<string> changedProps)
		{
			if (room is null)
			{
				return;
			}

			var roomNewOptions = new SmartfoxRoomOptions(room);

			if (RoomOptions is not null && !RoomOptions.Name.Equals(roomNewOptions.Name))
			{
				return;
			}
			
			RoomOptions = roomNewOptions;
			
			if (RoomOptionsChanged is not null)
			{
				RoomOptionsChanged(this, RoomOptions, changedProps);
			}
		}

		public void OnRoomJoinError(short code, string message) {
			if (JoinRoomError != null) {
				JoinRoomError(code, message);
			}
		}

		/// <summary>
		/// Code 24 means the room already exists, so creation falls back to joining the name from
		/// the last OpJoinRoom; any other code is reported.
		/// </summary>
		public void OnRoomCreateError(short code, string message) {
			if (code == SAME_ROOM_ALREADY_EXISTS_CODE) {
				m_client.JoinRoom(m_roomName, "");
			}
			else if (CreateRoomError != null) {
				CreateRoomError(code, message);
			}
		}

		public void OnPlayerJoinedRoom(Sfs2X.Entities.User user) {
			if (PlayerJoined != null) {
				PlayerJoined(user);
			}
		}

		public void OnPlayerLeftRoom(Sfs2X.Entities.User user) {
			if (PlayerLeft != null) {
				PlayerLeft(user);
			}
		}

		/// <summary>
		/// Wraps raw room data in a SmartfoxDataPackage, which then takes the same RoomMessage path
		/// that SendIncludingSelf uses.
		/// </summary>
		public void OnRoomMessage(Sfs2X.Entities.SFSUser sender, ISFSObject data) {
			OnRoomMessage(sender, new SmartfoxDataPackage(data));
		}

		public void OnServerCommand(string cmd, ISFSObject parameters) {
			if (ServerCommand != null) {
				ServerCommand(cmd, parameters);
			}
		}

		public void OnRoomMessage(Sfs2X.Entities.SFSUser sender, SmartfoxDataPackage data) {
			if (RoomMessage != null) {
				RoomMessage(sender, data);
			}
		}

		/// <summary>
		/// Each callback builds a fresh SmartfoxRoom, which parses the room's options again.
		/// </summary>
		public void OnRoomAdded(Room room) {
			if (RoomAdded != null) {
				RoomAdded(this, new SmartfoxRoom(room));
			}
		}

		public void OnRoomRemoved(Room room) {
			if (RoomRemoved != null) {
				RoomRemoved(this, new SmartfoxRoom(room));
			}
		}

		public void OnLoginError(short code, string message) {
			if (AuthenticationError != null) {
				AuthenticationError(code, message);
			}
		}

		public void OnSocketError(short code, string message) {
			if (SocketError != null) {
				SocketError(code, message);
			}
		}

		public void Destroy() {
			m_client.Destroy();
		}

	}
}
