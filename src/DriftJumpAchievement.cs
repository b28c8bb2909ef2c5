/*
 * Times how long the car stays airborne without being flipped and, while drifting, looks that time
 * up in dataTable to award a jump. Each frame the lookup runs before the timer advances, so it
 * sees the time gathered up to the previous frame. Touching the ground or flipping calls Reset,
 * which clears the timer and re-arms m_oneShot.
 */
using UnityEngine;

public class DriftJumpAchievement : BaseDriftAchievement
{
    private readonly Vector2[] dataTable;

    private float m_timer;

    private bool m_oneShot;

    public DriftJumpAchievement() : base()
    {
        this.Reset();
    }

    public DriftJumpAchievement(DriftController driftController, Vector2[] data)
    {
        base.Init(driftController);
        dataTable = data;
        AchieveType = AchievementType.Jump;
    }

    public override void Update(float dt)
    {
        if (m_driftController)
        {
            if (m_isTracking && m_driftController.isDrift)
            {
                int index = FindIndex(m_timer, dataTable);
                // A FindIndex result of -1 is treated as no matching row.
                if (index != -1)
                {
                    onAchievementReceive(AchieveType, index, dataTable[index].y);
                    m_isTracking = false;
                    // Clearing m_oneShot stops further timing until the car lands or flips and
                    // Reset runs, so one airborne stretch awards at most once.
                    m_oneShot = false;
                }
            }
            if (!m_driftController.raceCar.flipped && !m_driftController.raceCar.onGround)
            {
                if (m_oneShot)
                {
                    if (!m_isTracking)
                    {
                        m_timer = 0f;
                        m_isTracking = true;
                    }
                    m_timer += dt;
                }
            }
            else
            {
                Reset();
            }
        }
    }

    public override void Reset()
    {
        m_oneShot = true;
        m_timer = 0f;
        base.Reset();
    }
}
