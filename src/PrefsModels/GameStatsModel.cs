using System.Collections.Generic;
using DB.Meta;
using SimpleJSON;
using UnityEngine;

namespace PrefsModels
{
    // Career statistics and best race results (GamePrefs.stats). Writers change the fields, then call Save().
    // Each save also adds the play time of the session and hands the distance driven since the last save on to the
    // platform stat Travel (km).
    public class GameStatsModel : BasePrefsModel
    {
        private const float KM_PER_MILE = 1.60934f;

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
        // seconds played up to m_sessionStart
        private long m_timeInGame;

        [JsonIgnore]
        private float m_sessionStart;
        // the part of the mileage already added to the Travel stat (the rest goes with a later save)
        private float m_reportedMiles;

        public int cups
        {
            get { return cups1 + cups2 + cups3; }
        }

        // Seconds played, this session included.
        public long timeInGame
        {
            get { return m_timeInGame + (long)(Time.realtimeSinceStartup - m_sessionStart); }
        }

        // car id -> miles driven (the race speedometer counts them)
        public Dictionary<int, float> carMileage = new Dictionary<int, float>();
        // TrackMetaConfig.EncodeName(mode, scene) -> best XDS results
        public Dictionary<string, XDSRaceTop> xdsRaceTop = new Dictionary<string, XDSRaceTop>();
        // platform stat name -> value (PS4 stats worker)
        public Dictionary<string, float> fourStats = new Dictionary<string, float>();

        public List<RaceResult> raceResults = new List<RaceResult>();
        // track id -> last race mode played there
        public Dictionary<int, RaceMode> lastRaceModeForTrack = new Dictionary<int, RaceMode>();

        public override void PostLoad()
        {
            m_sessionStart = Time.realtimeSinceStartup;
        }

        public override void Save()
        {
            if (isSaveAllowed)
            {
                // whole seconds move to the saved total, the fraction stays with the session
                long played = (long)(Time.realtimeSinceStartup - m_sessionStart);
                m_timeInGame += played;
                m_sessionStart += played;
                float miles = TotalMiles();
                if (miles > m_reportedMiles && !GameOverlay.Overlay.instance.isShut)
                {
                    StatsManager.AddToStat(StatsManager.EStats.Travel, (miles - m_reportedMiles) * KM_PER_MILE);
                    m_reportedMiles = miles;
                }
            }
            base.Save();
        }

        private float TotalMiles()
        {
            float miles = 0f;
            foreach (float value in carMileage.Values)
            {
                miles += value;
            }
            return miles;
        }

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
