// Stand-in for the SmartFox 2X game server node (zone "SteamRealtime"): login, rooms, variables, relays, on 127.0.0.1.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Servers
{
    // Speaks the Sfs2X stand-in's wire form (see Sfs2X.Core.SFSProtocol). All state is guarded by one lock;
    // every client has a reader thread. Extension commands (ping, relay, votes, matchmaking) are in the .Extensions part.
    public partial class GameServerStandIn
    {
        public const string ZONE = "SteamRealtime";
        public const string HOST = "127.0.0.1";
        public const string DEFAULT_GROUP = "default";

        // SmartFox error codes.
        private const short ERR_BAD_ZONE = 1;
        private const short ERR_BAD_PASSWORD = 3;
        private const short ERR_JOIN_ALREADY_JOINED = 19;
        private const short ERR_JOIN_ROOM_FULL = 20;
        private const short ERR_JOIN_BAD_ROOM = 22;
        private const short ERR_ALREADY_SUBSCRIBED = 24;

        private class Client
        {
            public TcpClient tcp;
            public NetworkStream stream;
            public readonly object writeLock = new object();
            public int id;
            public string name;
            public bool loggedIn;
            public Room room;
            public readonly HashSet<string> groups = new HashSet<string>();
            public readonly Dictionary<string, ISFSArray> vars = new Dictionary<string, ISFSArray>();
            public long packetId;
        }

        private class Room
        {
            public int id;
            public string name;
            public string group;
            public int maxUsers;
            public readonly Dictionary<string, ISFSArray> vars = new Dictionary<string, ISFSArray>();
            public readonly List<Client> users = new List<Client>();
            public readonly HashSet<string> banned = new HashSet<string>();
            public Vote vote;
            public Match match;
        }

        public class RoomInfo
        {
            public int id;
            public string name;
            public int userCount;
            public Dictionary<string, string> properties;
        }

        private readonly object m_lock = new object();
        private readonly List<Client> m_clients = new List<Client>();
        private readonly List<Room> m_rooms = new List<Room>();
        private readonly List<string> m_extensionLog = new List<string>();
        private readonly Stopwatch m_clock = Stopwatch.StartNew();
        private TcpListener m_listener;
        private Timer m_timer;
        private int m_nextUserId;
        private int m_nextRoomId;

        public int port { get; private set; }
        public string host { get { return HOST; } }
        public bool isRunning { get { return m_listener != null; } }

        // Test settings.
        public float voteTimeoutSeconds = 60f;
        public bool removeEmptyRooms = true;
        public long clockOffsetMs;
        public int ratingRacesPerGame = 2;
        public int startRating = 1000;
        public IDictionary<string, int> ratings = new ConcurrentDictionary<string, int>();

        public long clockMs
        {
            get { return m_clock.ElapsedMilliseconds + clockOffsetMs; }
        }

        #region Start / stop

        // Binds 127.0.0.1 on a free port and returns the port.
        public int Start()
        {
            m_listener = new TcpListener(IPAddress.Loopback, 0);
            m_listener.Start();
            this.port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            var accept = new Thread(AcceptLoop);
            accept.IsBackground = true;
            accept.Name = "GameServerStandIn accept";
            accept.Start();
            m_timer = new Timer(_ => Tick(), null, 100, 100);
            return this.port;
        }

        public void Stop()
        {
            if (m_timer != null)
                m_timer.Dispose();
            m_timer = null;
            if (m_listener != null)
                m_listener.Stop();
            m_listener = null;
            lock (m_lock)
            {
                foreach (var c in m_clients.ToArray())
                    Close(c);
                m_clients.Clear();
                m_rooms.Clear();
            }
        }

        private void AcceptLoop()
        {
            TcpListener listener = m_listener;
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                tcp.NoDelay = true;
                var client = new Client { tcp = tcp, stream = tcp.GetStream() };
                lock (m_lock)
                    m_clients.Add(client);
                var reader = new Thread(() => ReadLoop(client));
                reader.IsBackground = true;
                reader.Name = "GameServerStandIn client";
                reader.Start();
            }
        }

        private void ReadLoop(Client c)
        {
            try
            {
                while (true)
                {
                    SFSObject msg = SFSProtocol.ReadFrame(c.stream);
                    if (msg == null)
                        break;
                    lock (m_lock)
                        Handle(c, msg);
                }
            }
            catch (Exception)
            {
            }
            lock (m_lock)
                RemoveClient(c);
        }

        private void Close(Client c)
        {
            try
            {
                c.tcp.Close();
            }
            catch (Exception)
            {
            }
        }

        private void RemoveClient(Client c)
        {
            if (!m_clients.Remove(c))
                return;
            if (c.room != null)
                LeaveRoom(c, false);
            Close(c);
        }

        #endregion

        #region Sending

        private void Send(Client c, string cmd, ISFSObject p, long packetId = -1)
        {
            SFSObject msg = SFSProtocol.Message(cmd, p);
            if (packetId >= 0)
                msg.PutLong(SFSProtocol.PACKET_ID, packetId);
            lock (c.writeLock)
            {
                try
                {
                    SFSProtocol.WriteFrame(c.stream, msg);
                }
                catch (Exception)
                {
                    Close(c);
                }
            }
        }

        private void SendError(Client c, string cmd, short code, string message)
        {
            var p = new SFSObject();
            p.PutBool("ok", false);
            p.PutShort("ec", code);
            p.PutUtfString("em", message);
            Send(c, cmd, p);
        }

        // UDP-tagged responses carry an increasing packet id per recipient.
        private void SendExtension(Client c, string cmd, ISFSObject parameters, Room room, bool udp = false)
        {
            var p = new SFSObject();
            p.PutUtfString("cmd", cmd);
            p.PutSFSObject("p", parameters ?? new SFSObject());
            p.PutInt("r", room != null ? room.id : -1);
            Send(c, "ext", p, udp ? ++c.packetId : -1);
        }

        private void SendExtensionError(Client c, string cmd, string message)
        {
            var p = new SFSObject();
            p.PutUtfString("cmd", cmd);
            p.PutUtfString("em", message);
            SendExtension(c, "e", p, c.room);
        }

        private static ISFSObject EncodeUser(Client c)
        {
            var vars = new SFSArray();
            foreach (var v in c.vars.Values)
                vars.AddSFSArray(v);
            return SFSProtocol.EncodeUser(c.id, c.name, vars);
        }

        private static ISFSObject EncodeRoom(Room room, bool withUsers)
        {
            var vars = new SFSArray();
            foreach (var v in room.vars.Values)
                vars.AddSFSArray(v);
            ISFSArray users = null;
            if (withUsers)
            {
                users = new SFSArray();
                foreach (var u in room.users)
                    users.AddSFSObject(EncodeUser(u));
            }
            return SFSProtocol.EncodeRoom(room.id, room.name, room.group, room.maxUsers, room.users.Count, vars, users);
        }

        private IEnumerable<Client> Subscribers(string group)
        {
            return m_clients.Where(c => c.loggedIn && c.groups.Contains(group));
        }

        #endregion

        #region Requests

        private void Handle(Client c, SFSObject msg)
        {
            string cmd = msg.GetUtfString(SFSProtocol.CMD);
            ISFSObject p = msg.GetSFSObject(SFSProtocol.PARAMS) ?? new SFSObject();
            if (!c.loggedIn && cmd != "login")
                return;
            switch (cmd)
            {
                case "login": OnLogin(c, p); break;
                case "udpInit":
                    var ack = new SFSObject();
                    ack.PutBool("ok", true);
                    Send(c, "udpInit", ack);
                    break;
                case "subscribeGroup": OnSubscribeGroup(c, p); break;
                case "join": OnJoin(c, p); break;
                case "leave":
                    if (c.room != null && c.room.id == p.GetInt("r"))
                        LeaveRoom(c, true);
                    break;
                case "setUserVars": OnSetUserVariables(c, p.GetSFSArray("v")); break;
                case "setRoomVars": OnSetRoomVariables(c, p); break;
                case "ext":
                    string extCmd = p.GetUtfString("cmd");
                    m_extensionLog.Add(c.name + ":" + extCmd);
                    OnExtension(c, extCmd, p.GetSFSObject("p") ?? new SFSObject());
                    break;
                case "objMsg": OnObjectMessage(c, p); break;
            }
        }

        // The login parameter "token" is the master-server token, plain or as JSON {"token": ..., "authority": ...}
        // (the master server takes it the same way); null when the JSON is malformed.
        internal static string ExtractToken(string token)
        {
            if (string.IsNullOrEmpty(token) || !token.TrimStart().StartsWith("{"))
                return token;
            try
            {
                return (string)JObject.Parse(token)["token"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void OnLogin(Client c, ISFSObject p)
        {
            if (c.loggedIn)
            {
                SendError(c, "login", 6, "Already logged in");
                return;
            }
            string zone = p.GetUtfString("zn");
            if (zone != ZONE)
            {
                SendError(c, "login", ERR_BAD_ZONE, "Zone not found: " + zone);
                return;
            }
            ISFSObject data = p.GetSFSObject("p");
            string token = ExtractToken(data != null ? data.GetUtfString("token") : null);
            if (string.IsNullOrEmpty(token))
            {
                SendError(c, "login", ERR_BAD_PASSWORD, "Invalid token");
                return;
            }
            string name = p.GetUtfString("un");
            // A second login with the same name replaces the first session.
            foreach (var old in m_clients.Where(x => x != c && x.loggedIn && x.name == name).ToArray())
                RemoveClient(old);
            c.id = ++m_nextUserId;
            c.name = name;
            c.loggedIn = true;
            var ok = new SFSObject();
            ok.PutBool("ok", true);
            ok.PutInt("i", c.id);
            ok.PutUtfString("n", c.name);
            Send(c, "login", ok);
        }

        private void OnSubscribeGroup(Client c, ISFSObject p)
        {
            string group = p.GetUtfString("g");
            if (!c.groups.Add(group))
            {
                SendError(c, "subscribeGroup", ERR_ALREADY_SUBSCRIBED, "Group already subscribed: " + group);
                return;
            }
            var rooms = new SFSArray();
            foreach (var room in m_rooms.Where(r => r.group == group))
                rooms.AddSFSObject(EncodeRoom(room, false));
            var ok = new SFSObject();
            ok.PutBool("ok", true);
            ok.PutUtfString("g", group);
            ok.PutSFSArray("rooms", rooms);
            Send(c, "subscribeGroup", ok);
        }

        private void OnJoin(Client c, ISFSObject p)
        {
            string name = p.GetUtfString("n");
            Room room = m_rooms.Find(r => r.name == name);
            if (room == null)
            {
                SendError(c, "join", ERR_JOIN_BAD_ROOM, "Requested room does not exist: " + name);
                return;
            }
            if (room.banned.Contains(c.name))
            {
                SendExtension(c, "na", new SFSObject(), room);
                return;
            }
            if (c.room == room)
            {
                SendError(c, "join", ERR_JOIN_ALREADY_JOINED, "User already joined in room: " + name);
                return;
            }
            if (room.users.Count >= room.maxUsers)
            {
                SendError(c, "join", ERR_JOIN_ROOM_FULL, "Room is full: " + name);
                return;
            }
            if (c.room != null)
                LeaveRoom(c, true);
            room.users.Add(c);
            c.room = room;
            var ok = new SFSObject();
            ok.PutBool("ok", true);
            ok.PutSFSObject("room", EncodeRoom(room, true));
            Send(c, "join", ok);
            var enter = new SFSObject();
            enter.PutInt("r", room.id);
            enter.PutSFSObject("user", EncodeUser(c));
            foreach (var u in room.users.Where(u => u != c))
                Send(u, "userEnter", enter);
        }

        private void LeaveRoom(Client c, bool notifySelf)
        {
            Room room = c.room;
            var exit = new SFSObject();
            exit.PutInt("r", room.id);
            exit.PutInt("u", c.id);
            foreach (var u in room.users)
                if (u != c || notifySelf)
                    Send(u, "userExit", exit);
            room.users.Remove(c);
            c.room = null;
            OnUserLeftRoom(room);
            if (room.users.Count == 0 && removeEmptyRooms)
                RemoveRoom(room);
        }

        private void RemoveRoom(Room room)
        {
            if (!m_rooms.Remove(room))
                return;
            var p = new SFSObject();
            p.PutInt("r", room.id);
            foreach (var s in Subscribers(room.group))
                Send(s, "roomRemove", p);
        }

        private void OnSetUserVariables(Client c, ISFSArray vars)
        {
            if (vars == null)
                return;
            var changed = new HashSet<string>();
            for (int i = 0; i < vars.Size(); i++)
            {
                ISFSArray v = vars.GetSFSArray(i);
                changed.Add(v.GetUtfString(0));
                if (v.IsNull(2))
                    c.vars.Remove(v.GetUtfString(0));
                else
                    c.vars[v.GetUtfString(0)] = v;
            }
            BroadcastUserVariables(c, vars);
            if (c.room != null && changed.Contains("v"))
                TallyVote(c.room);
        }

        // Goes to the owner and to the users of its room.
        private void BroadcastUserVariables(Client c, ISFSArray vars)
        {
            var p = new SFSObject();
            p.PutSFSObject("user", SFSProtocol.EncodeUser(c.id, c.name, null));
            p.PutSFSArray("v", vars);
            Send(c, "userVars", p);
            if (c.room != null)
                foreach (var u in c.room.users.Where(u => u != c))
                    Send(u, "userVars", p);
        }

        // Any user of the room may set its variables.
        private void OnSetRoomVariables(Client c, ISFSObject p)
        {
            Room room = c.room;
            ISFSArray vars = p.GetSFSArray("v");
            if (room == null || room.id != p.GetInt("r") || vars == null)
                return;
            for (int i = 0; i < vars.Size(); i++)
            {
                ISFSArray v = vars.GetSFSArray(i);
                if (v.IsNull(2))
                    room.vars.Remove(v.GetUtfString(0));
                else
                    room.vars[v.GetUtfString(0)] = v;
            }
            var update = new SFSObject();
            update.PutInt("r", room.id);
            update.PutSFSArray("v", vars);
            foreach (var u in room.users.Union(Subscribers(room.group)))
                Send(u, "roomVars", update);
        }

        private void OnObjectMessage(Client c, ISFSObject p)
        {
            Room room = c.room;
            if (room == null || room.id != p.GetInt("r"))
                return;
            int[] recipients = p.ContainsKey("rc") ? p.GetIntArray("rc") : null;
            var relay = new SFSObject();
            relay.PutInt("r", room.id);
            relay.PutInt("s", c.id);
            relay.PutSFSObject("m", p.GetSFSObject("m"));
            foreach (var u in room.users)
                if (u != c && (recipients == null || recipients.Contains(u.id)))
                    Send(u, "objMsg", relay);
        }

        #endregion

        #region Rooms (master server and tests)

        // Creates the room (or returns the existing one's id) with room variables typed as given.
        public int CreateRoom(string name, int maxUsers, IDictionary<string, object> variables)
        {
            lock (m_lock)
            {
                Room existing = m_rooms.Find(r => r.name == name);
                if (existing != null)
                    return existing.id;
                var room = new Room { id = ++m_nextRoomId, name = name, group = DEFAULT_GROUP, maxUsers = maxUsers > 0 ? maxUsers : 16 };
                if (variables != null)
                    foreach (var kv in variables)
                        room.vars[kv.Key] = new SFSRoomVariable(kv.Key, kv.Value).ToSFSArray();
                m_rooms.Add(room);
                var p = new SFSObject();
                p.PutSFSObject("room", EncodeRoom(room, false));
                foreach (var s in Subscribers(room.group))
                    Send(s, "roomAdd", p);
                return room.id;
            }
        }

        public List<RoomInfo> GetRooms()
        {
            lock (m_lock)
            {
                return m_rooms.Select(r => new RoomInfo
                {
                    id = r.id,
                    name = r.name,
                    userCount = r.users.Count,
                    properties = r.vars.ToDictionary(kv => kv.Key, kv => VariableText(kv.Value))
                }).ToList();
            }
        }

        private static string VariableText(ISFSArray v)
        {
            object value = v.GetWrappedElementAt(2).Data;
            if (value is bool)
                return (bool)value ? "1" : "0";
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        #endregion

        #region Inspection hooks for tests

        public List<string> GetRoomUsers(string roomName)
        {
            lock (m_lock)
            {
                Room room = m_rooms.Find(r => r.name == roomName);
                return room == null ? new List<string>() : room.users.Select(u => u.name).ToList();
            }
        }

        public object GetRoomVariable(string roomName, string key)
        {
            lock (m_lock)
            {
                Room room = m_rooms.Find(r => r.name == roomName);
                ISFSArray v;
                return room != null && room.vars.TryGetValue(key, out v) ? v.GetWrappedElementAt(2).Data : null;
            }
        }

        // "user:cmd" for every extension request received.
        public List<string> GetExtensionLog()
        {
            lock (m_lock)
                return new List<string>(m_extensionLog);
        }

        // Cuts the user's socket without a goodbye (the client sees CONNECTION_LOST).
        public bool DropConnection(string userName)
        {
            lock (m_lock)
            {
                Client c = m_clients.Find(x => x.loggedIn && x.name == userName);
                if (c == null)
                    return false;
                Close(c);
                return true;
            }
        }

        #endregion
    }
}
