using System.Collections.Generic;

namespace PelvaLix.Gameplay.RatingSystem
{
    // Answers of the master server's rating routes (rating/getShortSeasonInfo, rating/getLeaguesInfo).

    public class RestRatingPlayerResult
    {
        public string playerId;
        public int rating;
        public int racesCount;
        public bool qualified;
    }

    public class RestRatingSeasonShortInfo
    {
        public int seasonId;
        public RatingSeasonState currentPhaseValue;
        public long millisecondsUntilFinish;
        public RestRatingPlayerResult playerResult;
    }

    public class RestRatingSeasonInfo
    {
        // RatingSeasonType.ToFriendlyString() -> that season's info.
        public Dictionary<string, RestRatingSeasonShortInfo> infosPerType = new Dictionary<string, RestRatingSeasonShortInfo>();
    }

    public class RestSubLeagueConfig
    {
        public string subLeagueId;
        public int minRating;
        public int maxRating;
    }

    public class RestLeagueInfo
    {
        public string leagueId;
        public List<RestSubLeagueConfig> subLeagueConfigs = new List<RestSubLeagueConfig>();
    }

    public class RestPlayerPosition
    {
        public string leagueId;
        public string subLeagueId;
        public int positionInSubLeague;
    }

    // Leagues from lowest to highest, each with its sub-leagues from lowest to highest; the player's place (null
    // when unknown).
    public class RestLeaguesInfo
    {
        public List<RestLeagueInfo> leagues = new List<RestLeagueInfo>();
        public RestPlayerPosition playerPosition;
    }
}
