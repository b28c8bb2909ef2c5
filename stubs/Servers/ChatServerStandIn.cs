// Stand-in for the chat server (WebSocket on 127.0.0.1, binary protobuf frames): rooms, relay, history, per-user data, private messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Servers
{
    // Client -> server: a request envelope (written by the game's NetworkChat):
    //   1 op (1 enter, 2 leave, 3 say, 4 say private, 5 add user data, 6 remove user data), 2 messageToken (bytes),
    //   3 room name, 4 private target user id, 5 payload: enter ChsCreateRoomInfoDTO {1 credentials
    //   RtuAuthenticationCredentialsDTO {1 token, 2 authority, 3 userId, 4 userName}, 2 name}; say ChsContentItemDTO;
    //   user data ChsKeyValueDTO {1 key, 2 value}.
    // Server -> client: ChsOutcomingMessageDTO {1 id, 2 content, 3 type, 4 messageToken (echo of the request), 5 token
    //   (the room session token given on enter)}. Enter is answered by ACK with ChsEnterRoomInfoDTO {1 token
    //   ChsAuthorizedTokenDTO {4 token, 5 granted permissions, 8 user data ChsUserDataDTO {1 key, 2 values}, 9 userId},
    //   2 history ChsRoomHistoryItemDTO {1 id, 2 content, 3 type}, 3 users ChsUserInfoDTO {1 userId, 2 userName},
    //   4 attributes, 5 roomId}. Say goes to every member as USER_MESSAGE (author, name and time stamped by the server).
    //   A private message goes to the target's "private/<userId>" room; with no receiver: ERROR ChsErrorInfoDTO
    //   {1 errorType NO_MESSAGE_RECEIVERS(1), 2 message}.
    public class ChatServerStandIn
    {
        public const string HOST = "127.0.0.1";
        public const string PRIVATE_ROOM_PREFIX = "private/";

        private const int OP_ENTER = 1;
        private const int OP_LEAVE = 2;
        private const int OP_SAY = 3;
        private const int OP_SAY_PRIVATE = 4;
        private const int OP_ADD_USER_DATA = 5;
        private const int OP_REMOVE_USER_DATA = 6;

        private const int TYPE_USER_MESSAGE = 1;
        private const int TYPE_USER_ENTERS_ROOM = 2;
        private const int TYPE_USER_LEAVES_ROOM = 3;
        private const int TYPE_ACK = 5;
        private const int TYPE_ERROR = 6;

        private const int ERROR_NO_MESSAGE_RECEIVERS = 1;
        private const int ERROR_ROOM_NOT_FOUND = 3;
        private const int ERROR_BAD_CREDENTIALS = 4;
        private const int ERROR_BAD_REQUEST = 5;

        private static readonly int[] GRANTED_PERMISSIONS = { 1, 2, 3 };

        private class Session
        {
            public HttpListenerContext context;
            public WebSocket socket;
            public string userId;
            public string userName;
            public readonly Dictionary<string, byte[]> tokens = new Dictionary<string, byte[]>();
        }

        private class Member
        {
            public Session session;
            public byte[] token;
        }

        private class HistoryItem
        {
            public long id;
            public byte[] content;
            public int type;
            public string text;
        }

        private class ChatRoom
        {
            public string id;
            public string name;
            public readonly List<Member> members = new List<Member>();
            public readonly List<HistoryItem> history = new List<HistoryItem>();
        }

        private readonly object m_lock = new object();
        private readonly List<Session> m_sessions = new List<Session>();
        private readonly Dictionary<string, ChatRoom> m_rooms = new Dictionary<string, ChatRoom>();
        private readonly Dictionary<string, Dictionary<string, List<string>>> m_userData = new Dictionary<string, Dictionary<string, List<string>>>();
        private readonly LocalHttpListener m_http = new LocalHttpListener();
        private long m_nextMessageId;

        public int port { get; private set; }
        public int historySize = 50;

        public string url
        {
            get { return "ws://" + HOST + ":" + port + "/chat"; }
        }

        #region Start / stop

        // Listens on ws://127.0.0.1:port/chat with the port given (0: a free one; the master stand-in may hold the
        // same port) and returns the port.
        public int Start(int port = 0)
        {
            this.port = m_http.Start(HOST, port, "/chat/", "ChatServerStandIn", Accept);
            return this.port;
        }

        public void Stop()
        {
            lock (m_lock)
            {
                foreach (var s in m_sessions.ToArray())
                    s.socket.Abort();
                m_sessions.Clear();
                m_rooms.Clear();
            }
            m_http.Stop();
        }

        // On the listener's thread: anything but a WebSocket upgrade is refused.
        private void Accept(HttpListenerContext ctx)
        {
            if (!ctx.Request.IsWebSocketRequest)
            {
                ctx.Response.StatusCode = 400;
                ctx.Response.Close();
                return;
            }
            Task.Run(() => Serve(ctx));
        }

        private async Task Serve(HttpListenerContext ctx)
        {
            WebSocket socket;
            try
            {
                socket = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
            }
            catch (Exception)
            {
                return;
            }
            var session = new Session { context = ctx, socket = socket };
            lock (m_lock)
                m_sessions.Add(session);
            var buffer = new byte[64 * 1024];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var frame = new List<byte>();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        frame.AddRange(new ArraySegment<byte>(buffer, 0, result.Count));
                    }
                    while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
                        break;
                    }
                    if (result.MessageType == WebSocketMessageType.Binary)
                    {
                        lock (m_lock)
                            Handle(session, frame.ToArray());
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (m_lock)
                RemoveSession(session);
        }

        private void RemoveSession(Session session)
        {
            if (!m_sessions.Remove(session))
                return;
            foreach (string room in session.tokens.Keys.ToArray())
                Leave(session, room);
        }

        #endregion

        #region Protocol

        private void Send(Session session, int type, byte[] content, byte[] messageToken, byte[] token, long id = 0)
        {
            byte[] frame = new ProtoWriter().Int(1, id).Bytes(2, content).Int(3, type).Bytes(4, messageToken).Bytes(5, token).ToArray();
            try
            {
                session.socket.SendAsync(new ArraySegment<byte>(frame), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
            }
            catch (Exception)
            {
                session.socket.Abort();
            }
        }

        private void SendError(Session session, int errorType, string message, byte[] messageToken, byte[] token)
        {
            byte[] error = new ProtoWriter().Int(1, errorType).String(2, message).ToArray();
            Send(session, TYPE_ERROR, error, messageToken, token);
        }

        private void Handle(Session session, byte[] data)
        {
            List<ProtoField> request;
            try
            {
                request = ProtoReader.Parse(data);
            }
            catch (Exception)
            {
                SendError(session, ERROR_BAD_REQUEST, "Malformed request", null, null);
                return;
            }
            int op = (int)ProtoReader.Int(request, 1);
            byte[] messageToken = ProtoReader.Bytes(request, 2);
            string room = ProtoReader.String(request, 3);
            byte[] payload = ProtoReader.Bytes(request, 5);
            if (op != OP_ENTER && session.userId == null)
            {
                SendError(session, ERROR_BAD_CREDENTIALS, "Not authenticated", messageToken, null);
                return;
            }
            switch (op)
            {
                case OP_ENTER: Enter(session, payload, messageToken); break;
                case OP_LEAVE:
                    byte[] token;
                    session.tokens.TryGetValue(room, out token);
                    Leave(session, room);
                    Send(session, TYPE_ACK, null, messageToken, token);
                    break;
                case OP_SAY: Say(session, room, payload, messageToken); break;
                case OP_SAY_PRIVATE: SayPrivate(session, ProtoReader.String(request, 4), payload, messageToken); break;
                case OP_ADD_USER_DATA:
                case OP_REMOVE_USER_DATA:
                    ChangeUserData(session.userId, payload, op == OP_ADD_USER_DATA);
                    Send(session, TYPE_ACK, null, messageToken, null);
                    break;
                default:
                    SendError(session, ERROR_BAD_REQUEST, "Unknown operation " + op, messageToken, null);
                    break;
            }
        }

        private void Enter(Session session, byte[] payload, byte[] messageToken)
        {
            List<ProtoField> info = ProtoReader.Parse(payload);
            List<ProtoField> credentials = ProtoReader.Parse(ProtoReader.Bytes(info, 1));
            string name = ProtoReader.String(info, 2);
            string userId = ProtoReader.String(credentials, 3);
            if (string.IsNullOrEmpty(ProtoReader.String(credentials, 1)) || string.IsNullOrEmpty(userId)
                || (session.userId != null && session.userId != userId))
            {
                SendError(session, ERROR_BAD_CREDENTIALS, "Bad credentials", messageToken, null);
                return;
            }
            if (string.IsNullOrEmpty(name))
            {
                SendError(session, ERROR_ROOM_NOT_FOUND, "Room name is empty", messageToken, null);
                return;
            }
            session.userId = userId;
            session.userName = ProtoReader.String(credentials, 4);
            if (session.tokens.ContainsKey(name))
                Leave(session, name);

            ChatRoom room;
            if (!m_rooms.TryGetValue(name, out room))
                m_rooms[name] = room = new ChatRoom { id = Guid.NewGuid().ToString("N"), name = name };
            byte[] token = new byte[16];
            RandomNumberGenerator.Fill(token);
            byte[] userInfo = UserInfo(session);
            foreach (var m in room.members)
                Send(m.session, TYPE_USER_ENTERS_ROOM, userInfo, null, m.token, ++m_nextMessageId);
            room.members.Add(new Member { session = session, token = token });
            session.tokens[name] = token;

            var authorized = new ProtoWriter().Bytes(4, token).PackedInts(5, GRANTED_PERMISSIONS);
            foreach (var kv in UserData(userId))
            {
                var collection = new ProtoWriter().String(1, kv.Key);
                foreach (string value in kv.Value)
                    collection.Field(2, Encoding.UTF8.GetBytes(value));
                authorized.Message(8, collection);
            }
            authorized.String(9, userId);
            var enter = new ProtoWriter().Message(1, authorized);
            foreach (var item in room.history)
                enter.Message(2, new ProtoWriter().Int(1, item.id).Bytes(2, item.content).Int(3, item.type));
            foreach (var m in room.members)
                enter.Field(3, UserInfo(m.session));
            enter.Message(4, new ProtoWriter().String(1, "name").String(2, room.name));
            enter.String(5, room.id);
            Send(session, TYPE_ACK, enter.ToArray(), messageToken, token);
        }

        private static byte[] UserInfo(Session session)
        {
            return new ProtoWriter().String(1, session.userId).String(2, session.userName).ToArray();
        }

        private void Leave(Session session, string name)
        {
            ChatRoom room;
            session.tokens.Remove(name);
            if (!m_rooms.TryGetValue(name, out room))
                return;
            room.members.RemoveAll(m => m.session == session);
            byte[] userInfo = UserInfo(session);
            foreach (var m in room.members)
                Send(m.session, TYPE_USER_LEAVES_ROOM, userInfo, null, m.token, ++m_nextMessageId);
        }

        // Author, name and time come from the session, whatever the client wrote.
        private byte[] Stamp(Session session, byte[] content)
        {
            var stamped = new ProtoWriter()
                .String(2, session.userId)
                .String(3, session.userName)
                .Int(5, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            foreach (var f in ProtoReader.Parse(content))
                if (f.number != 2 && f.number != 3 && f.number != 5)
                    stamped.Raw(f);
            return stamped.ToArray();
        }

        private void Say(Session session, string name, byte[] payload, byte[] messageToken)
        {
            ChatRoom room;
            byte[] token;
            if (!session.tokens.TryGetValue(name, out token) || !m_rooms.TryGetValue(name, out room))
            {
                SendError(session, ERROR_ROOM_NOT_FOUND, "Not in room " + name, messageToken, null);
                return;
            }
            byte[] content;
            try
            {
                content = Stamp(session, payload);
            }
            catch (Exception)
            {
                SendError(session, ERROR_BAD_REQUEST, "Malformed message", messageToken, token);
                return;
            }
            long id = ++m_nextMessageId;
            room.history.Add(new HistoryItem { id = id, content = content, type = TYPE_USER_MESSAGE, text = ProtoReader.String(ProtoReader.Parse(content), 4) });
            if (room.history.Count > historySize)
                room.history.RemoveAt(0);
            foreach (var m in room.members)
                Send(m.session, TYPE_USER_MESSAGE, content, m.session == session ? messageToken : null, m.token, id);
        }

        private void SayPrivate(Session session, string target, byte[] payload, byte[] messageToken)
        {
            ChatRoom inbox;
            if (string.IsNullOrEmpty(target) || !m_rooms.TryGetValue(PRIVATE_ROOM_PREFIX + target, out inbox) || inbox.members.Count == 0)
            {
                SendError(session, ERROR_NO_MESSAGE_RECEIVERS, "No receivers for " + target, messageToken, null);
                return;
            }
            byte[] content = Stamp(session, payload);
            long id = ++m_nextMessageId;
            foreach (var m in inbox.members)
                Send(m.session, TYPE_USER_MESSAGE, content, null, m.token, id);
            Send(session, TYPE_ACK, content, messageToken, null, id);
        }

        private Dictionary<string, List<string>> UserData(string userId)
        {
            Dictionary<string, List<string>> data;
            if (!m_userData.TryGetValue(userId, out data))
                m_userData[userId] = data = new Dictionary<string, List<string>>();
            return data;
        }

        private void ChangeUserData(string userId, byte[] payload, bool add)
        {
            List<ProtoField> kv = ProtoReader.Parse(payload);
            string key = ProtoReader.String(kv, 1);
            string value = ProtoReader.String(kv, 2);
            Dictionary<string, List<string>> data = UserData(userId);
            List<string> values;
            if (!data.TryGetValue(key, out values))
                data[key] = values = new List<string>();
            values.Remove(value);
            if (add)
                values.Add(value);
        }

        #endregion

        #region Inspection hooks for tests

        public List<string> GetRoomMembers(string roomName)
        {
            lock (m_lock)
            {
                ChatRoom room;
                return m_rooms.TryGetValue(roomName, out room) ? room.members.Select(m => m.session.userId).ToList() : new List<string>();
            }
        }

        // Texts of the room's kept messages, oldest first.
        public List<string> GetHistory(string roomName)
        {
            lock (m_lock)
            {
                ChatRoom room;
                return m_rooms.TryGetValue(roomName, out room) ? room.history.Select(h => h.text).ToList() : new List<string>();
            }
        }

        public List<string> GetUserData(string userId, string key)
        {
            lock (m_lock)
            {
                List<string> values;
                return UserData(userId).TryGetValue(key, out values) ? new List<string>(values) : new List<string>();
            }
        }

        // Cuts every connection of the user without a close handshake.
        public bool DropUser(string userId)
        {
            lock (m_lock)
            {
                bool any = false;
                foreach (var s in m_sessions.Where(s => s.userId == userId).ToArray())
                {
                    s.socket.Abort();
                    s.context.Response.Abort();
                    RemoveSession(s);
                    any = true;
                }
                return any;
            }
        }

        #endregion
    }
}
