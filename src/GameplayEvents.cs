using System;
using System.Collections.Generic;
using DB;
using DB.Meta;
using DI;
using UnityEngine;

// Seasonal gameplay events (Halloween): whether one runs now, the time left, and the content it gates.
// Schedules are GameplayEventInfo records of the database; an event with no record never runs.
public class GameplayEvents
{
    // The time the schedules are checked against (UTC).
    public Func<DateTime> clock = () => DateTime.UtcNow;

    private List<GameplayEventInfo> m_events;
    private EventSettings m_eventSettings;

    // Tuning of the Halloween event (pumpkins, timer bonus).
    public EventSettings eventSettings
    {
        get
        {
            if (m_eventSettings == null)
            {
                GameplayEventInfo info = GetInfo(GameEventCode.Halloween);
                string path = info != null && !string.IsNullOrEmpty(info.settings) ? info.settings : "HalloweenEventSettings";
                m_eventSettings = Resources.Load<EventSettings>(path);
            }
            return m_eventSettings;
        }
    }

    // Content without an event code is always available; event content only while its event runs.
    public bool IsContentAvailable(GameEventCode code)
    {
        if (code == GameEventCode.Unknown)
            return true;

        DateTime start, end;
        return GetCurrentPeriod(code, out start, out end) && clock() >= start;
    }

    public string GetEventName(GameEventCode code)
    {
        if (code == GameEventCode.Unknown)
            return string.Empty;

        GameplayEventInfo info = GetInfo(code);
        return info != null && !string.IsNullOrEmpty(info.nameKey) ? LocalizationService.Localize(info.nameKey) : code.ToString();
    }

    // False when the event has no schedule. Otherwise: while it runs, the time until it ends and locked = false;
    // before it starts, the time until it starts and locked = true. The text is "DDd:HHh", "HHh:MMm" or "MMm:SSs".
    public bool GetTimeForEndEvent(GameEventCode code, out TimeSpan timer, out string timerText, out bool locked)
    {
        timer = TimeSpan.Zero;
        timerText = string.Empty;
        locked = true;

        DateTime start, end;
        if (!GetCurrentPeriod(code, out start, out end))
            return false;

        DateTime now = clock();
        locked = now < start;
        timer = locked ? start - now : end - now;
        if (timer < TimeSpan.Zero)
            timer = TimeSpan.Zero;
        timerText = FormatTimer(timer);
        return true;
    }

    // Event content picked while the event is not running.
    public void ShowEventDialog(ContextOwner owner)
    {
        GameEventCode code = GameEventCode.Halloween;
        string name = GetEventName(code);
        TimeSpan timer;
        string timerText;
        bool locked;
        string text = GetTimeForEndEvent(code, out timer, out timerText, out locked) && locked
            ? string.Format(LocalizationService.Localize("gameplay_event_starts_in"), name, timerText)
            : string.Format(LocalizationService.Localize("gameplay_event_not_running"), name);
        UIMessageBox.ShowHint(text, name, null, owner);
    }

    public static string FormatTimer(TimeSpan timer)
    {
        if (timer.Days > 0)
            return string.Format("{0:D2}d:{1:D2}h", timer.Days, timer.Hours);
        if (timer.Hours > 0)
            return string.Format("{0:D2}h:{1:D2}m", timer.Hours, timer.Minutes);
        return string.Format("{0:D2}m:{1:D2}s", timer.Minutes, timer.Seconds);
    }

    // The run of the event that is going on now or comes next: [start, end) in UTC.
    private bool GetCurrentPeriod(GameEventCode code, out DateTime start, out DateTime end)
    {
        start = end = DateTime.MinValue;
        GameplayEventInfo info = GetInfo(code);
        if (info == null)
            return false;

        DateTime now = clock();
        for (int year = now.Year - 1; year <= now.Year + 1; year++)
        {
            DateTime from = Day(year, info.startMonth, info.startDay);
            DateTime to = Day(year, info.endMonth, info.endDay).AddDays(1);
            if (to <= from)
                to = Day(year + 1, info.endMonth, info.endDay).AddDays(1);
            if (now < to)
            {
                start = from;
                end = to;
                return true;
            }
        }
        return false;
    }

    private static DateTime Day(int year, int month, int day)
    {
        month = Mathf.Clamp(month, 1, 12);
        day = Mathf.Clamp(day, 1, DateTime.DaysInMonth(year, month));
        return new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);
    }

    private GameplayEventInfo GetInfo(GameEventCode code)
    {
        if (m_events == null)
        {
            BaseModel model = DependencyInjector.Resolve<BaseModel>();
            if (model == null)
                return null;
            m_events = model.QueryAll<GameplayEventInfo>();
        }
        return m_events.Find(e => e.code == code);
    }
}
