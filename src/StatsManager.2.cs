using System;
using UnityEngine;
using DB;
using DI;
using Steamworks;

public static class StatsManager
{
    public enum EStats
    {
        None = 0,
        Travel,
        DriftDistance,
        DriftScore,
        CupsBronze,
        CupsSilver,
        CupsGold,
        CupsAllGold,
        ProfileLevel,
        MpWins,
        MpFriendWins,
        ATSpeed,
        ATSideChange,
        ATAngle,
        ATAccuracy,
        ATQuality,
        ATBackward,
        ATClippingZone,
        ATClippingPoint,
        StylishDrift,
        WinterDrift,
        WeatherHindrance,
        Voodoo,
        DriftGuardian,
        QuantityQuality,
        HalloweenCountPumpkins2019,
        HalloweenWin,
    }

    private const float MAX_F_INCREMENT = 10000000.0f;
    private const int MAX_I_INCREMENT = 1000000;

    private static IStatsWorker m_statsWorker;

    public static void Init()
    {
        m_statsWorker = GameOverlay.Overlay.instance.CreateStatsWorker();
        m_statsWorker.Init();

        GameConsole.SetCmd("clear_stats", ClearStats, GameConsole.Flags.Hidden);
        GameConsole.SetCmd("show_stats", DebugAllStats, GameConsole.Flags.Hidden);

        FindIds();
    }

    private static int m_winterTrackId = -1;
    private static int m_winterTrackRevercedId = -1;
    private static int m_voodoCarId = -1;
    private static int m_hornerCarId = -1;

    private static void FindIds()
    {
        BaseModel model = DependencyInjector.Resolve<BaseModel>();

        foreach (DB.Meta.Track item in model.QueryAll<DB.Meta.Track>())
        {
            if (item.scene.ToLowerInvariant().StartsWith("winterfell"))
            {
                if (item.configuration == "Reversed")
                {
                    m_winterTrackRevercedId = item.id;
                }
                else
                {
                    m_winterTrackId = item.id;
                }
            }
        }

        if (m_winterTrackId == -1)
        {
            Debug.LogError("Not found Winter track!");
        }

        if (m_winterTrackRevercedId == -1)
        {
            Debug.LogError("Not found Winter reversed track!");
        }

        foreach (DB.Meta.PlayerCar item in model.QueryAll<DB.Meta.PlayerCar>())
        {
            if (item.name == "Voodoo")
            {
                m_voodoCarId = item.id;
            }
            if (item.name == "Hornet GT")
            {
                m_hornerCarId = item.id;
            }
        }

        if (m_voodoCarId == -1)
        {
            Debug.LogError("Not found car Voodoo!");
        }
        if (m_hornerCarId == -1)
        {
            Debug.LogError("Not found car Hornet GT!");
        }
    }

    static GamePrefs m_prefs;

    public static bool IsWinterfallTrackActive()
    {
        if (m_prefs == null)
        {
            m_prefs = DependencyInjector.Resolve<GamePrefs>();
        }

        int activeTrackId = m_prefs.globals.lastTrackId;

        return activeTrackId == m_winterTrackId || activeTrackId == m_winterTrackRevercedId;
    }

    public static bool IsVoodoActive()
    {
        if (m_prefs == null)
        {
            m_prefs = DependencyInjector.Resolve<GamePrefs>();
        }

        int activeCarId = m_prefs.globals.lastCarId;

        return activeCarId == m_voodoCarId;
    }

    public static bool IsCamaroActive()
    {
        if (m_prefs == null)
        {
            m_prefs = DependencyInjector.Resolve<GamePrefs>();
        }

        int activeCarId = m_prefs.globals.lastCarId;

        return activeCarId == m_hornerCarId;
    }

    public static void ClearStats()
    {
        m_statsWorker.ClearStats();
    }

    public static void GetStat(EStats stat, out int value)
    {
        m_statsWorker.GetStat(stat.ToString(), out value);
    }

    public static void GetStat(EStats stat, out float value)
    {
        m_statsWorker.GetStat(stat.ToString(), out value);
    }

    public static string GetStatAsString(EStats stat, string format = "{0}")
    {
        GetStat(stat, out float floatValue);
        GetStat(stat, out int intValue);

        string result;
        if (floatValue > intValue)
        {
            result = string.Format(format, floatValue);
        }
        else
        {
            result = string.Format(format, intValue);
        }

        Log(stat + " : " + result);
        return result;
    }

    public static void SetStat(EStats stat, int value)
    {
        if (m_statsWorker != null)
        {
            m_statsWorker.SetStat(stat.ToString(), ValidateInt(value));
            Log("Set stat: " + stat + " : " + value);
        }
    }

    public static void SetStat(EStats stat, float value)
    {
        if (m_statsWorker != null)
        {
            m_statsWorker.SetStat(stat.ToString(), ValidateFloat(value));
            Log("Set stat: " + stat + " : " + value);
        }
    }

    public static void IncStat(EStats stat)
    {
        GetStat(stat, out int currentValue);
        SetStat(stat, ValidateInt(currentValue) + 1);
    }

    public static void AddToStat(EStats stat, int added)
    {
        if (added == 0 || !IsIntValid(added))
        {
            return;
        }

        if (Mathf.Abs(added) > MAX_I_INCREMENT)
        {
            return;
        }

        GetStat(stat, out int currentValue);
        SetStat(stat, ValidateInt(currentValue) + added);
    }

    public static void AddToStat(EStats stat, float added)
    {
        if (!IsFloatValid(added))
        {
            return;
        }

        if (added == 0.0f)
        {
            return;
        }

        if (Mathf.Abs(added) > MAX_F_INCREMENT)
        {
            return;
        }

        GetStat(stat, out float currentValue);
        SetStat(stat, ValidateFloat(currentValue) + added);
    }

    public static void TrySetMaxStat(EStats stat, int value)
    {
        if (m_statsWorker == null)
        {
            return;
        }

        if (!IsIntValid(value))
        {
            return;
        }

        GetStat(stat, out int currentValue);
        currentValue = ValidateInt(currentValue);

        // Mathf.Max заменил на if, так как
        // По коду Mathf.Max(a, b) возвращал бы a в случае если a == b, так как использует if( values[i] > max ) в качестве сравнения
        // Оставил сравнения как есть, чтоб не было зависимостей от реализации в Mathf.Max
        if (value > currentValue)
        {
            SetStat(stat, value);
        }
    }

    public static void TrySetMaxStat(EStats stat, float value)
    {
        if (!IsFloatValid(value))
        {
            return;
        }

        GetStat(stat, out float currentValue);
        currentValue = ValidateFloat(currentValue);

        // Mathf.Max заменил на if, так как
        // По коду Mathf.Max(a, b) возвращал бы a в случае если a == b, так как использует if( values[i] > max ) в качестве сравнения
        // Оставил сравнения как есть, чтоб не было зависимостей от реализации в Mathf.Max
        if (value > currentValue)
        {
            SetStat(stat, value);
        }
    }

    private static bool IsFloatValid(float value)
    {
        if (float.IsNaN(value))
        {
            return false;
        }

        if (float.IsInfinity(value))
        {
            return false;
        }

        return true;
    }

    private static float ValidateFloat(float value)
    {
        if (float.IsNaN(value))
        {
            return 0.0f;
        }

        if (float.IsInfinity(value))
        {
            return 0.0f;
        }

        return value;
    }

    private static bool IsIntValid(int value)
    {
        if (value < 0)
        {
            return false;
        }

        return true;
    }

    private static int ValidateInt(int value)
    {
        if (value < 0)
        {
            return 0;
        }

        return value;
    }

    private static void Log(object obj)
    {
        GameLog.Print(AlertLevel.Notify, "Achievements", obj.ToString());
    }

    public static void DebugAllStats()
    {
        float f;
        for (int i = 0, size = Enum.GetValues(typeof(EStats)).Length; i < size; i++)
        {
            EStats stat = (EStats)i;
            GetStat(stat, out f);
            GetStat(stat, out int iStat);
            Debug.Log(stat + " : " + Mathf.Max(f, iStat));
        }

        uint numAchievements = SteamUserStats.GetNumAchievements();
        bool achievementState = default;
        for (uint i = 0; i < numAchievements; i++)
        {
            string achievementNameKey = SteamUserStats.GetAchievementName(i);
            SteamUserStats.GetAchievement(achievementNameKey, out achievementState);
            Debug.Log(achievementNameKey + " " + achievementState);
        }

        SteamUserStats.StoreStats();
    }
}
