/*
 * IStatsWorker backed by Steam user stats. Reads pass straight through, and writes are dropped
 * while the overlay reports isShut.
 */
using Steamworks;

public class SteamStatsWorker : IStatsWorker
{
    public void Init()
    {
    }

    public void SetStat(string key, int value)
    {
        if (GameOverlay.Overlay.instance.isShut)
        {
            return;
        }

        SteamUserStats.SetStat(key, value);
        // Stats are stored immediately after every single set.
        SteamUserStats.StoreStats();
    }

    public void SetStat(string key, float value)
    {
        if (GameOverlay.Overlay.instance.isShut)
        {
            return;
        }

        SteamUserStats.SetStat(key, value);
        SteamUserStats.StoreStats();
    }

    public void GetStat(string key, out int value)
    {
        SteamUserStats.GetStat(key, out value);
    }

    public void GetStat(string key, out float value)
    {
        SteamUserStats.GetStat(key, out value);
    }

    public void ClearStats()
    {
        // Passing true also resets achievements before storing.
        SteamUserStats.ResetAllStats(true);
        SteamUserStats.StoreStats();
    }
}
