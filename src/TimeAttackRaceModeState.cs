using UnityEngine;

// Time attack: the fastest run over the track's laps. Missing a checkpoint adds its penalty time; driving off the
// road makes the penalty grow by a second per second while off. The race has a time limit.
public class TimeAttackRaceModeState : BaseRaceModeState
{
    public const float OffRoadPenaltyPerSecond = 1f;

    private float m_penalty;
    private float m_lastOffRoadTime = -1f;

    public override RaceMode raceMode => RaceMode.TimeAttack;

    protected override bool scoresDrift => false;

    // penalty seconds so far (null before the start)
    public float? currentPenaltyTime => RaceTime().HasValue ? m_penalty : (float?)null;

    public bool isPenaltyGrowing { get; private set; }

    public float? timeLeft
    {
        get
        {
            float limit = TrackLayout.Behaviours.TrackLayoutController.instance.GetData().timeAttackTime;
            if (limit <= 0f)
                return null;
            return Mathf.Max(0f, limit - (RaceTime() ?? 0f));
        }
    }

    public override void OnEnter()
    {
        m_penalty = 0f;
        isPenaltyGrowing = false;
        base.OnEnter();
        if (checkpointManager != null)
        {
            checkpointManager.OnCheckpointMissed -= OnCheckpointMissed;
            checkpointManager.OnCheckpointMissed += OnCheckpointMissed;
        }
    }

    public override void OnExit()
    {
        if (checkpointManager != null)
            checkpointManager.OnCheckpointMissed -= OnCheckpointMissed;
        base.OnExit();
    }

    protected override void OnRestart()
    {
        m_penalty = 0f;
        isPenaltyGrowing = false;
        m_lastOffRoadTime = -1f;
    }

    private void OnCheckpointMissed(RaceCar car, Checkpoint checkpoint)
    {
        if (car == userCar && !isRaceOver)
            m_penalty += checkpoint.penaltyTime;
    }

    protected override void UpdateRace()
    {
        float? time = RaceTime();
        bool running = time.HasValue && !checkpointManager.IsFinished(userCar);
        isPenaltyGrowing = running && userCar.offRoad;
        GrowOffRoadPenalty(isPenaltyGrowing, time.GetValueOrDefault(), ref m_penalty, ref m_lastOffRoadTime);

        float? left = timeLeft;
        if (running && left.HasValue && left.Value <= 0f)
            EndRace(true, true);
    }

    // While off the road (offRoad) the penalty grows by the run time passed since the last step off it; time is the
    // run's clock, lastOffRoadTime its value at that step (-1 while on the road).
    public static void GrowOffRoadPenalty(bool offRoad, float time, ref float penalty, ref float lastOffRoadTime)
    {
        if (!offRoad)
        {
            lastOffRoadTime = -1f;
            return;
        }
        if (lastOffRoadTime >= 0f)
            penalty += (time - lastOffRoadTime) * OffRoadPenaltyPerSecond;
        lastOffRoadTime = time;
    }

    protected override void OnLapCompleted(RaceCar car, int lap, float lapTime, bool personalBest, bool absoluteBest)
    {
        if (car == userCar && checkpointManager.IsFinished(car))
            EndRace(true, false);
    }

    protected override DetailedRaceAward BuildAward(bool outOfTime)
    {
        var award = base.BuildAward(outOfTime);
        award.raceDriftPoints = 0;
        award.raceTimeSpent += m_penalty;
        float? left = timeLeft;
        award.raceTimeLeft = outOfTime ? 0f : (left ?? 0f);
        award.bonusTime = award.raceTimeLeft;

        int factor = CoinsFactor();
        var norms = GetNorms();
        award.cupIndex = !outOfTime && norms != null ? norms.GetCupIndex(award.raceTimeSpent) : 0;
        award.cupAward = norms != null ? norms.GetAward(award.cupIndex) * factor : 0;
        award.finishAward = outOfTime ? 0 : 500 * factor;
        award.leftTimeAward = Mathf.RoundToInt(award.raceTimeLeft * 10f) * factor;
        award.totalAward = award.finishAward + award.cupAward + award.leftTimeAward;
        return award;
    }

    protected override void StoreLapTimes(DB.Meta.RaceResult result)
    {
        if (lastAward != null && !lastAward.isOutOfTime && lastAward.raceTimeSpent > 0f)
            result.lapTimes.Add(lastAward.raceTimeSpent);
    }

    protected override void CountRace()
    {
        m_prefs.stats.timeAttackRacesPlayed++;
    }
}
