// Stand-in for Steamworks.NET: SteamUserStats (stats and achievements of the local user, kept in memory for the run).
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        // One numeric value per stat name; int and float reads see the same value.
        private static readonly Dictionary<string, double> s_stats = new Dictionary<string, double>();
        private static int s_storeCount;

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
            s_stats.TryGetValue(pchName, out value);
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
            s_stats.TryGetValue(pchName, out value);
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
            s_stats[pchName] = nData;
            return true;
        }

        public static bool SetStat(string pchName, float fData)
        {
            SteamAPI.RequireInit();
            if (string.IsNullOrEmpty(pchName))
            {
                return false;
            }
            s_stats[pchName] = fData;
            return true;
        }

        public static bool StoreStats()
        {
            SteamAPI.RequireInit();
            s_storeCount++;
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            SteamAPI.RequireInit();
            s_stats.Clear();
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
            return s_stats.TryGetValue(name, out value);
        }

        internal static void ResetStore()
        {
            s_stats.Clear();
            s_storeCount = 0;
        }
    }
}
