// Stand-in for the multiplayer master server and CDN: subscriptions (CDN file, Steam micro-transactions), rating matchmaking, rating season.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public partial class MasterServerStandIn
    {
        public class SubscriptionPlan
        {
            public int id;
            public bool disabled;
            public string duration;
            public int days;
            public Dictionary<string, string> descriptions;
            public Dictionary<string, int> firstPaymentCents;
            public Dictionary<string, int> periodicPaymentCents;
            public string periodicPaymentPeriod;
        }

        private class Order
        {
            public long orderId;
            public string player;
            public int subscriptionId;
            public string currency;
        }

        private class Seeker
        {
            public string player;
            public string name;
            public string version;
            public int crossPlayMask;
            public JObject foundGame;
        }

        // The CDN's /Subscriptions.json.
        public readonly List<SubscriptionPlan> plans = new List<SubscriptionPlan>
        {
            Plan(1, "1M", 30, "Monthly", 499, 499, "MONTH"),
            Plan(2, "3M", 90, "Quarterly", 1299, 1299, "QUARTER"),
            Plan(3, "1Y", 365, "Yearly", 3999, 3999, "YEAR"),
        };

        public string currency = "USD";

        // Agreements by player id (see PlayerOf); an agreement is {id, subscriptionId, status, startDate, endDate, ...}.
        private readonly Dictionary<string, JObject> m_agreements = new Dictionary<string, JObject>();
        private readonly Dictionary<long, Order> m_orders = new Dictionary<long, Order>();
        private long m_nextOrderId = 1000;

        // Rating matchmaking and season; ratings are shared with the linked game nodes (they settle the games).
        public IDictionary<string, int> ratings = new ConcurrentDictionary<string, int>();
        public int startRating = 1000;
        public int matchmakingTrackId = 1;
        public long avgSearchTimeMills = 30000;
        public string seasonPhase = "Active";
        public long seasonMillisecondsUntilFinish = 7L * 24 * 3600 * 1000;
        public int qualificationRaces;
        private readonly List<Seeker> m_queue = new List<Seeker>();
        private readonly Dictionary<string, int> m_racesPlayed = new Dictionary<string, int>();

        private static SubscriptionPlan Plan(int id, string duration, int days, string title, int first, int periodic, string period)
        {
            return new SubscriptionPlan
            {
                id = id,
                duration = duration,
                days = days,
                descriptions = new Dictionary<string, string> { { "en", title } },
                firstPaymentCents = new Dictionary<string, int> { { "USD", first }, { "EUR", first * 9 / 10 } },
                periodicPaymentCents = new Dictionary<string, int> { { "USD", periodic }, { "EUR", periodic * 9 / 10 } },
                periodicPaymentPeriod = period
            };
        }

        private void AddServiceRoutes()
        {
            m_routes["txn/getTxnCurrency"] = form => PlayerOf(form) == null ? Fail(401, "Not authorized") : Ok(new JValue(currency));
            m_routes["txn/getTxnAgreement"] = GetTxnAgreement;
            m_routes["txn/initTxn"] = InitTxn;
            m_routes["txn/finalizeTxn"] = FinalizeTxn;
            m_routes["txn/cancelTxnAgreement"] = CancelTxnAgreement;
            m_routes["matchmaking/findRatingGame"] = FindRatingGame;
            m_routes["matchmaking/stopSearch"] = StopSearch;
            m_routes["rating/getShortSeasonInfo"] = GetShortSeasonInfo;
            m_routes["rating/getLeaguesInfo"] = GetLeaguesInfo;
        }

        private JObject SubscriptionsJson()
        {
            var data = new JArray();
            foreach (var plan in plans)
            {
                data.Add(new JObject
                {
                    ["id"] = plan.id,
                    ["disabled"] = plan.disabled,
                    ["duration"] = plan.duration,
                    ["descriptions"] = JObject.FromObject(plan.descriptions),
                    ["firstPaymentCents"] = JObject.FromObject(plan.firstPaymentCents),
                    ["periodicPaymentCents"] = JObject.FromObject(plan.periodicPaymentCents),
                    ["periodicPaymentPeriod"] = plan.periodicPaymentPeriod
                });
            }
            return new JObject { ["data"] = data };
        }

        #region Payments

        private Reply GetTxnAgreement(Dictionary<string, string> form)
        {
            string player = PlayerOf(form);
            if (player == null)
                return Fail(401, "Not authorized");
            JObject agreement;
            m_agreements.TryGetValue(player, out agreement);
            return Ok(new JObject { ["agreement"] = agreement });
        }

        // {token, language, currency, subscriptionId} -> {orderId}; Steam then asks the user to authorize the order.
        private Reply InitTxn(Dictionary<string, string> form)
        {
            string player = PlayerOf(form);
            if (player == null)
                return Fail(401, "Not authorized");
            int subscriptionId;
            string sub;
            form.TryGetValue("subscriptionId", out sub);
            if (!int.TryParse(sub, out subscriptionId) || !plans.Any(p => p.id == subscriptionId && !p.disabled))
                return Fail(400, "Unknown subscription: " + sub);
            string cur;
            var order = new Order { orderId = ++m_nextOrderId, player = player, subscriptionId = subscriptionId, currency = form.TryGetValue("currency", out cur) ? cur : currency };
            m_orders[order.orderId] = order;
            // The publisher's server hands the order to Steam (ISteamMicroTxn/InitTxn): the user is asked to authorize it.
            Steamworks.SteamStandIn.InitTxn((ulong)order.orderId);
            return Ok(new JObject { ["orderId"] = order.orderId });
        }

        // {token, orderId}: after Steam authorized the order the agreement becomes active.
        private Reply FinalizeTxn(Dictionary<string, string> form)
        {
            string player = PlayerOf(form);
            if (player == null)
                return Fail(401, "Not authorized");
            long orderId;
            Order order;
            string text;
            form.TryGetValue("orderId", out text);
            if (!long.TryParse(text, out orderId) || !m_orders.TryGetValue(orderId, out order) || order.player != player)
                return Fail(404, "Unknown order: " + text);
            m_orders.Remove(orderId);
            m_agreements[player] = Agreement(order.subscriptionId, order.currency, DateTime.Today);
            return Ok(new JValue("FINALIZED"));
        }

        private Reply CancelTxnAgreement(Dictionary<string, string> form)
        {
            string player = PlayerOf(form);
            if (player == null)
                return Fail(401, "Not authorized");
            JObject agreement;
            if (!m_agreements.TryGetValue(player, out agreement))
                return Fail(404, "No agreement");
            agreement["status"] = "Canceled";
            agreement["nextPaymentDate"] = null;
            return Ok(new JValue("CANCELED"));
        }

        private JObject Agreement(int subscriptionId, string cur, DateTime start)
        {
            SubscriptionPlan plan = plans.First(p => p.id == subscriptionId);
            int cents;
            if (!plan.periodicPaymentCents.TryGetValue(cur, out cents))
                cents = plan.periodicPaymentCents["USD"];
            string end = start.AddDays(plan.days).ToString("yyyyMMdd");
            return new JObject
            {
                ["id"] = Guid.NewGuid().ToString("N"),
                ["subscriptionId"] = subscriptionId,
                ["status"] = "Active",
                ["periodicPaymentPeriod"] = plan.periodicPaymentPeriod,
                ["startDate"] = start.ToString("yyyyMMdd"),
                ["endDate"] = end,
                ["periodicPaymentCents"] = cents,
                ["currency"] = cur,
                ["createdDate"] = start.ToString("yyyyMMdd"),
                ["nextPaymentDate"] = end,
                ["lastPaymentDate"] = start.ToString("yyyyMMdd"),
                ["lastPaymentCents"] = cents,
                ["outstanding"] = 0,
                ["failedAttempts"] = 0
            };
        }

        // Test hook: the player (token or player id) holds an active agreement from today.
        public void CreateActiveAgreement(string token, int subscriptionId)
        {
            lock (m_lock)
            {
                string player = PlayerOf(new Dictionary<string, string> { { "token", token } });
                m_agreements[player] = Agreement(subscriptionId, currency, DateTime.Today);
            }
        }

        // Test hook: the agreement's JSON, or null.
        public string GetAgreement(string token)
        {
            lock (m_lock)
            {
                JObject agreement;
                string player = PlayerOf(new Dictionary<string, string> { { "token", token } });
                return player != null && m_agreements.TryGetValue(player, out agreement) ? agreement.ToString() : null;
            }
        }

        #endregion

        #region Rating matchmaking

        private int RatingOf(string player)
        {
            int rating;
            return ratings.TryGetValue(player, out rating) ? rating : startRating;
        }

        // {token, name, version, crossPlayMask} polled while searching -> {foundGame, totalUsersInQueue, avgSearchTimeMills};
        // two seekers make a game: a room on the first node, foundGame {name, publicIp, clientPort, opponents[{id, name, rating}]}.
        private Reply FindRatingGame(Dictionary<string, string> form)
        {
            string player = PlayerOf(form);
            if (player == null)
                return Fail(401, "Not authorized");
            GameServerStandIn node = m_nodes.FirstOrDefault(n => n.isRunning);
            if (node == null)
                return Fail(503, "No game nodes");
            Seeker me = m_queue.Find(s => s.player == player);
            if (me == null)
            {
                string text;
                int mask;
                me = new Seeker
                {
                    player = player,
                    name = form.TryGetValue("name", out text) ? text : player,
                    version = form.TryGetValue("version", out text) ? text : "",
                    crossPlayMask = int.TryParse(form.ContainsKey("crossPlayMask") ? form["crossPlayMask"] : "", out mask) ? mask : 1
                };
                m_queue.Add(me);
            }
            if (me.foundGame == null)
            {
                Seeker other = m_queue.Find(s => s != me && s.foundGame == null);
                if (other != null)
                    MakeRatingGame(node, other, me);
            }
            return Ok(new JObject
            {
                ["foundGame"] = me.foundGame,
                ["totalUsersInQueue"] = m_queue.Count(s => s.foundGame == null),
                ["avgSearchTimeMills"] = avgSearchTimeMills
            });
        }

        private void MakeRatingGame(GameServerStandIn node, Seeker first, Seeker second)
        {
            string name = "rating_" + Guid.NewGuid().ToString("N");
            int mask = first.crossPlayMask & 0xffff;
            node.CreateRoom(name, 2, new Dictionary<string, object>
            {
                { "n", name }, { "c", "Rating game" }, { "k", first.version }, { "x", mask | mask << 16 }, { "j", "" },
                { "m", 2 }, { "2", matchmakingTrackId }, { "s", 1 }, { "l", 0 }, { "o", "" }
            });
            var opponents = new JArray();
            foreach (var s in new[] { first, second })
                opponents.Add(new JObject { ["id"] = s.player, ["name"] = s.name, ["rating"] = RatingOf(s.player) });
            var game = new JObject { ["name"] = name, ["publicIp"] = node.host, ["clientPort"] = node.port, ["opponents"] = opponents };
            first.foundGame = game;
            second.foundGame = (JObject)game.DeepClone();
            foreach (var s in new[] { first, second })
            {
                int played;
                m_racesPlayed.TryGetValue(s.player, out played);
                m_racesPlayed[s.player] = played + 1;
            }
        }

        private Reply StopSearch(Dictionary<string, string> form)
        {
            string player = PlayerOf(form);
            if (player == null)
                return Fail(401, "Not authorized");
            m_queue.RemoveAll(s => s.player == player);
            return Ok(new JValue("STOPPED"));
        }

        // Test hook: players waiting in the queue.
        public List<string> GetQueue()
        {
            lock (m_lock)
                return m_queue.Where(s => s.foundGame == null).Select(s => s.player).ToList();
        }

        #endregion

        #region Season

        private JObject PlayerResult(string player)
        {
            int played;
            m_racesPlayed.TryGetValue(player, out played);
            return new JObject
            {
                ["playerId"] = player,
                ["rating"] = RatingOf(player),
                ["racesCount"] = played,
                ["qualified"] = played >= qualificationRaces
            };
        }

        // {token} -> {infosPerType: {"simple": {seasonId, currentPhaseValue, millisecondsUntilFinish, playerResult}}}
        private Reply GetShortSeasonInfo(Dictionary<string, string> form)
        {
            string player = PlayerOf(form);
            if (player == null)
                return Fail(401, "Not authorized");
            var info = new JObject
            {
                ["seasonId"] = 1,
                ["currentPhaseValue"] = seasonPhase,
                ["millisecondsUntilFinish"] = seasonMillisecondsUntilFinish,
                ["playerResult"] = PlayerResult(player)
            };
            return Ok(new JObject { ["infosPerType"] = new JObject { ["simple"] = info } });
        }

        // Four leagues of three sub-leagues over rating bands of 500 (index 0 = lowest) and the player's place in them.
        private Reply GetLeaguesInfo(Dictionary<string, string> form)
        {
            string player = PlayerOf(form);
            if (player == null)
                return Fail(401, "Not authorized");
            const int LEAGUES = 4;
            const int SUB_LEAGUES = 3;
            const int BAND = 500;
            var leagues = new JArray();
            for (int l = 0; l < LEAGUES; l++)
            {
                var subs = new JArray();
                for (int s = 0; s < SUB_LEAGUES; s++)
                {
                    int min = l * BAND + s * BAND / SUB_LEAGUES;
                    int max = l == LEAGUES - 1 && s == SUB_LEAGUES - 1 ? int.MaxValue : l * BAND + (s + 1) * BAND / SUB_LEAGUES - 1;
                    subs.Add(new JObject { ["subLeagueId"] = (l + 1) + "-" + (s + 1), ["minRating"] = min, ["maxRating"] = max });
                }
                leagues.Add(new JObject { ["leagueId"] = (l + 1).ToString(), ["subLeagueConfigs"] = subs });
            }
            int rating = RatingOf(player);
            int league = Math.Min(LEAGUES - 1, rating / BAND);
            int sub = Math.Min(SUB_LEAGUES - 1, (rating - league * BAND) * SUB_LEAGUES / BAND);
            var band = (JObject)leagues[league]["subLeagueConfigs"][sub];
            int position = ratings.Count(kv => kv.Key != player && kv.Value > rating && kv.Value >= (int)band["minRating"] && kv.Value <= (int)band["maxRating"]);
            return Ok(new JObject
            {
                ["leagues"] = leagues,
                ["playerPosition"] = new JObject { ["leagueId"] = (league + 1).ToString(), ["subLeagueId"] = band["subLeagueId"], ["positionInSubLeague"] = position }
            });
        }

        #endregion
    }
}
