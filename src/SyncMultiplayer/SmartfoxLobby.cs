/*
 * Finds and joins multiplayer rooms: a master server is polled over HTTP for game nodes and their
 * rooms, and a room client connection is opened to the node hosting the chosen room. Connect
 * starts the first poll. Update must then run every frame: it repeats the poll on a timer while no
 * game room is current, drives each node client, and sends the real join once the target node
 * reaches its lobby. JoinRoom, JoinByMeta and a successful CreateRoom all connect to one node,
 * drop the others and store the room to join. A join still pending after the timeout raises
 * JoinRoomError and disconnects every node.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using SimpleJSON;

using Sfs2X.Entities.Data;
using Sfs2X.Util;

using UnityEngine;

namespace SyncMultiplayer {
	public class SmartfoxLobby {
		/// <summary>
		/// One joinable room from the master server list, together with the address of the node
		/// that hosts it.
		/// </summary>
		public class RoomLobbyInfo {
			public string publicIp;
			public int port;

			public SmartfoxRoomOptions options;
		}

		public const string ZONE = "SteamRealtime";
		/// <summary>
		/// Seconds between sending a join request and Update giving up. It is compared against
		/// unscaled time, so pausing or slowing game time does not stretch it.
		/// </summary>
		private const float JOIN_TIMEOUT = 15.0f;
		private float m_joinTimeOut;

		/// <summary>
		/// Interval in milliseconds between list polls; each successful reply replaces it with that
		/// reply's refresh rate.
		/// </summary>
		private TimeKeeper m_refreshTimer = new(3000);

		/// <summary>
		/// Node connections. This is null until the first ConnectToNode, and once a join starts it
		/// holds only the node being joined.
		/// </summary>
		public List<SmartfoxRoomClient> Nodes { get; private set; }
		/// <summary>
		/// Every room from the last poll, whereas Rooms keeps only the rooms whose join flag is
		/// zero.
		/// </summary>
		public List<RoomLobbyInfo> UnfilteredRooms { get; private set; }
		public List<RoomLobbyInfo> Rooms { get; private set; }
		public ClientState State { get; private set; }

		private string m_nickname;
		private SmartfoxPlayerProperties m_playerProperties;
		/// <summary>
		/// Node whose join request is in flight; while it is non-null, Update runs the join
		/// timeout.
		/// </summary>
		private SmartfoxRoomClient nodeTryingToJoinRoom;
		/// <summary>
		/// Node that must finish reaching its lobby before idToJoinRoom is joined on it; Update
		/// clears it once the join has been sent.
		/// </summary>
		private SmartfoxRoomClient nodeToJoinRoom;
		private string idToJoinRoom;
		/// <summary>
		/// True while a lobby poll awaits its reply, so Update never starts a second poll.
		/// </summary>
		private bool m_refreshLock;

		public event ErrorDelegate AuthenticationError;
		public event NoArgsEvent JoinedLobby;
		public event RoomUpdateEvent RoomUpdated;
		public event RoomEvent RoomAdded;
		public event RoomEvent RoomRemoved;
		public event RoomEvent JoinedRoom;
		public event ErrorDelegate JoinRoomError;
		public event ErrorDelegate CreateRoomError;

		public SmartfoxLobby(string nickname, SmartfoxPlayerProperties playerProperties) {
			Rooms = new List<RoomLobbyInfo>();
			UnfilteredRooms = new List<RoomLobbyInfo>();

			m_nickname = nickname;
			m_playerProperties = playerProperties;
			State = ClientState.Uninitialized;

			m_refreshLock = false;
			m_refreshTimer.Reset();
			m_refreshTimer.ShouldExecute = false;
		}

		public void Connect() {
			UpdateRoomList();
			State = ClientState.StartedConnection;
		}

		/// <summary>
		/// Posts the player token to the master lobby endpoint. A missing or empty node list counts
		/// as failure and raises AuthenticationError with code 0. A success rebuilds both room
		/// lists and sets the poll interval.
		/// </summary>
		private void UpdateRoomList() {
			var args = argsMpToken();
			m_refreshLock = true;
			masterClient().CallPost<LobbyNodes>("lobby", (nodes, error) => {
				m_refreshLock = false;
				if (nodes == null || nodes.nodes == null || nodes.nodes.Count == 0) {
					State = ClientState.Uninitialized;
					GameLog.Print(AlertLevel.Error, "Multiplayer", "Multiplayer master server lobby: void nodes", null);
					if (AuthenticationError != null) {
						AuthenticationError(0, "Multiplayer master server lobby: void nodes");
					}
					return;
				}
				else if (error.type == Error.EType.None) {
					// The refresh rate is in seconds with a floor of three: 1.5 gives 3000 ms and
					// 4.2 gives 4200 ms.
					m_refreshTimer.Interval = Mathf.RoundToInt(Mathf.Max(3.0f, nodes.refreshRate) * 1000f);
					UpdateRoomList(nodes);
					State = ClientState.JoinedLobby;
				}
				else {
					State = ClientState.Uninitialized;
					GameLog.Print(AlertLevel.Error, "Multiplayer", "Multiplayer master server lobby: " + error.debugMessage, null);
					if (AuthenticationError != null) {
						AuthenticationError(0, error.code + $" {error.debugMessage}");
					}
				}
			}, null, args, null);
		}

		public void Update() {
			// Polls only when no game room is current and no earlier poll is still pending.
			if (NetworkController.InstanceGame.CurrentRoom == null && !m_refreshLock && m_refreshTimer.ShouldExecute) {
				m_refreshTimer.Reset();
				UpdateRoomList();
			}

			if (Nodes != null && Nodes.Count > 0) {
				for (int q = 0; q < Nodes.Count; ++q) {
					SmartfoxRoomClient node = Nodes[q];
					node.Update();

					// The join waits until the node has logged in and reached its lobby state. The
					// join is sent once, and any exception it throws is discarded.
					if (node == nodeToJoinRoom && node.IsConnected()) {
						try {
							JoinRoom(nodeToJoinRoom, idToJoinRoom);
						}
						catch {
						}
						nodeToJoinRoom = null;
					}
				}

				// The timeout is only checked while nodes exist; when it expires, the join fails
				// with code 504 and every node is dropped.
				if (nodeTryingToJoinRoom != null && Time.unscaledTime > m_joinTimeOut) {
					SetJoinRoomErrorAndDisconnect(504, LocalizationKeys.unknown_error.Localized());
				}
			}
		}

		private void SetJoinRoomErrorAndDisconnect(short errorCode, string message) {
			OnJoinRoomError(errorCode, message);
			Disconnect(null);
		}

		/// <summary>
		/// Looks the room up by name among the filtered Rooms only, so a room hidden by its join
		/// flag returns false. Otherwise it starts connecting to the room's node and leaves the
		/// join to Update.
		/// </summary>
		public bool JoinRoom(string roomID) {
			RoomLobbyInfo room = GetRoomByName(roomID);
			if (room != null) {
				SmartfoxRoomClient node = ConnectToNode(room.publicIp, room.port);
				// Keeps only the new node; every earlier node is unsubscribed, disconnected and
				// destroyed.
				Disconnect(node);

				nodeToJoinRoom = node;
				idToJoinRoom = room.options.Name;

				return true;
			}
			return false;
		}

		/// <summary>
		/// Same deferred join as JoinRoom, but for a room known by id and address that need not
		/// appear in the polled list.
		/// </summary>
		public void JoinByMeta(string roomId, string ip, int port) {
			SmartfoxRoomClient node = ConnectToNode(ip, port);
			Disconnect(node);

			nodeToJoinRoom = node;
			idToJoinRoom = roomId;
		}

		/// <summary>
		/// Body sent to the master server, serialized as the room description JSON.
		/// </summary>
		private class MasterRoomCreationOptions {
			public string name;
			public Dictionary<string, string> publicAttributes;
			public Dictionary<string, string> privateAttributes;
		}

		private class MasterRoomCreatedInfo {
			public string roomId;
			public string name;
			public string publicIp;
			public int clientPort;
		}

		/// <summary>
		/// Asks the master server to find or create a room matching the options. The node address
		/// and name in its reply go to OnMasterRoomCreated, which joins the room the same way
		/// JoinRoom does. An empty name, or one lost in serialization, aborts with only a log
		/// entry.
		/// </summary>
		public void CreateRoom(SmartfoxRoomOptions options) {
			var args = argsMpToken();
			var createOptions = new MasterRoomCreationOptions();
			createOptions.name = options.Name;
			createOptions.publicAttributes = options.ToMasterServerRoomSettings();
			if (string.IsNullOrEmpty(createOptions.name)) {
				GameLog.Print(AlertLevel.Error, "System", "SmartfoxLobby>CreateRoom failed: generic error", null);
				return;
			}

			args.Add("description", JSON.Serialize(createOptions));
			args.Add("zone", ZONE);
			// Parses the JSON back to confirm the name survived serialization before anything is
			// sent.
			createOptions = JSON.Parse<MasterRoomCreationOptions>(args["description"]);
			if (string.IsNullOrEmpty(createOptions.name)) {
				GameLog.Print(AlertLevel.Error, "System", "SmartfoxLobby>CreateRoom failed: serializator error", null);
				return;
			}
			masterClient().CallPost<MasterRoomCreatedInfo>("getOrCreateRoomByDescription", (info, error) => {
				if (error.type == Error.EType.None) {
					OnMasterRoomCreated(info);
				} else {
					// A failure undoes the RoomCreating state that is set below.
					State = ClientState.JoinedLobby;
					GameLog.Print(AlertLevel.Error, "Multiplayer", "Multiplayer master server creating room: " + error.debugMessage, null);
					if (CreateRoomError != null) {
						CreateRoomError(0, error.guiMessage);
					}
				}
			}, null, args, null);

			// Set after the request is issued; NodeJoinedLobby keeps this state while the new node
			// logs in.
			State = ClientState.RoomCreating;
		}

		public RoomLobbyInfo GetRoomByName(string roomName) {
			return Rooms.Find((room) => {return (room.options.Name == roomName);});
		}

		/// <summary>
		/// Passing null drops every node, because no node equals null. Handlers are removed before
		/// disconnecting, so dropped nodes raise nothing further here, and errors from their
		/// disconnect or destroy are swallowed.
		/// </summary>
		public void Disconnect(SmartfoxRoomClient clientToKeepConnected) {
			if (Nodes != null) {
				Nodes
				.Where((node) => {return !node.Equals(clientToKeepConnected);})
				.Map((nodeClient) => {
					nodeClient.JoinedLobby -= NodeJoinedLobby;
					nodeClient.RoomOptionsChanged -= NodeRoomUpdated;
					nodeClient.RoomAdded -= NodeRoomAdded;
					nodeClient.RoomRemoved -= NodeRoomRemoved;
					nodeClient.AuthenticationError -= NodeAuthenticationError;
					nodeClient.InternalError -= NodeInternalError;
					nodeClient.SocketError -= NodeSocketError;
					nodeClient.ServerCommand -= NodeServerCommand;
					return nodeClient;
				})
				.ToList()
				.ForEach((node) => {
					try {
						node.Disconnect();
						node.Destroy();
					}
					catch {
					}
				});

				Nodes.Clear();

				if (clientToKeepConnected != null) {
					Nodes.Add(clientToKeepConnected);
				}
			}
		}

		private class LobbyNodes {
			public List<LobbySingleNodeInfo> nodes;
			public float refreshRate = 3.0f;
		}

		private class LobbySingleNodeInfo {
			public string publicIp;
			public int port;
			public List<RoomSingleInfo> rooms;
		}

		public class RoomSingleInfo {
			public string id;
			public string name;
			public int usersNumber;
			public Dictionary<string, string> properties;
		}

		/// <summary>
		/// Flattens each node's rooms into entries that carry that node's address; a node with a
		/// null room list adds nothing.
		/// </summary>
		private void UpdateRoomList(LobbyNodes info) {
			Rooms.Clear();
			foreach (var node in info.nodes) {
				if (node.rooms != null) {
					foreach (var room in node.rooms) {
						var roomInfo = new RoomLobbyInfo();
						roomInfo.publicIp = node.publicIp;
						roomInfo.port = node.port;
						roomInfo.options = new SmartfoxRoomOptions(room);
						Rooms.Add(roomInfo);
					}
				}
			}
			UnfilteredRooms.Clear();
			UnfilteredRooms.AddRange(Rooms);
			// Any nonzero join flag hides a room from Rooms, while it stays in UnfilteredRooms.
			Rooms.RemoveAll((RoomLobbyInfo r) => {
				if (NetworkGame.GetJoinFlag(r.options) != 0) {
					return true;
				}
				return false;
			});
			if (RoomAdded != null) {
				// Raised with both arguments null as the signal that the lists were rebuilt.
				RoomAdded(null, null);
			}
		}

		/// <summary>
		/// Creates a client with the player token, subscribes the lobby handlers, starts its
		/// connection to the zone and appends it to Nodes. The client cannot be joined through
		/// until it reports the lobby state.
		/// </summary>
		public SmartfoxRoomClient ConnectToNode(string host, int port) {
			var result = new SmartfoxRoomClient(m_nickname, mpToken(), host, port, m_playerProperties);
			result.JoinedLobby += NodeJoinedLobby;
			result.RoomOptionsChanged += NodeRoomUpdated;
			result.RoomAdded += NodeRoomAdded;
			result.RoomRemoved += NodeRoomRemoved;
			result.AuthenticationError += NodeAuthenticationError;
			result.InternalError += NodeInternalError;
			result.SocketError += NodeSocketError;
			result.ServerCommand += NodeServerCommand;

			result.Connect(ZONE);
			if (Nodes == null) {
				Nodes = new List<SmartfoxRoomClient>();
			}
			Nodes.Add(result);

			return result;
		}

		private void NodeServerCommand(string cmd, ISFSObject parameters) {
			// Only this one command is acted on, and only while a join is pending. It ends the
			// join with code 401 and drops every node.
			if (cmd != "na") {
				return;
			}
			if (nodeTryingToJoinRoom != null) {
				SetJoinRoomErrorAndDisconnect(401, LocalizationKeys.error_server_error.Localized());
			}
		}

		private void NodeJoinedLobby(SmartfoxClient client) {
			// A node reaching its lobby during room creation must not overwrite RoomCreating.
			if (State != ClientState.RoomCreating) {
				State = ClientState.JoinedLobby;
			}
			if (JoinedLobby != null) {
				JoinedLobby();
			}
		}

		private void NodeRoomUpdated(SmartfoxRoomClient client, SmartfoxRoomOptions options, HashSet<string> changedProps) {
			RoomUpdated(client, options);
		}

		private void NodeRoomAdded(SmartfoxRoomClient client, SmartfoxRoom room) {
			RoomAdded(client, room);
		}

		private void NodeRoomRemoved(SmartfoxRoomClient client, SmartfoxRoom room) {
			RoomRemoved(client, room);
		}

		private void OnMasterRoomCreated(MasterRoomCreatedInfo info) {
			SmartfoxRoomClient node = ConnectToNode(info.publicIp, info.clientPort);
			Disconnect(node);

			nodeToJoinRoom = node;
			idToJoinRoom = info.name;
		}

		/// <summary>
		/// Subscribes to the join result before sending the request, and starts the timeout that
		/// Update checks.
		/// </summary>
		private void JoinRoom(SmartfoxRoomClient nodeForRoom, string roomName) {
			nodeTryingToJoinRoom = nodeForRoom;
			m_joinTimeOut = Time.unscaledTime + JOIN_TIMEOUT;
			if (nodeTryingToJoinRoom != null) {
				nodeForRoom.JoinedRoom += OnNodeJoinedRoom;
				nodeForRoom.JoinRoomError += OnJoinRoomError;

				nodeForRoom.OpJoinRoom(roomName);
			} else {
				OnJoinRoomError(0, "Room not found!");
			}
		}

		/// <summary>
		/// Forwards success with the node that was joining, then unhooks both join handlers so
		/// later rooms on this node do not raise it again.
		/// </summary>
		private void OnNodeJoinedRoom(SmartfoxRoomClient client, SmartfoxRoom room) {
			if (nodeTryingToJoinRoom != null) {
				if (JoinedRoom != null) {
					JoinedRoom(nodeTryingToJoinRoom, room);
				}

				nodeTryingToJoinRoom.JoinedRoom -= OnNodeJoinedRoom;
				nodeTryingToJoinRoom.JoinRoomError -= OnJoinRoomError;
				nodeTryingToJoinRoom = null;
			}
		}

		/// <summary>
		/// Ends the pending join and returns to the lobby state; this method does not disconnect
		/// anything by itself.
		/// </summary>
		private void OnJoinRoomError(short code, string message) {
			State = ClientState.JoinedLobby;
			nodeTryingToJoinRoom = null;
			if (JoinRoomError != null) {
				JoinRoomError(code, message);
			}
		}

		private void NodeAuthenticationError(short code, string message) {
			GameLog.Print(AlertLevel.Warning, "Multiplayer", $"Node authentication error, code: {code}, message:{message}", null);
		}

		/// <summary>
		/// Internal node errors fall back to the lobby state, while socket errors below mark the
		/// lobby as disconnected.
		/// </summary>
		private void NodeInternalError(string message) {
			State = ClientState.JoinedLobby;
			GameLog.Print(AlertLevel.Warning, "Multiplayer", "Node internal error:" + message, null);
		}

		private void NodeSocketError(short code, string message) {
			State = ClientState.Disconnected;
			GameLog.Print(AlertLevel.Warning, "Multiplayer", $"Node socket error, code: {code}, message:{message}", null);
		}

		private Dictionary<string, string> argsMpToken() {
			var result = new Dictionary<string, string>();
			result.Add("token", mpToken());
			return result;
		}

		/// <summary>
		/// JSON credential holding the game session token and a fixed authority value. It is sent
		/// both to the master server and to each node client.
		/// </summary>
		private string mpToken() {
			return "{\"token\":\"" + GameSync.token + "\", \"authority\":\"" + "STEAM" + "\"}";
		}

		/// <summary>
		/// Builds a new API client for every request; failures are logged here as well as being
		/// passed to each call's callback.
		/// </summary>
		private static ApiClient masterClient() {
			return new ApiClient(WebConfigManager.MultiplayerMasterServerUrl, (error) => {
				GameLog.Print(AlertLevel.Error, "Multiplayer", "Multiplayer master server: " + error.debugMessage, null);
			});
		}
	}
}
