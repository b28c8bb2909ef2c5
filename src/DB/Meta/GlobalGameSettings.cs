using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DB.Meta
{
    // Start values, the experience table and the exp rewards (a single record).
    public class GlobalGameSettings
    {
        public class ExpSettings
        {
            public int raceStart;
            public int raceEnd;
            public int mp_raceStart;
            public int mp_raceEnd;
            public int gold;
            public int silver;
            public int bronze;
            public float elapsedPerSecond;
            public float estimatePerSecond;
        }

        public int startCoins;
        public int startRatingPoints;
        public int goldMoney;
        // expTable[i] = total exp at which level i+1 starts (expTable[0] = 0 for level 1).
        public List<int> expTable = new List<int>();
        public ExpSettings expSettings = new ExpSettings();

        public ReadOnlyCollection<int> expTableList
        {
            get { return expTable.AsReadOnly(); }
        }
    }
}
