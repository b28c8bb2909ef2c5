namespace DB.Meta
{
    // Cup norms of a track and mode. Drift modes: points, higher is better. Time attack: seconds, lower is better.
    // carId/profileId 0 = the norm of every car/setup on that track and mode.
    public class RaceResultNorm : BaseMeta
    {
        public int trackId;
        public int carId;
        public int profileId;
        public RaceMode raceMode;
        public float gold;
        public float silver;
        public float bronze;
        public int goldAward;
        public int silverAward;
        public int bronzeAward;

        public bool isTimeNorm
        {
            get { return raceMode == RaceMode.TimeAttack; }
        }

        public float GetGoldTime()
        {
            return gold;
        }

        public float GetSilverTime()
        {
            return silver;
        }

        public float GetBronzeTime()
        {
            return bronze;
        }

        // cupIndex 1 = gold, 2 = silver, 3 = bronze.
        public float GetNorm(int cupIndex)
        {
            switch (cupIndex)
            {
                case 1:
                    return gold;
                case 2:
                    return silver;
                case 3:
                    return bronze;
                default:
                    return 0f;
            }
        }

        public int GetAward(int cupIndex)
        {
            switch (cupIndex)
            {
                case 1:
                    return goldAward;
                case 2:
                    return silverAward;
                case 3:
                    return bronzeAward;
                default:
                    return 0;
            }
        }

        // 1 gold, 2 silver, 3 bronze, 0 no cup. `value` is points (drift) or a time in seconds (time attack).
        public int GetCupIndex(float value)
        {
            for (int cup = 1; cup <= 3; cup++)
            {
                float norm = GetNorm(cup);
                bool reached = isTimeNorm ? value > 0f && value <= norm : value >= norm;
                if (reached)
                {
                    return cup;
                }
            }
            return 0;
        }

        public int GetCupIndex(float? value)
        {
            return value.HasValue ? GetCupIndex(value.Value) : 0;
        }

        public int GetCupIndex(RaceResult result)
        {
            if (result == null)
            {
                return 0;
            }
            return isTimeNorm ? GetCupIndex(result.GetBestLapTime()) : GetCupIndex(result.recordDriftPoints);
        }
    }
}
