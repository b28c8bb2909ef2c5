using UnityEngine;

// Drift race: one run over the track (its laps) against a time limit, scored by the car's drift points. The
// clock starts when the car crosses the start line (rolling start); finishing early pays for the time left.
public class DriftRaceModeState : BaseRaceModeState
{
    // seconds until the time limit (null for a race without one)
    public float? timeLeft
    {
        get
        {
            float limit = timeLimit;
            if (limit <= 0f)
                return null;
            float? spent = RaceTime();
            return Mathf.Max(0f, limit - (spent ?? 0f));
        }
    }

    public override RaceMode raceMode => RaceMode.Drift;

    // seconds the race may take; 0 = no limit
    protected virtual float timeLimit => TrackLayout.Behaviours.TrackLayoutController.instance.GetData().driftTime;

    protected override void UpdateRace()
    {
        float? left = timeLeft;
        if (left.HasValue && left.Value <= 0f && RaceTime().HasValue)
            EndRace(true, true);
    }

    protected override void OnLapCompleted(RaceCar car, int lap, float lapTime, bool personalBest, bool absoluteBest)
    {
        if (car == userCar && checkpointManager != null && checkpointManager.IsFinished(car))
            EndRace(true, false);
    }

    protected override DetailedRaceAward BuildAward(bool outOfTime)
    {
        var award = base.BuildAward(outOfTime);
        float limit = timeLimit;
        if (outOfTime && limit > 0f)
            award.raceTimeSpent = limit;
        award.raceTimeLeft = outOfTime ? 0f : (timeLeft ?? 0f);
        award.bonusTime = award.raceTimeLeft;

        int factor = CoinsFactor();
        var norms = GetNorms();
        award.cupIndex = !outOfTime && norms != null ? norms.GetCupIndex((float)award.raceDriftPoints) : 0;
        award.cupAward = norms != null ? norms.GetAward(award.cupIndex) * factor : 0;
        award.finishAward = outOfTime ? 0 : award.raceDriftPoints / 20 * factor;
        award.leftTimeAward = Mathf.RoundToInt(award.raceTimeLeft * 10f) * factor;
        award.totalAward = award.finishAward + award.cupAward + award.leftTimeAward;
        award.expFinishAward = outOfTime ? 0 : award.raceDriftPoints / 100;
        return award;
    }

    protected override void CountRace()
    {
        m_prefs.stats.driftRacesPlayed++;
        m_prefs.stats.averagePointsPerRace += (currentDriftPoints - m_prefs.stats.averagePointsPerRace) / m_prefs.stats.driftRacesPlayed;
    }
}
