/*
 * Awards a drift speed achievement at most once per entry into the Drift state. On the first frame
 * after entry where isDrift is true, driftSpeed is looked up in dataTable and any matching row is
 * reported. Tracking then stops until the state leaves Drift and comes back.
 */
using UnityEngine;

public class DriftSpeedAchievement : BaseDriftAchievement
{
    private readonly Vector2[] dataTable;
    private DriftController.DriftState m_prevState;

    public DriftSpeedAchievement()
        : base()
    {
        this.Reset();
    }

    public DriftSpeedAchievement(DriftController driftController, Vector2[] data)
    {
        base.Init(driftController);
        if (m_driftController)
        {
            // Seeding from the controller means a drift already under way at construction is not
            // counted as an entry.
            m_prevState = m_driftController.driftState;
        }
        dataTable = data;
        AchieveType = BaseDriftAchievement.AchievementType.Speed;
    }

    public override void Update(float dt)
    {
        if (!m_driftController)
        {
            return;
        }
        DriftController.DriftState state = m_driftController.driftState;
        if (state == DriftController.DriftState.Drift)
        {
            if (m_prevState != DriftController.DriftState.Drift)
            {
                m_isTracking = true;
            }
        }
        else
        {
            m_isTracking = false;
        }
        if (m_isTracking && m_driftController.isDrift)
        {
            int num = FindIndex(m_driftController.driftSpeed, dataTable);
            if (num != -1)
            {
                onAchievementReceive(AchieveType, num, dataTable[num].y);
            }
            // Cleared even when no row matches, so each entry gets a single lookup.
            m_isTracking = false;
        }
        m_prevState = state;
    }
}
