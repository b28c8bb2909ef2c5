// Stand-in for the multiplayer master server and CDN (HTTP on 127.0.0.1): lobby, room creation, payments, rating matchmaking, season.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    // POST routes take url-encoded form fields; "token" is the game token ("<playerId>:<session>"), plain or wrapped as
    // JSON {"token": ..., "authority": ...}. Success answers 200 with JSON; failures 4xx with {"code", "message"}.
    // Payment, matchmaking and season routes are in the .Services part.
    public partial class MasterServerStandIn
    {
        public const string HOST = "127.0.0.1";

        private class Reply
        {
            public int status;
            public string body;
        }

        private readonly object m_lock = new object();
        private readonly List<GameServerStandIn> m_nodes = new List<GameServerStandIn>();
        private readonly List<string> m_requestLog = new List<string>();
        private readonly Dictionary<string, Func<Dictionary<string, string>, Reply>> m_routes;
        private readonly LocalHttpListener m_http = new LocalHttpListener();

        public int port { get; private set; }

        public string url
        {
            get { return "http://" + HOST + ":" + port + "/"; }
        }

        // Lobby refresh period the clients are told (seconds).
        public float refreshRate = 3f;

        public MasterServerStandIn()
        {
            m_routes = new Dictionary<string, Func<Dictionary<string, string>, Reply>>(StringComparer.OrdinalIgnoreCase)
            {
                { "lobby", Lobby },
                { "getOrCreateRoomByDescription", GetOrCreateRoomByDescription },
            };
            AddServiceRoutes();
        }

        #region Start / stop

        // Listens on http://127.0.0.1:port/ with the port given (0: a free one) and returns the port.
        public int Start(int port = 0)
        {
            this.port = m_http.Start(HOST, port, "/", "MasterServerStandIn", ctx => ThreadPool.QueueUserWorkItem(_ => Serve(ctx)));
            return this.port;
        }

        public void Stop()
        {
            m_http.Stop();
        }

        // Game-server nodes listed by the lobby (while running); rooms are created on the first running one.
        public void Link(GameServerStandIn node)
        {
            lock (m_lock)
            {
                if (!m_nodes.Contains(node))
                    m_nodes.Add(node);
                node.ratings = ratings;
                node.startRating = startRating;
            }
        }

        public List<string> GetRequestLog()
        {
            lock (m_lock)
                return new List<string>(m_requestLog);
        }

        #endregion

        #region HTTP

        private void Serve(HttpListenerContext ctx)
        {
            Reply reply;
            try
            {
                string path = string.Join("/", ctx.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
                Dictionary<string, string> form = ReadForm(ctx.Request);
                lock (m_lock)
                {
                    m_requestLog.Add(ctx.Request.HttpMethod + " " + path);
                    Func<Dictionary<string, string>, Reply> route;
                    // The CDN file is served under any folder (WebConfigManager puts the CDN at "<master>/cdn/").
                    if (ctx.Request.HttpMethod == "GET" && path.EndsWith("Subscriptions.json", StringComparison.OrdinalIgnoreCase))
                        reply = Ok(SubscriptionsJson());
                    else if (ctx.Request.HttpMethod == "POST" && m_routes.TryGetValue(path, out route))
                        reply = route(form);
                    else
                        reply = Fail(404, "Unknown route: " + path);
                }
            }
            catch (Exception e)
            {
                reply = Fail(500, e.Message);
            }
            try
            {
                byte[] body = Encoding.UTF8.GetBytes(reply.body);
                ctx.Response.StatusCode = reply.status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            var form = new Dictionary<string, string>();
            string text = request.Url.Query.TrimStart('?');
            if (request.HasEntityBody)
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    text = text.Length > 0 ? text + "&" + reader.ReadToEnd() : reader.ReadToEnd();
            }
            foreach (string pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                form[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return form;
        }

        private static Reply Ok(JToken json)
        {
            return new Reply { status = 200, body = json.ToString(Formatting.None) };
        }

        private static Reply Fail(int status, string message)
        {
            return new Reply { status = status, body = new JObject { ["code"] = status, ["message"] = message }.ToString(Formatting.None) };
        }

        // The player behind a token: "<playerId>:<session>" -> "<playerId>"; null when the token is missing.
        internal static string PlayerOf(Dictionary<string, string> form)
        {
            string token;
            if (!form.TryGetValue("token", out token))
                return null;
            token = GameServerStandIn.ExtractToken(token);
            if (string.IsNullOrEmpty(token))
                return null;
            int colon = token.IndexOf(':');
            return colon > 0 ? token.Substring(0, colon) : token;
        }

        #endregion

        #region Lobby and rooms

        // {token} -> {nodes:[{publicIp, port, rooms:[{id, name, usersNumber, properties}]}], refreshRate}
        private Reply Lobby(Dictionary<string, string> form)
        {
            if (PlayerOf(form) == null)
                return Fail(401, "Not authorized");
            var nodes = new JArray();
            foreach (var node in m_nodes.Where(n => n.isRunning))
            {
                var rooms = new JArray();
                foreach (var room in node.GetRooms())
                {
                    rooms.Add(new JObject
                    {
                        ["id"] = room.id.ToString(),
                        ["name"] = room.name,
                        ["usersNumber"] = room.userCount,
                        ["properties"] = JObject.FromObject(room.properties)
                    });
                }
                nodes.Add(new JObject { ["publicIp"] = node.host, ["port"] = node.port, ["rooms"] = rooms });
            }
            return Ok(new JObject { ["nodes"] = nodes, ["refreshRate"] = refreshRate });
        }

        // Room variables that hold numbers (cross-play mask, track, settings, vote lock, max users).
        private static readonly HashSet<string> NUMERIC_ATTRIBUTES = new HashSet<string> { "x", "2", "s", "l", "m" };

        // {token, zone, description: {name, publicAttributes, privateAttributes}} -> {roomId, name, publicIp, clientPort}
        private Reply GetOrCreateRoomByDescription(Dictionary<string, string> form)
        {
            if (PlayerOf(form) == null)
                return Fail(401, "Not authorized");
            string zone;
            if (!form.TryGetValue("zone", out zone) || zone != GameServerStandIn.ZONE)
                return Fail(400, "Unknown zone: " + zone);
            GameServerStandIn node = m_nodes.FirstOrDefault(n => n.isRunning);
            if (node == null)
                return Fail(503, "No game nodes");
            JObject description;
            try
            {
                description = JObject.Parse(form.ContainsKey("description") ? form["description"] : "");
            }
            catch (JsonException)
            {
                return Fail(400, "Bad room description");
            }
            string name = (string)description["name"];
            if (string.IsNullOrEmpty(name))
                return Fail(400, "Room name is empty");
            var variables = new Dictionary<string, object>();
            var attributes = description["publicAttributes"] as JObject;
            if (attributes != null)
            {
                foreach (var kv in attributes)
                {
                    if (kv.Value == null || kv.Value.Type == JTokenType.Null)
                        continue;
                    string text = kv.Value.ToString();
                    int number;
                    if (NUMERIC_ATTRIBUTES.Contains(kv.Key))
                        variables[kv.Key] = int.TryParse(text, out number) ? number : 0;
                    else
                        variables[kv.Key] = text;
                }
            }
            object maxUsers;
            int roomId = node.CreateRoom(name, variables.TryGetValue("m", out maxUsers) ? (int)maxUsers : 16, variables);
            return Ok(new JObject { ["roomId"] = roomId.ToString(), ["name"] = name, ["publicIp"] = node.host, ["clientPort"] = node.port });
        }

        #endregion
    }
}
