using System.Collections.Generic;

// The platform activity feed ("X bought a car"): stories are recorded (stories) and posted nowhere.
public static class ActivityFeedService
{
    public enum StoryType
    {
        GainRacePoints,
        BuyCar,
        BuyTrack,
        LevelUnlocked,
        XDSComplete1,
        XDSComplete2
    }

    public struct Story
    {
        public StoryType type;
        public string value;
    }

    private const int MaxRecorded = 100;
    private static readonly List<Story> m_stories = new List<Story>();

    public static IList<Story> stories
    {
        get { return m_stories; }
    }

    public static void ProcessStory(StoryType type, object value)
    {
        m_stories.Add(new Story { type = type, value = value == null ? string.Empty : value.ToString() });
        if (m_stories.Count > MaxRecorded)
            m_stories.RemoveAt(0);
        GameLog.Print(AlertLevel.Notify, "ActivityFeed", type + " " + value);
    }
}
