/*
 * Tracks time in whole seconds of DateTime.UtcNow, recording a value at load and caching one value
 * per frame.
 */
using System;
using UnityEngine;

public static class TimeTracker
{
    public static long launchTime { get; private set; }

    public static long timeInFrame
    {
        get
        {
            // Recomputes only on the first read in a new frame.
            if (m_lastCheckFrame != Time.frameCount)
            {
                m_lastCheckFrame = Time.frameCount;
                m_timeInFrame = GetUptimeInSec();
            }

            return m_timeInFrame;
        }
    }

    private static long m_timeInFrame;
    private static int m_lastCheckFrame = -1;

    [RuntimeInitializeOnLoadMethod]
    static void AutoInitialize()
    {
        launchTime = GetUptimeInSec();
    }

    public static long GetUptimeInSec()
    {
        // A DateTime tick is 100 ns, so dividing by 10,000,000 gives whole seconds.
        return DateTime.UtcNow.Ticks / 10000000;
    }
}
