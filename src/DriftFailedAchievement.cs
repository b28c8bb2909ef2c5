/*
 * Reports a failed drift through onAchievementReceive, once per entry into the Drift state, when
 * the controller's isDrift flag is false while tracking is off. Nothing is checked unless
 * UIDriftEventsContext.HaveShowing() is true, and any frame outside the Drift state turns tracking
 * back on, so the failure cannot be reported again until the next entry.
 */
using UnityEngine;

public class DriftFailedAchievement : BaseDriftAchievement
{
    /// <summary>
    /// Starts as Drift so the first update is not treated as an entry into that state.
    /// </summary>
    private DriftController.DriftState m_prevState = DriftController.DriftState.Drift;

    public DriftFailedAchievement() 
        : base()
    {
        this.Reset();
    }

    public DriftFailedAchievement(DriftController driftController, Vector2[] data)
    {
        base.Init(driftController);
        if (m_driftController)
        {
            m_prevState = m_driftController.driftState;
        }
        AchieveType = BaseDriftAchievement.AchievementType.None;
    }

    public override void Update(float dt)
    {
        if (!m_driftController || !UIDriftEventsContext.HaveShowing())
        {
            return;
        }
        DriftController.DriftState state = m_driftController.driftState;
        if (state == DriftController.DriftState.Drift)
        {
            // Entering Drift from another state arms the check; it fires on this same frame if
            // isDrift is already false.
            if (m_prevState != DriftController.DriftState.Drift)
            {
                m_isTracking = false;
            }
        }
        else
        {
            m_isTracking = true;
        }
        if (!m_isTracking && !m_driftController.isDrift)
        {
            onAchievementReceive(AchieveType, 0, 0f);
            // Turning tracking back on makes the report one-shot until the state leaves Drift and
            // returns.
            m_isTracking = true;
        }
        m_prevState = state;
    }
}
