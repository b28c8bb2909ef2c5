using SyncMultiplayer;

// Judged XDS run (two runs: leader, then chaser). The judging flow (DriftControllerXDS, its screens) belongs to
// the XDS work; this state keeps the run bookkeeping the result screen reads.
public class XDSRaceModeState : BaseRaceModeState
{
    // The recording of the first run, replayed as the ghost of the second.
    public class GhostController
    {
        public GhostPlayer player;
    }

    public bool firstRace { get; private set; } = true;
    public float firstResult { get; set; }
    public DisqualifyReason disqualifyReason { get; set; }
    public GhostController ghostController { get; } = new GhostController();

    public override RaceMode raceMode => RaceMode.XDS;

    protected override bool scoresDrift => false;

    protected override void ShowResult(DetailedRaceAward award)
    {
        if (contextOwner == null)
            return;
        var result = contextOwner.Push<UIXDSPostCombatContext>();
        if (result != null)
            result.SetReward(raceMode, award);
    }

    protected override void HideResult()
    {
        if (contextOwner != null && contextOwner.IsActive<UIXDSPostCombatContext>())
            contextOwner.Hide<UIXDSPostCombatContext>();
    }

    // Retry: the runs again from the first. Continue (retry false): the next run (after the second, a new pair).
    public void DoRestart(bool retry)
    {
        if (retry || !firstRace)
        {
            firstRace = true;
            firstResult = 0f;
        }
        else
        {
            firstRace = false;
        }
        disqualifyReason = DisqualifyReason.Unknown;
        RestartRace();
    }
}
