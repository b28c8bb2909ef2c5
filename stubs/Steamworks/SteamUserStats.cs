// Stand-in for Steamworks.NET: SteamUserStats (stats and achievements of the local user, kept in memory for the run).
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        // One numeric value per stat name; int and float reads see the same value.
        private static readonly Dictionary<string, double> s_stats = new Dictionary<string, double>();
        private static readonly List<string> s_achievementOrder = new List<string>();
        private static readonly Dictionary<string, bool> s_achievements = new Dictionary<string, bool>();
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
            if (bAchievementsToo)
            {
                foreach (var name in s_achievementOrder)
                {
                    s_achievements[name] = false;
                }
            }
            return true;
        }

        public static uint GetNumAchievements()
        {
            SteamAPI.RequireInit();
            return (uint)s_achievementOrder.Count;
        }

        public static string GetAchievementName(uint iAchievement)
        {
            SteamAPI.RequireInit();
            return iAchievement < s_achievementOrder.Count ? s_achievementOrder[(int)iAchievement] : "";
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            SteamAPI.RequireInit();
            if (pchName == null || !s_achievements.TryGetValue(pchName, out pbAchieved))
            {
                pbAchieved = false;
                return false;
            }
            return true;
        }

        internal static bool TryPeek(string name, out double value)
        {
            return s_stats.TryGetValue(name, out value);
        }

        internal static void ResetStore()
        {
            s_stats.Clear();
            s_achievements.Clear();
            s_achievementOrder.Clear();
            s_storeCount = 0;
        }
    }
}
