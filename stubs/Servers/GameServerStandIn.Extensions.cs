// Stand-in for the SmartFox 2X game server node: the zone extension (realtime relay "1", ping "p", votes "sv"/"vf", rating matchmaking "ur"/"sr"/"rf"/"gf").
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X.Entities.Data;

namespace Servers
{
    public partial class GameServerStandIn
    {
        private class Vote
        {
            public string serverType;
            public string target;
            public long startedMs;
        }

        private class Match
        {
            public readonly HashSet<int> ready = new HashSet<int>();
            public int starts;
            public readonly HashSet<int> reported = new HashSet<int>();
            public readonly Dictionary<string, JObject> roundResults = new Dictionary<string, JObject>();
            public int rounds;
            public readonly Dictionary<string, int> points = new Dictionary<string, int>();
            public readonly Dictionary<string, long> time = new Dictionary<string, long>();
            public readonly HashSet<string> disqualified = new HashSet<string>();
        }

        private void OnExtension(Client c, string cmd, ISFSObject p)
        {
            switch (cmd)
            {
                case "1": RelayRealtime(c, p); break;
                case "p": Pong(c, p); break;
                case "sv": StartVote(c, p); break;
                case "ur": UserReady(c); break;
                case "rf": RaceFinished(c, p); break;
                default: SendExtensionError(c, cmd, "Unknown command"); break;
            }
        }

        private void Tick()
        {
            lock (m_lock)
            {
                foreach (var room in m_rooms.ToArray())
                    if (room.vote != null && clockMs - room.vote.startedMs > voteTimeoutSeconds * 1000f)
                        FinishVote(room, "expired");
            }
        }

        // Called after a user left the room (disconnect, leave, kick).
        private void OnUserLeftRoom(Room room)
        {
            if (room.vote != null)
                TallyVote(room);
            if (room.match != null && room.match.starts > 0 && room.users.Count > 0)
                InterruptMatch(room, "Opponent left the game");
        }

        #region Realtime relay and ping

        // Relayed to the other users of the room (or to "rs" only) as UDP-tagged packets; "_" (sender id) is kept.
        private void RelayRealtime(Client c, ISFSObject p)
        {
            Room room = c.room;
            if (room == null)
                return;
            int[] recipients = p.ContainsKey("rs") ? p.GetIntArray("rs") : null;
            foreach (var u in room.users)
                if (u != c && (recipients == null || recipients.Contains(u.id)))
                    SendExtension(u, "1", p, room, true);
        }

        private void Pong(Client c, ISFSObject p)
        {
            var pong = new SFSObject();
            pong.PutByte("g", p.GetByte("g"));
            pong.PutInt("t", unchecked((int)clockMs));
            SendExtension(c, "p", pong, c.room);
        }

        #endregion

        #region Votes

        // "sv" {vt BAN/KICK/GENERAL, vc, c+n (player) or id (track), h}: broadcast to the room; the tally reads users' "v".
        private void StartVote(Client c, ISFSObject p)
        {
            Room room = c.room;
            if (room == null)
            {
                SendExtensionError(c, "sv", "Not in a room");
                return;
            }
            if (room.vote != null)
            {
                SendExtensionError(c, "sv", "Vote is already in progress");
                return;
            }
            room.vote = new Vote { serverType = p.GetUtfString("vt"), target = p.GetUtfString("c"), startedMs = clockMs };
            var started = new SFSObject();
            foreach (string key in p.GetKeys())
                if (key != "vt")
                    started.Put(key, p.GetData(key));
            foreach (var u in room.users)
                SendExtension(u, "sv", started, room);
        }

        private void TallyVote(Room room)
        {
            if (room.vote == null)
                return;
            int yes = 0;
            int no = 0;
            foreach (var u in room.users)
            {
                ISFSArray v;
                if (u.vars.TryGetValue("v", out v) && !v.IsNull(2))
                {
                    if (v.GetBool(2))
                        yes++;
                    else
                        no++;
                }
            }
            int total = room.users.Count;
            int undecided = total - yes - no;
            if (yes * 2 > total)
                FinishVote(room, "yes");
            else if ((yes + undecided) * 2 <= total)
                FinishVote(room, "no");
        }

        private void FinishVote(Room room, string result)
        {
            Vote vote = room.vote;
            room.vote = null;
            var finished = new SFSObject();
            finished.PutUtfString("vr", result);
            foreach (var u in room.users)
                SendExtension(u, "vf", finished, room);

            foreach (var u in room.users.ToArray())
            {
                if (!u.vars.Remove("v"))
                    continue;
                var clear = new SFSArray();
                var nullVote = new SFSArray();
                nullVote.AddUtfString("v");
                nullVote.AddByte(0);
                nullVote.AddNull();
                clear.AddSFSArray(nullVote);
                BroadcastUserVariables(u, clear);
            }

            if (result == "yes" && (vote.serverType == "KICK" || vote.serverType == "BAN"))
            {
                Client target = room.users.Find(u => u.name == vote.target);
                if (vote.serverType == "BAN")
                    room.banned.Add(vote.target);
                if (target != null)
                    LeaveRoom(target, true);
            }
        }

        #endregion

        #region Rating matchmaking

        // "ur": when every user of the room (two or more) is ready, "sr" starts the next race.
        private void UserReady(Client c)
        {
            Room room = c.room;
            if (room == null)
                return;
            if (room.match == null)
                room.match = new Match();
            Match match = room.match;
            match.ready.Add(c.id);
            if (room.users.Count < 2 || !room.users.All(u => match.ready.Contains(u.id)))
                return;
            match.ready.Clear();
            match.starts++;
            var start = new SFSObject();
            start.PutInt("n", match.starts);
            foreach (var u in room.users)
                SendExtension(u, "sr", start, room);
        }

        // "rf" {rr: RtgRaceResult JSON, "2": track, "3": sub-room result JSON}; when every user reported, "rf" {rr: list}
        // goes to all; after ratingRacesPerGame rounds "gf" {gr} closes the game.
        private void RaceFinished(Client c, ISFSObject p)
        {
            Room room = c.room;
            if (room == null)
                return;
            if (room.match == null)
                room.match = new Match();
            Match match = room.match;
            JObject result;
            try
            {
                result = JObject.Parse(p.GetText("rr") ?? "{}");
            }
            catch (JsonException)
            {
                SendExtensionError(c, "rf", "Bad race result");
                return;
            }
            string playerId = (string)result["steamUserId"] ?? c.name;
            match.roundResults[playerId] = result;
            match.reported.Add(c.id);
            if (!room.users.All(u => match.reported.Contains(u.id)))
                return;

            var list = new JArray();
            foreach (var kv in match.roundResults)
            {
                list.Add(kv.Value);
                int points;
                match.points.TryGetValue(kv.Key, out points);
                match.points[kv.Key] = points + ((int?)kv.Value["driftPoints"] ?? 0);
                long time;
                match.time.TryGetValue(kv.Key, out time);
                match.time[kv.Key] = time + ((long?)kv.Value["time"] ?? 0);
                if ((bool?)kv.Value["disqulified"] ?? false)
                    match.disqualified.Add(kv.Key);
            }
            match.roundResults.Clear();
            match.reported.Clear();
            match.rounds++;
            var results = new SFSObject();
            results.PutUtfString("rr", list.ToString(Formatting.None));
            foreach (var u in room.users)
                SendExtension(u, "rf", results, room);
            if (match.rounds >= ratingRacesPerGame)
                FinishMatch(room);
        }

        // Places by (qualified first, points desc, time asc); the winner gains what the last loses.
        private void FinishMatch(Room room)
        {
            Match match = room.match;
            room.match = null;
            List<string> order = match.points.Keys
                .OrderBy(id => match.disqualified.Contains(id))
                .ThenByDescending(id => match.points[id])
                .ThenBy(id => match.time[id])
                .ToList();
            int n = order.Count;
            var perPlayer = new JObject();
            for (int i = 0; i < n; i++)
            {
                int place = i + 1;
                int increase = n > 1 ? (int)Math.Round(20.0 * (n + 1 - 2 * place) / (n - 1)) : 0;
                int rating;
                if (!ratings.TryGetValue(order[i], out rating))
                    rating = startRating;
                rating = Math.Max(0, rating + increase);
                ratings[order[i]] = rating;
                perPlayer[order[i]] = new JObject { ["place"] = place, ["ratingIncrease"] = increase, ["overallRating"] = rating };
            }
            var gameResult = new JObject { ["state"] = "SUCCESS", ["resultsNullable"] = perPlayer, ["errorInfoNullable"] = null };
            SendGameFinished(room, gameResult);
        }

        private void InterruptMatch(Room room, string message)
        {
            room.match = null;
            var gameResult = new JObject
            {
                ["state"] = "INTERRUPTED",
                ["resultsNullable"] = null,
                ["errorInfoNullable"] = new JObject { ["message"] = message }
            };
            SendGameFinished(room, gameResult);
        }

        private void SendGameFinished(Room room, JObject gameResult)
        {
            var p = new SFSObject();
            p.PutUtfString("gr", gameResult.ToString(Formatting.None));
            foreach (var u in room.users)
                SendExtension(u, "gf", p, room);
        }

        #endregion
    }
}
