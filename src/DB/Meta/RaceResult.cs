using System.Collections.Generic;

namespace DB.Meta
{
    // The player's best results of one track + car + setup + mode (kept in the stats prefs).
    public class RaceResult
    {
        public int trackId;
        public int carId;
        public int profileId;
        public RaceMode raceMode;
        public float recordDriftPoints;
        public List<float> lapTimes = new List<float>();

        // null while no lap was finished.
        public float? GetBestLapTime()
        {
            float? best = null;
            foreach (float time in lapTimes)
            {
                if (time > 0f && (!best.HasValue || time < best.Value))
                {
                    best = time;
                }
            }
            return best;
        }
    }
}
