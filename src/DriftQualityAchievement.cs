/*
 * Awards drift quality by how long the points-earning rate stays within a band of dataTable during
 * one Drift state. Entering Drift starts tracking, and leaving it calls Reset. m_timer1 counts
 * time in band 0 or 1, while m_timer2 counts time in band 1 only. The first timer to pass
 * QUALITY_TIME awards its band, and Reset clears both timers.
 */
using UnityEngine;

public class DriftQualityAchievement : BaseDriftAchievement
{
    private readonly Vector2[] dataTable;

    private const float QUALITY_TIME = 2.5f;

    private DriftController.DriftState m_prevState;
    private float m_timer1;
    private float m_timer2;

    public DriftQualityAchievement() : base()
    {
        this.Reset();
    }

    public DriftQualityAchievement(DriftController driftController, Vector2[] data)
    {
        base.Init(driftController);
        dataTable = data;
        AchieveType = AchievementType.Quality;
    }

    public override void Update(float dt)
    {
        if (m_driftController)
        {
            DriftController.DriftState state = m_driftController.driftState;
            if (state == DriftController.DriftState.Drift)
            {
                // Tracking starts only on the transition into Drift, not on every frame spent in
                // it.
                if (m_prevState != DriftController.DriftState.Drift)
                    m_isTracking = true;
            }
            else
            {
                Reset();
            }
            if (m_isTracking)
            {
                int num = FindIndex(m_driftController.pointsEarnSpeed, dataTable);
                if (num == 0)
                {
                    // Band-1 time also counts here, so 1.5 s in band 1 followed by 1.1 s in band 0
                    // gives m_timer1 = 2.6 > 2.5 and awards band 0.
                    m_timer1 += dt;
                    if (m_timer1 > QUALITY_TIME)
                    {
                        onAchievementReceive(AchieveType, num, dataTable[num].y);
                        Reset();
                    }
                }
                else if (num == 1)
                {
                    m_timer1 += dt;
                    m_timer2 += dt;
                    if (m_timer2 > QUALITY_TIME)
                    {
                        onAchievementReceive(AchieveType, num, dataTable[num].y);
                        Reset();
                    }
                }
                else
                {
                    // Any other index, including -1 for no match, breaks the streak and zeroes
                    // both timers.
                    m_timer2 = m_timer1 = 0f;
                }
            }
            m_prevState = state;
        }
    }

    public override void Reset()
    {
        m_timer1 = 0;
        m_timer2 = 0;
        base.Reset();
    }
}
