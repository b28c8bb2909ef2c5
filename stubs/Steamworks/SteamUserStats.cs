// Stand-in for Steamworks.NET: SteamUserStats (stats and achievements of the local user; StoreStats keeps the stats, as Steam
// does, in persistentDataPath/steam_stats/<steamid>.json).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Steamworks
{
    public static class SteamUserStats
    {
        // One numeric value per stat name; int and float reads see the same value.
        private static Dictionary<string, double> s_stats;
        private static string s_file;
        private static int s_storeCount;

        // The local user's stats, read from their file at the first use after a (re)start.
        private static Dictionary<string, double> stats
        {
            get
            {
                if (s_stats == null)
                {
                    s_file = Path.Combine(UnityEngine.Application.persistentDataPath, "steam_stats", SteamStandIn.localSteamId + ".json");
                    s_stats = File.Exists(s_file) ? JsonConvert.DeserializeObject<Dictionary<string, double>>(File.ReadAllText(s_file)) : new Dictionary<string, double>();
                }
                return s_stats;
            }
        }

        internal static int storeCount { get { return s_storeCount; } }

        public static bool GetStat(string pchName, out int pData)
        {
            SteamAPI.RequireInit();
            double value;
            if (string.IsNullOrEmpty(pchName))
            {
                pData = 0;
                return false;
            }
            stats.TryGetValue(pchName, out value);
            pData = (int)value;
            return true;
        }

        public static bool GetStat(string pchName, out float pData)
        {
            SteamAPI.RequireInit();
            double value;
            if (string.IsNullOrEmpty(pchName))
            {
                pData = 0f;
                return false;
            }
            stats.TryGetValue(pchName, out value);
            pData = (float)value;
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            SteamAPI.RequireInit();
            if (string.IsNullOrEmpty(pchName))
            {
                return false;
            }
            stats[pchName] = nData;
            return true;
        }

        public static bool SetStat(string pchName, float fData)
        {
            SteamAPI.RequireInit();
            if (string.IsNullOrEmpty(pchName))
            {
                return false;
            }
            stats[pchName] = fData;
            return true;
        }

        public static bool StoreStats()
        {
            SteamAPI.RequireInit();
            string json = JsonConvert.SerializeObject(stats);
            Directory.CreateDirectory(Path.GetDirectoryName(s_file));
            File.WriteAllText(s_file, json);
            s_storeCount++;
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            SteamAPI.RequireInit();
            stats.Clear();
            return true;
        }

        // Nothing sets an achievement, so the user has none.
        public static uint GetNumAchievements()
        {
            SteamAPI.RequireInit();
            return 0;
        }

        public static string GetAchievementName(uint iAchievement)
        {
            SteamAPI.RequireInit();
            return "";
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            SteamAPI.RequireInit();
            pbAchieved = false;
            return false;
        }

        internal static bool TryPeek(string name, out double value)
        {
            return stats.TryGetValue(name, out value);
        }

        internal static void ResetStore()
        {
            s_stats = null;
            s_storeCount = 0;
        }
    }
}
