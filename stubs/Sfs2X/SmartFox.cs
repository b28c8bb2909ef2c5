// Stand-in for SmartFox 2X client API: SmartFox (TCP connection to the game-server stand-in, event queue, users and rooms).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
    // Network threads only read frames and queue them; ProcessEvents applies them to users/rooms and fires the events
    // on the caller's thread (ThreadSafeMode, the default). With ThreadSafeMode off they are handled on the reader thread.
    public class SmartFox
    {
        private const int CONNECT_TIMEOUT_MS = 5000;

        private readonly Dictionary<string, List<EventListenerDelegate>> m_listeners = new Dictionary<string, List<EventListenerDelegate>>();
        private readonly Dictionary<LogLevel, List<EventListenerDelegate>> m_logListeners = new Dictionary<LogLevel, List<EventListenerDelegate>>();
        private readonly ConcurrentQueue<Action> m_queue = new ConcurrentQueue<Action>();
        private readonly object m_writeLock = new object();
        private readonly Dictionary<int, SFSUser> m_users = new Dictionary<int, SFSUser>();
        private readonly List<Room> m_rooms = new List<Room>();

        private TcpClient m_tcp;
        private NetworkStream m_stream;
        private volatile bool m_connected;
        private volatile bool m_connecting;
        private int m_connection;

        public bool Debug { get; set; }
        public bool ThreadSafeMode { get; set; }
        public ConfigData Config { get; private set; }
        public User MySelf { get; private set; }
        public Room LastJoinedRoom { get; private set; }
        public bool UdpInited { get; private set; }

        public SmartFox(bool debug)
        {
            Debug = debug;
            ThreadSafeMode = true;
            Config = new ConfigData();
        }

        public bool IsConnected
        {
            get { return m_connected; }
        }

        public bool IsConnecting
        {
            get { return m_connecting; }
        }

        public List<Room> RoomList
        {
            get { return new List<Room>(m_rooms); }
        }

        public Room GetRoomByName(string name)
        {
            return m_rooms.Find(r => r.Name == name);
        }

        public Room GetRoomById(int id)
        {
            return m_rooms.Find(r => r.Id == id);
        }

        #region Listeners

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            List<EventListenerDelegate> list;
            if (!m_listeners.TryGetValue(eventType, out list))
                m_listeners[eventType] = list = new List<EventListenerDelegate>();
            list.Add(listener);
        }

        public void RemoveAllEventListeners()
        {
            m_listeners.Clear();
            m_logListeners.Clear();
        }

        public void AddLogListener(LogLevel logLevel, EventListenerDelegate listener)
        {
            List<EventListenerDelegate> list;
            if (!m_logListeners.TryGetValue(logLevel, out list))
                m_logListeners[logLevel] = list = new List<EventListenerDelegate>();
            list.Add(listener);
        }

        private void Dispatch(string type, Hashtable args)
        {
            List<EventListenerDelegate> list;
            if (!m_listeners.TryGetValue(type, out list))
                return;
            var evt = new SFSEvent(type, args);
            foreach (var listener in list.ToArray())
                listener(evt);
        }

        private void Log(LogLevel level, string message)
        {
            if (Debug)
                Console.WriteLine("[SFS " + level + "] " + message);
            Enqueue(() =>
            {
                List<EventListenerDelegate> list;
                if (!m_logListeners.TryGetValue(level, out list))
                    return;
                var evt = new BaseEvent("log" + level, new Hashtable { { "message", message } });
                foreach (var listener in list.ToArray())
                    listener(evt);
            });
        }

        private void Enqueue(Action action)
        {
            if (ThreadSafeMode)
                m_queue.Enqueue(action);
            else
                action();
        }

        public void ProcessEvents()
        {
            Action action;
            while (m_queue.TryDequeue(out action))
                action();
        }

        #endregion

        #region Connection

        public void Connect(ConfigData cfg)
        {
            if (m_connected || m_connecting)
            {
                Log(LogLevel.WARN, "Connection is already established or in progress");
                return;
            }
            Config = cfg;
            m_connecting = true;
            int connection = ++m_connection;
            Task.Run(() => ConnectWorker(cfg.Host, cfg.Port, connection));
        }

        private void ConnectWorker(string host, int port, int connection)
        {
            var tcp = new TcpClient();
            tcp.NoDelay = true;
            try
            {
                if (!tcp.ConnectAsync(host, port).Wait(CONNECT_TIMEOUT_MS))
                    throw new TimeoutException("Connection timed out");
            }
            catch (Exception e)
            {
                tcp.Dispose();
                m_connecting = false;
                string message = e is AggregateException && e.InnerException != null ? e.InnerException.Message : e.Message;
                Enqueue(() => Dispatch(SFSEvent.CONNECTION, new Hashtable { { "success", false }, { "errorMessage", message } }));
                return;
            }
            lock (m_writeLock)
            {
                if (connection != m_connection)
                {
                    tcp.Dispose();
                    return;
                }
                m_tcp = tcp;
                m_stream = tcp.GetStream();
                m_connected = true;
                m_connecting = false;
            }
            Enqueue(() => Dispatch(SFSEvent.CONNECTION, new Hashtable { { "success", true } }));
            var reader = new Thread(() => ReadLoop(tcp.GetStream(), connection));
            reader.IsBackground = true;
            reader.Name = "SFS reader";
            reader.Start();
        }

        private void ReadLoop(NetworkStream stream, int connection)
        {
            try
            {
                while (true)
                {
                    SFSObject msg = SFSProtocol.ReadFrame(stream);
                    if (msg == null)
                        break;
                    Enqueue(() =>
                    {
                        if (connection == m_connection)
                            HandleMessage(msg);
                    });
                }
            }
            catch (Exception)
            {
            }
            OnSocketClosed(connection, "unknown");
        }

        // Called once per connection: by the reader when the socket ends, or by Disconnect/KillConnection.
        private void OnSocketClosed(int connection, string reason)
        {
            lock (m_writeLock)
            {
                if (connection != m_connection || !m_connected)
                    return;
                m_connected = false;
                CloseSocket();
            }
            Enqueue(() =>
            {
                ResetState();
                Dispatch(SFSEvent.CONNECTION_LOST, new Hashtable { { "reason", reason } });
            });
        }

        private void CloseSocket()
        {
            try
            {
                if (m_tcp != null)
                    m_tcp.Close();
            }
            catch (Exception)
            {
            }
            m_tcp = null;
            m_stream = null;
        }

        private void ResetState()
        {
            MySelf = null;
            LastJoinedRoom = null;
            UdpInited = false;
            m_users.Clear();
            m_rooms.Clear();
        }

        public void Disconnect()
        {
            if (m_connecting)
            {
                lock (m_writeLock)
                {
                    m_connection++;
                    m_connecting = false;
                }
                return;
            }
            OnSocketClosed(m_connection, "manual");
        }

        // Simulates an abrupt loss of the connection.
        public void KillConnection()
        {
            OnSocketClosed(m_connection, "unknown");
        }

        public void InitUDP()
        {
            InitUDP(Config.UdpHost, Config.UdpPort);
        }

        public void InitUDP(string udpHost, int udpPort)
        {
            if (!m_connected)
            {
                Log(LogLevel.ERROR, "Cannot initialize UDP: not connected");
                return;
            }
            Write(SFSProtocol.Message("udpInit", new SFSObject()));
        }

        #endregion

        #region Requests

        public void Send(IRequest request)
        {
            var req = request as BaseRequest;
            if (req == null)
                throw new ArgumentException("Unknown request " + request);
            if (!m_connected)
            {
                Log(LogLevel.WARN, "You are not connected. Request cannot be sent: " + req);
                return;
            }
            string error;
            ISFSObject parameters = req.Build(this, out error);
            if (parameters == null)
            {
                Log(LogLevel.ERROR, req + " error: " + error);
                return;
            }
            SFSObject msg = SFSProtocol.Message(req.Command, parameters);
            if (req.IsUdp)
                msg.PutBool(SFSProtocol.UDP, true);
            Write(msg);
        }

        private void Write(ISFSObject msg)
        {
            lock (m_writeLock)
            {
                if (m_stream == null)
                    return;
                try
                {
                    SFSProtocol.WriteFrame(m_stream, msg);
                }
                catch (Exception e)
                {
                    Log(LogLevel.WARN, "Send failed: " + e.Message);
                }
            }
        }

        #endregion

        #region Server messages

        private void HandleMessage(SFSObject msg)
        {
            string cmd = msg.GetUtfString(SFSProtocol.CMD);
            ISFSObject p = msg.GetSFSObject(SFSProtocol.PARAMS) ?? new SFSObject();
            switch (cmd)
            {
                case "login": OnLogin(p); break;
                case "udpInit":
                    UdpInited = p.GetBool("ok");
                    Dispatch(SFSEvent.UDP_INIT, new Hashtable { { "success", UdpInited } });
                    break;
                case "subscribeGroup": OnSubscribeGroup(p); break;
                case "roomAdd":
                    Dispatch(SFSEvent.ROOM_ADD, new Hashtable { { "room", UpsertRoom(p.GetSFSObject("room")) } });
                    break;
                case "roomRemove": OnRoomRemove(p); break;
                case "join": OnJoin(p); break;
                case "userEnter": OnUserEnter(p); break;
                case "userExit": OnUserExit(p); break;
                case "userVars": OnUserVars(p); break;
                case "roomVars": OnRoomVars(p); break;
                case "ext": OnExtension(msg, p); break;
                case "objMsg": OnObjectMessage(p); break;
                default:
                    Log(LogLevel.WARN, "Unknown server message: " + cmd);
                    break;
            }
        }

        private static Hashtable Error(ISFSObject p)
        {
            return new Hashtable { { "errorCode", p.GetShort("ec") }, { "errorMessage", p.GetUtfString("em") } };
        }

        private void OnLogin(ISFSObject p)
        {
            if (!p.GetBool("ok"))
            {
                Dispatch(SFSEvent.LOGIN_ERROR, Error(p));
                return;
            }
            var me = new SFSUser(p.GetInt("i"), p.GetUtfString("n"), true);
            m_users[me.Id] = me;
            MySelf = me;
            Dispatch(SFSEvent.LOGIN, new Hashtable { { "user", me }, { "data", p.GetSFSObject("d") ?? new SFSObject() } });
        }

        private void OnSubscribeGroup(ISFSObject p)
        {
            if (!p.GetBool("ok"))
            {
                Dispatch(SFSEvent.ROOM_GROUP_SUBSCRIBE_ERROR, Error(p));
                return;
            }
            var newRooms = new List<Room>();
            ISFSArray rooms = p.GetSFSArray("rooms");
            for (int i = 0; rooms != null && i < rooms.Size(); i++)
                newRooms.Add(UpsertRoom(rooms.GetSFSObject(i)));
            Dispatch(SFSEvent.ROOM_GROUP_SUBSCRIBE, new Hashtable { { "groupId", p.GetUtfString("g") }, { "newRooms", newRooms } });
        }

        private void OnRoomRemove(ISFSObject p)
        {
            Room room = GetRoomById(p.GetInt("r"));
            if (room == null)
                return;
            m_rooms.Remove(room);
            if (LastJoinedRoom == room)
                LastJoinedRoom = null;
            Dispatch(SFSEvent.ROOM_REMOVE, new Hashtable { { "room", room } });
        }

        private void OnJoin(ISFSObject p)
        {
            if (!p.GetBool("ok"))
            {
                Dispatch(SFSEvent.ROOM_JOIN_ERROR, Error(p));
                return;
            }
            SFSRoom room = UpsertRoom(p.GetSFSObject("room"));
            room.IsJoined = true;
            LastJoinedRoom = room;
            Dispatch(SFSEvent.ROOM_JOIN, new Hashtable { { "room", room } });
        }

        private void OnUserEnter(ISFSObject p)
        {
            var room = GetRoomById(p.GetInt("r")) as SFSRoom;
            if (room == null)
                return;
            SFSUser user = UpsertUser(p.GetSFSObject("user"));
            room.AddUser(user);
            Dispatch(SFSEvent.USER_ENTER_ROOM, new Hashtable { { "user", user }, { "room", room } });
        }

        private void OnUserExit(ISFSObject p)
        {
            var room = GetRoomById(p.GetInt("r")) as SFSRoom;
            SFSUser user;
            if (room == null || !m_users.TryGetValue(p.GetInt("u"), out user))
                return;
            room.RemoveUser(user);
            if (user.IsItMe)
            {
                room.IsJoined = false;
                room.ClearUsers();
                if (LastJoinedRoom == room)
                    LastJoinedRoom = null;
            }
            else if (!m_rooms.Any(r => r.IsJoined && r.ContainsUser(user)))
            {
                m_users.Remove(user.Id);
            }
            Dispatch(SFSEvent.USER_EXIT_ROOM, new Hashtable { { "user", user }, { "room", room } });
        }

        private void OnUserVars(ISFSObject p)
        {
            SFSUser user = UpsertUser(p.GetSFSObject("user"));
            ISFSArray vars = p.GetSFSArray("v");
            SFSProtocol.ApplyUserVariables(user, vars);
            Dispatch(SFSEvent.USER_VARIABLES_UPDATE, new Hashtable { { "user", user }, { "changedVars", SFSProtocol.VariableNames(vars) } });
        }

        private void OnRoomVars(ISFSObject p)
        {
            var room = GetRoomById(p.GetInt("r")) as SFSRoom;
            if (room == null)
                return;
            ISFSArray vars = p.GetSFSArray("v");
            SFSProtocol.ApplyRoomVariables(room, vars);
            Dispatch(SFSEvent.ROOM_VARIABLES_UPDATE, new Hashtable { { "room", room }, { "changedVars", SFSProtocol.VariableNames(vars) } });
        }

        private void OnExtension(ISFSObject msg, ISFSObject p)
        {
            var args = new Hashtable
            {
                { "cmd", p.GetUtfString("cmd") },
                { "params", p.GetSFSObject("p") ?? new SFSObject() },
                { "sourceRoom", p.GetInt("r") }
            };
            if (msg.ContainsKey(SFSProtocol.PACKET_ID))
                args["packetId"] = msg.GetLong(SFSProtocol.PACKET_ID);
            Dispatch(SFSEvent.EXTENSION_RESPONSE, args);
        }

        private void OnObjectMessage(ISFSObject p)
        {
            Room room = GetRoomById(p.GetInt("r"));
            if (room == null)
                return;
            User sender = room.GetUserById(p.GetInt("s"));
            if (sender == null)
                return;
            Dispatch(SFSEvent.OBJECT_MESSAGE, new Hashtable { { "sender", sender }, { "message", p.GetSFSObject("m") }, { "room", room } });
        }

        private SFSUser UpsertUser(ISFSObject obj)
        {
            int id = obj.GetInt("i");
            SFSUser user;
            if (!m_users.TryGetValue(id, out user))
            {
                user = new SFSUser(id, obj.GetUtfString("n"), MySelf != null && MySelf.Id == id);
                m_users[id] = user;
            }
            SFSProtocol.ApplyUserVariables(user, obj.GetSFSArray("v"));
            return user;
        }

        private SFSRoom UpsertRoom(ISFSObject obj)
        {
            int id = obj.GetInt("i");
            var room = GetRoomById(id) as SFSRoom;
            if (room == null)
            {
                room = new SFSRoom(id, obj.GetUtfString("n"), obj.GetUtfString("g"));
                m_rooms.Add(room);
            }
            room.MaxUsers = obj.GetInt("m");
            room.UserCount = obj.GetInt("c");
            SFSProtocol.ApplyRoomVariables(room, obj.GetSFSArray("v"));
            ISFSArray users = obj.GetSFSArray("u");
            if (users != null)
            {
                room.ClearUsers();
                for (int i = 0; i < users.Size(); i++)
                    room.AddUser(UpsertUser(users.GetSFSObject(i)));
            }
            return room;
        }

        #endregion
    }
}
