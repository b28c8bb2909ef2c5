/*
 * Keeps named float stats in the GamePrefs stats dictionary and saves after each change; Init must
 * run first, since every method uses the resolved prefs.
 */
using UnityEngine;

public class PS4StatsWorker : IStatsWorker
{
    private GamePrefs m_prefs;

    public void Init()
    {
        m_prefs = DI.DependencyInjector.Resolve<GamePrefs>();
    }

    public void SetStat(string key, int value) {
        SetStat(key, (float)value);
    }

    public void SetStat(string key, float value)
    {
        float curValue = 0.0f;
        GetStat(key, out curValue);
        // Equal values skip the save; a missing key reads as 0, so setting 0 on an absent key
        // stores nothing.
        if (value == curValue)
            return;
        
        m_prefs.stats.fourStats[key] = (float)value;
        m_prefs.stats.Save();
    }

    public void GetStat(string key, out int value) {
        float curValue = 0.0f;
        GetStat(key, out curValue);
        // The cast truncates toward zero: 2.9 becomes 2.
        value = (int)curValue;
    }

    public void GetStat(string key, out float value) {
        if (!m_prefs.stats.fourStats.TryGetValue(key, out value))
            value = 0.0f;
    }

    public void ClearStats()
    {
        m_prefs.stats.fourStats.Clear();
        m_prefs.stats.Save();
    }
}
