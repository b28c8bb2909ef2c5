using System.Collections.Generic;

// Analytics: events are recorded (recordedEvents) and sent nowhere; they have no effect on the game.
public static class GameAnalyticsService
{
    public struct AnalyticsEvent
    {
        public string name;
        public string value;

        public override string ToString()
        {
            return name + ": " + value;
        }
    }

    private const int MaxRecorded = 200;
    private static readonly List<AnalyticsEvent> m_events = new List<AnalyticsEvent>();

    public static IList<AnalyticsEvent> recordedEvents
    {
        get { return m_events; }
    }

    public static void LogRetryRace(RaceMode mode)
    {
        Record("RetryRace", mode.ToString());
    }

    public static void LogUnlockCar(string carName)
    {
        Record("UnlockCar", carName);
    }

    public static void LogUnlockTrack(string trackName)
    {
        Record("UnlockTrack", trackName);
    }

    public static void LogUnlockProfile(string carName, string profileName)
    {
        Record("UnlockProfile", carName + "/" + profileName);
    }

    public static void EarnExp(int exp)
    {
        Record("EarnExp", exp.ToString());
    }

    public static void DynoTime(float seconds)
    {
        Record("DynoTime", seconds.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
    }

    public static void DynoChangedParams(ICollection<string> parameters)
    {
        Record("DynoChangedParams", parameters == null ? string.Empty : string.Join(",", parameters));
    }

    public static void DynoWheelAngel(string carName, float angle)
    {
        Record("DynoWheelAngle", carName + "=" + angle.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    private static void Record(string name, string value)
    {
        m_events.Add(new AnalyticsEvent { name = name, value = value });
        if (m_events.Count > MaxRecorded)
            m_events.RemoveAt(0);
    }
}
