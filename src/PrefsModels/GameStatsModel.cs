using System.Collections.Generic;
using DB.Meta;

namespace PrefsModels
{
    // Career statistics and best race results (GamePrefs.stats). Writers change the fields, then call Save().
    public class GameStatsModel : BasePrefsModel
    {
        // Best-result lists of one XDS track configuration (higher scores first).
        public class XDSRaceTop
        {
            public List<float> firstRaceTop = new List<float>();
            public List<float> secondRaceTop = new List<float>();
        }

        public int cups1;
        public int cups2;
        public int cups3;
        public int driftRacesPlayed;
        public int timeAttackRacesPlayed;
        public int MPRacesPlayed;
        public float maxPointsPerRace;
        public float maxPointsPerDrift;
        public float averagePointsPerRace;
        public long timeInGame;

        public int cups
        {
            get { return cups1 + cups2 + cups3; }
        }

        // car id -> distance driven
        public Dictionary<int, float> carMileage = new Dictionary<int, float>();
        // TrackMetaConfig.EncodeName(mode, scene) -> best XDS results
        public Dictionary<string, XDSRaceTop> xdsRaceTop = new Dictionary<string, XDSRaceTop>();
        // platform stat name -> value (PS4 stats worker)
        public Dictionary<string, float> fourStats = new Dictionary<string, float>();

        public List<RaceResult> raceResults = new List<RaceResult>();
        // track id -> last race mode played there
        public Dictionary<int, RaceMode> lastRaceModeForTrack = new Dictionary<int, RaceMode>();

        public RaceResult GetRaceResult(int trackId, int carId, int profileId, RaceMode mode)
        {
            return raceResults.Find(r => r.trackId == trackId && r.carId == carId && r.profileId == profileId && r.raceMode == mode);
        }

        // Stores a result under its own track/car/setup/mode keys, replacing the one kept there.
        public void SetRaceResult(RaceResult result)
        {
            raceResults.RemoveAll(r => r.trackId == result.trackId && r.carId == result.carId
                && r.profileId == result.profileId && r.raceMode == result.raceMode);
            raceResults.Add(result);
            Save();
        }

        public RaceMode GetLastRaceModeForTrack(int trackId)
        {
            return lastRaceModeForTrack.TryGetValue(trackId, out RaceMode mode) ? mode : RaceMode.Drift;
        }

        public void SetLastRaceModeForTrack(int trackId, RaceMode mode)
        {
            if (lastRaceModeForTrack.TryGetValue(trackId, out RaceMode old) && old == mode)
            {
                return;
            }
            lastRaceModeForTrack[trackId] = mode;
            Save();
        }

        // The best score of both XDS runs; 0 when none was recorded.
        public float GetXDSBestResult(string key)
        {
            float best = 0f;
            if (key != null && xdsRaceTop.TryGetValue(key, out XDSRaceTop top))
            {
                foreach (float score in top.firstRaceTop)
                {
                    if (score > best)
                    {
                        best = score;
                    }
                }
                foreach (float score in top.secondRaceTop)
                {
                    if (score > best)
                    {
                        best = score;
                    }
                }
            }
            return best;
        }
    }
}
