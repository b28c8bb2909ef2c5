using UnityEngine;

// Interval gate in milliseconds of real time: ShouldExecute turns true once Interval has passed since Reset.
// A new keeper executes at once; setting ShouldExecute forces or cancels the next execution.
public class TimeKeeper
{
    private float m_resetTime;
    private bool m_forced = true;

    public int Interval { get; set; }

    public TimeKeeper(int intervalMs)
    {
        Interval = intervalMs;
        m_resetTime = Time.unscaledTime;
    }

    public bool ShouldExecute
    {
        get { return m_forced || (Time.unscaledTime - m_resetTime) * 1000f >= Interval; }
        set
        {
            m_forced = value;
            if (!value)
                m_resetTime = Time.unscaledTime;
        }
    }

    public void Reset()
    {
        m_forced = false;
        m_resetTime = Time.unscaledTime;
    }
}
