// Stand-in for the car physics engine's helpers (CarX): detects a falling engine rpm (turbo blow-off trigger).
using PelvaLix;

public class CARXFallRpmChecker
{
    private readonly Car m_car;
    private readonly float m_minDifferenceRpm;
    private float m_peakRpm;

    public CARXFallRpmChecker(Car car, float minDifferenceRpm)
    {
        m_car = car;
        m_minDifferenceRpm = minDifferenceRpm;
        m_peakRpm = car != null ? car.rpm : 0f;
    }

    // True once each time rpm has dropped minDifferenceRpm below its last peak.
    public bool GetIsFallRpm()
    {
        if (m_car == null)
            return false;
        float rpm = m_car.rpm;
        if (rpm > m_peakRpm)
        {
            m_peakRpm = rpm;
            return false;
        }
        if (m_peakRpm - rpm >= m_minDifferenceRpm)
        {
            m_peakRpm = rpm;
            return true;
        }
        return false;
    }
}
