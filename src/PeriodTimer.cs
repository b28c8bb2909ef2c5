using System;

// Counts down a period with the time given to Update and calls back each time it runs out, then starts over.
public class PeriodTimer
{
    private readonly float m_period;
    private readonly Action m_callback;
    private float m_left;

    public PeriodTimer(float period, Action callback)
    {
        m_period = period;
        m_callback = callback;
        m_left = period;
    }

    public float timeLeft
    {
        get { return m_left; }
    }

    public void Update(float deltaTime)
    {
        m_left -= deltaTime;
        if (m_left <= 0f)
        {
            m_left = m_period;
            if (m_callback != null)
                m_callback();
        }
    }

    public void Reset()
    {
        m_left = m_period;
    }

    public void Reset(float time)
    {
        m_left = time;
    }
}
