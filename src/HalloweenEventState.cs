// Halloween event: drift the track collecting pumpkins (clipping points) against a timer; each pumpkin adds
// seconds (more when touched). Pumpkins come back every lap; the race ends when the time runs out.
public class HalloweenEventState : DriftRaceModeState
{
    private float m_bonusTime;

    public int pumpkinCount;

    public EventSettings eventSettings => Singleton<GameplayEvents>.instance.eventSettings;

    public override RaceMode raceMode => RaceMode.HalloweenEvent;

    protected override bool allowRepeatDrift => true;

    protected override float timeLimit => TrackLayout.Behaviours.TrackLayoutController.instance.GetData().halloweenTime + m_bonusTime;

    public override void OnEnter()
    {
        pumpkinCount = 0;
        m_bonusTime = 0f;
        base.OnEnter();
        if (checkpointManager != null)
            checkpointManager.lapsCount = int.MaxValue;
    }

    // adds seconds to the race timer
    public void IncTimer(int seconds)
    {
        m_bonusTime += seconds;
    }

    protected override void OnRestart()
    {
        pumpkinCount = 0;
        m_bonusTime = 0f;
    }

    protected override void OnLapCompleted(RaceCar car, int lap, float lapTime, bool personalBest, bool absoluteBest)
    {
        if (car != userCar || checkpointManager == null)
            return;
        foreach (var clip in checkpointManager.clippingObjects)
        {
            if (clip is PelvaLix.Gameplay.ClippingZone.EventClippingPumpkin)
                clip.Reset();
        }
    }

    protected override void StoreResult(DetailedRaceAward award)
    {
        base.StoreResult(award);
        if (m_prefs != null && m_prefs.eventsData != null)
            m_prefs.eventsData.pumpkinsCount += pumpkinCount;
    }

    protected override void ShowResult(DetailedRaceAward award)
    {
        if (contextOwner == null)
            return;
        // a page over the race (its HUD hidden until a retry); the replay of the run plays behind it from its start
        var result = contextOwner.Preload<UIPostCombatCustomEventContext>();
        if (result == null)
            return;
        result.SetGhostPlayer(m_flow != null ? m_flow.ReplayOfLastRun() : null);
        contextOwner.HideStackAndPush<UIPostCombatCustomEventContext>();
        result.SetResult(raceMode, GetStoredResult(), award);
    }

    protected override void HideResult()
    {
        if (contextOwner != null && contextOwner.IsActive<UIPostCombatCustomEventContext>())
            contextOwner.Hide<UIPostCombatCustomEventContext>();
    }
}
