using System;
using System.Collections.Generic;

namespace DB.Meta
{
    // The player level each game feature needs (a single record).
    public class FeatuersLocksInfo
    {
        public class FeatureLock
        {
            public GameGlobalFeature feature;
            public int level = 1;
        }

        public List<FeatureLock> locks = new List<FeatureLock>();

        // One entry for every feature; features the data does not name need level 1.
        public Dictionary<GameGlobalFeature, int> GetDispatchedLocks()
        {
            var result = new Dictionary<GameGlobalFeature, int>();
            foreach (GameGlobalFeature feature in Enum.GetValues(typeof(GameGlobalFeature)))
            {
                result[feature] = 1;
            }
            foreach (FeatureLock item in locks)
            {
                result[item.feature] = Math.Max(1, item.level);
            }
            return result;
        }
    }
}
