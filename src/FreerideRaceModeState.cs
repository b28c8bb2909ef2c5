// Free ride: drive and drift the track with no time limit and no finish; laps just go on. The player ends it
// from the pause menu (no reward).
public class FreerideRaceModeState : DriftRaceModeState
{
    public override RaceMode raceMode => RaceMode.Freeride;

    protected override float timeLimit => 0f;

    protected override bool allowRepeatDrift => true;

    protected override bool allowDriftOutsideTrack => true;

    public override void OnEnter()
    {
        base.OnEnter();
        if (checkpointManager != null)
            checkpointManager.lapsCount = int.MaxValue;
    }

    protected override void OnLapCompleted(RaceCar car, int lap, float lapTime, bool personalBest, bool absoluteBest)
    {
    }

    protected override DetailedRaceAward BuildAward(bool outOfTime)
    {
        var award = new DetailedRaceAward();
        award.raceDriftPoints = currentDriftPoints;
        award.raceTimeSpent = RaceTime() ?? 0f;
        return award;
    }

    protected override void StoreResult(DetailedRaceAward award)
    {
    }
}
