using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace PelvaLix.Gameplay.RatingSystem
{
    // The player's online rating: season phase and rating (rating/getShortSeasonInfo) and the league table with the
    // player's place (rating/getLeaguesInfo) from the master server. Without a signed-in player or a server the
    // answers come at once from what is known: the season "Inactive", the last rating or 0, and the league table of
    // Resources/RatingLeagues.json.
    public class GlobalRating
    {
        private const string LEAGUES_RESOURCE = "RatingLeagues";
        private const string RANK_SPRITES_PATH = "UI/Ranks/rank_";

        private static GlobalRating s_instance;

        private RestLeaguesInfo m_leagues;
        private RestRatingSeasonInfo m_seasonInfo;
        private readonly Dictionary<int, Sprite> m_rankSprites = new Dictionary<int, Sprite>();

        public static GlobalRating Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new GlobalRating();
                return s_instance;
            }
        }

        // The player's result of the running season as the server last told it; null until then.
        public RestRatingPlayerResult playerResult { get; private set; }

        public RestRatingSeasonInfo lastSeasonInfo
        {
            get { return m_seasonInfo; }
        }

        public RestLeaguesInfo lastLeaguesInfo
        {
            get { return m_leagues; }
        }

        public void GetShortSeasonInfo(Action<RestRatingSeasonInfo> callback)
        {
            if (!IsOnline())
            {
                Answer(callback, OfflineSeasonInfo());
                return;
            }

            GameSync.apiClient.CallPost<RestRatingSeasonInfo>("rating/getShortSeasonInfo", (info, error) =>
            {
                if (error.type != Error.EType.None || info == null || info.infosPerType == null)
                {
                    Answer(callback, OfflineSeasonInfo());
                    return;
                }

                m_seasonInfo = info;
                RestRatingSeasonShortInfo simple;
                if (info.infosPerType.TryGetValue(RatingSeasonType.Simple.ToFriendlyString(), out simple) && simple != null && simple.playerResult != null)
                    playerResult = simple.playerResult;
                Answer(callback, info);
            }, null, null, TokenFields());
        }

        public void GetLeaguesInfo(Action<RestLeaguesInfo> callback)
        {
            if (!IsOnline())
            {
                Answer(callback, OfflineLeaguesInfo());
                return;
            }

            GameSync.apiClient.CallPost<RestLeaguesInfo>("rating/getLeaguesInfo", (info, error) =>
            {
                if (error.type != Error.EType.None || info == null || info.leagues == null || info.leagues.Count == 0)
                {
                    Answer(callback, OfflineLeaguesInfo());
                    return;
                }

                m_leagues = info;
                Answer(callback, info);
            }, null, null, TokenFields());
        }

        // The rank badge of a rating: one per sub-league of the league table, lowest first.
        public Sprite GetSpriteRank(ulong rating)
        {
            int rank = GetRankIndex(rating);
            Sprite sprite;
            if (!m_rankSprites.TryGetValue(rank, out sprite) || sprite == null)
            {
                sprite = UIUtils.LoadUISprite(RANK_SPRITES_PATH + rank);
                m_rankSprites[rank] = sprite;
            }
            return sprite;
        }

        // Index of the sub-league holding the rating, counted over all leagues from the lowest (0).
        public int GetRankIndex(ulong rating)
        {
            RestLeaguesInfo table = m_leagues ?? DefaultLeagues();
            int index = 0;
            int last = 0;
            foreach (RestLeagueInfo league in table.leagues)
            {
                foreach (RestSubLeagueConfig sub in league.subLeagueConfigs)
                {
                    if (rating >= (ulong)Math.Max(0, sub.minRating) && rating <= (ulong)Math.Max(0, sub.maxRating))
                        return index;
                    last = index;
                    index++;
                }
            }
            return last;
        }

        private static bool IsOnline()
        {
            return WebConfigManager.status != WebConfigManager.EStatus.HaveNoInternet && GameSync.isAuthorized;
        }

        private static Dictionary<string, string> TokenFields()
        {
            return new Dictionary<string, string> { { "token", GameSync.token } };
        }

        private RestRatingSeasonInfo OfflineSeasonInfo()
        {
            var info = new RestRatingSeasonInfo();
            info.infosPerType[RatingSeasonType.Simple.ToFriendlyString()] = new RestRatingSeasonShortInfo
            {
                currentPhaseValue = RatingSeasonState.Inactive,
                millisecondsUntilFinish = 0,
                playerResult = playerResult ?? new RestRatingPlayerResult { rating = 0, qualified = false }
            };
            return info;
        }

        private RestLeaguesInfo OfflineLeaguesInfo()
        {
            RestLeaguesInfo table = m_leagues ?? DefaultLeagues();
            return new RestLeaguesInfo { leagues = table.leagues, playerPosition = null };
        }

        private static RestLeaguesInfo DefaultLeagues()
        {
            TextAsset asset = Resources.Load<TextAsset>(LEAGUES_RESOURCE);
            RestLeaguesInfo table = null;
            if (asset != null)
            {
                try
                {
                    table = JSON.Parse<RestLeaguesInfo>(asset.text);
                }
                catch (Exception e)
                {
                    GameLog.Print(AlertLevel.Error, "Rating", LEAGUES_RESOURCE + " is not readable: " + e.Message);
                }
            }
            if (table == null)
                table = new RestLeaguesInfo();
            if (table.leagues == null)
                table.leagues = new List<RestLeagueInfo>();
            return table;
        }

        private static void Answer<T>(Action<T> callback, T value)
        {
            if (callback == null)
                return;
            try
            {
                callback(value);
            }
            catch (Exception e)
            {
                GameLog.Print(AlertLevel.Error, "Rating", "rating answer handler failed: " + e);
            }
        }
    }
}
