using SyncMultiplayer;
using TrackLayout.Data;
using UnityEngine;

// Judged XDS runs: the player picks a car (UIXDSPreCombatContext), then drives run 1 (as the leader) and run 2 (as
// the chaser) over the track's sectors. A run starts with the rolling countdown; the car crossing the start line
// starts the judge (DriftControllerXDS, shown by the HUD's UIXDSInfoContext), the lap ends it, a disqualification
// ends it at once. The result screen (UIXDSPostCombatContext) shows run 1, run 2 and their sum and pays the
// track's XDS rewards for the run's score.
public class XDSRaceModeState : BaseRaceModeState
{
    // Run 1 is recorded from its start at the spawn; in run 2 it plays back on a ghost car (no collisions) from the
    // spawn as the run starts, and the judge takes the ghost as the tandem leader the player chases (the result screen
    // of run 2 plays the leader back once more).
    public class GhostController
    {
        public GhostRecorder recorder;
        public GhostPlayer player;
        // run 1 as driven, the leader of run 2
        public GhostData leaderRun;
        public RaceCar leader;
    }

    private DriftControllerXDS m_judge;
    private UIXDSInfoContext m_info;
    private UICountDownContext m_countDown;
    private bool m_running;
    private float m_runScore;

    public bool firstRace { get; private set; } = true;
    public float firstResult { get; set; }
    public DisqualifyReason disqualifyReason { get; set; }
    public GhostController ghostController { get; } = new GhostController();
    public DriftControllerXDS judge => m_judge;
    // a run is being driven (from the countdown to its end)
    public bool isRunning => m_running;

    public override RaceMode raceMode => RaceMode.XDS;

    // the drift controller runs (the spline zones read its drift), its points are not the run's score
    protected override bool allowRepeatDrift => true;

    public override void OnEnter()
    {
        base.OnEnter();
        firstRace = true;
        firstResult = 0f;
        disqualifyReason = DisqualifyReason.Unknown;
        m_running = false;
        ghostController.leaderRun = null;
        if (ghostController.player == null)
        {
            GameObject ghost = new GameObject("XDSGhost");
            ghostController.recorder = ghost.AddComponent<GhostRecorder>();
            ghostController.player = ghost.AddComponent<GhostPlayer>();
        }
        if (PlayerCarControl.instance != null)
            PlayerCarControl.instance.SetBlockControl(true);
        PickCar();
    }

    public override void OnExit()
    {
        if (m_judge != null)
            m_judge.onRaceDisqualify -= OnDisqualified;
        if (m_countDown != null)
            m_countDown.Stop();
        if (ghostController.player != null)
            ghostController.player.ClearPlayers();
        if (ghostController.recorder != null)
            ghostController.recorder.Stop();
        m_running = false;
        base.OnExit();
    }

    private void PickCar()
    {
        if (contextOwner == null)
            return;
        var pick = contextOwner.Push<UIXDSPreCombatContext>();
        if (pick != null)
            pick.onCarSelected = OnCarSelected;
    }

    private void OnCarSelected(int carId)
    {
        if (m_prefs != null)
            m_prefs.globals.lastCarId = carId;
        if (userCar != null && (userCar.metaInfo == null || userCar.metaInfo.id != carId))
            ChangeCar();
        StartRun();
    }

    // The picked car replaces the loaded one.
    private void ChangeCar()
    {
        var loader = States.State<LoadRaceState>();
        RaceCar car = loader != null ? loader.SpawnPlayerCar() : null;
        if (car == null)
            return;
        if (checkpointManager != null)
            checkpointManager.UnregisterCar(userCar);
        if (m_judge != null)
            m_judge.onRaceDisqualify -= OnDisqualified;
        m_judge = null;
        Destroy(userCar.gameObject);
        userCar = car;
        if (checkpointManager != null)
            checkpointManager.RegisterCar(car);
    }

    // A run from the spawn: the judge waits for the start line, the countdown rolls while the player drives up.
    private void StartRun()
    {
        var ghost = ghostController;
        ghost.player.ClearPlayers();
        ghost.leader = null;
        PutCarAtSpawn(userCar);
        if (!firstRace && ghost.leaderRun != null)
        {
            ghost.player.AddPlayer(new GhostPlayer.StartArgs { data = ghost.leaderRun });
            ghost.leader = ghost.player.ghostCar;
            PutBehind(userCar, ghost.leader);
            ghost.player.Play();
        }
        if (checkpointManager != null)
            checkpointManager.ResetRace();
        disqualifyReason = DisqualifyReason.Unknown;
        m_runScore = 0f;

        if (m_info == null)
            m_info = m_hud != null ? m_hud.GetComponentInChildren<UIXDSInfoContext>(true) : UIXDSInfoContext.instance;
        if (m_judge == null)
        {
            m_judge = userCar.gameObject.GetOrAddComponent<DriftControllerXDS>();
            m_info.Init(m_judge);
            m_judge.onRaceDisqualify += OnDisqualified;
        }

        if (m_countDown == null)
            m_countDown = contextOwner.Add<UICountDownContext>();
        else if (!m_countDown.isActive)
            contextOwner.Add<UICountDownContext>();
        m_info.PrepareForStart(m_countDown.GetCountdownTime());
        m_info.SetupTandemLead(ghost.leader);
        m_countDown.DoStart(userCar, checkpointManager.startLine);
        ghost.recorder.SetRecordSource(userCar);
        ghost.recorder.Record(0f);

        m_running = true;
        if (PlayerCarControl.instance != null)
            PlayerCarControl.instance.SetBlockControl(false);
    }

    protected override void OnLapCompleted(RaceCar car, int lap, float lapTime, bool personalBest, bool absoluteBest)
    {
        if (car != userCar || !m_running)
            return;
        m_info.HoldResult();
        EndRun();
    }

    private void OnDisqualified(DisqualifyReason reason)
    {
        if (!m_running)
            return;
        disqualifyReason = reason;
        EndRun();
    }

    // The chaser waits behind its leader at the gap the judge allows before the first sector (twice the bumper to
    // bumper minimum).
    private static void PutBehind(RaceCar car, RaceCar leader)
    {
        var line = RaceTrack.instance != null ? RaceTrack.instance.centerLine : null;
        if (line == null || leader == null)
            return;
        float gap = 2f * (car.lengthFront + leader.lengthRear + 1f);
        line.ProjectPoint(car.transform.position, out float along, out float _);
        line.SamplePoint(along - gap, out Vector3 position, out Vector3 dir);
        dir.y = 0f;
        PlaceCar(car, position, Quaternion.LookRotation(dir.normalized, Vector3.up));
    }

    private void EndRun()
    {
        m_running = false;
        ghostController.recorder.Stop();
        if (firstRace)
            ghostController.leaderRun = ghostController.recorder.data;
        m_runScore = disqualifyReason == DisqualifyReason.Unknown ? m_judge.score : 0f;
        if (firstRace)
            firstResult = m_runScore;
        EndRace(true, false);
    }

    // The track's XDS reward for the best step the run's score reached.
    protected override DetailedRaceAward BuildAward(bool outOfTime)
    {
        var award = base.BuildAward(outOfTime);
        award.raceDriftPoints = 0;
        RewardNode reached = null;
        TrackMetaConfig config = Config();
        if (config != null && disqualifyReason == DisqualifyReason.Unknown)
        {
            foreach (var reward in config.GetRewardListFor(RaceMode.XDS))
            {
                if (m_runScore >= reward.value)
                    reached = reward;
            }
        }
        if (reached != null)
        {
            award.finishAward = reached.coinsReward * CoinsFactor();
            award.expFinishAward = reached.expReward;
        }
        return award;
    }

    // The run's score in the track's best lists; the coins are paid by the result screen (SetReward).
    protected override void StoreResult(DetailedRaceAward award)
    {
        TrackMetaConfig config = Config();
        if (m_prefs == null || config == null || disqualifyReason != DisqualifyReason.Unknown)
            return;
        string key = config.EncodeName(RaceMode.XDS, config.scene);
        if (!m_prefs.stats.xdsRaceTop.TryGetValue(key, out var top))
        {
            top = new PrefsModels.GameStatsModel.XDSRaceTop();
            m_prefs.stats.xdsRaceTop[key] = top;
        }
        var list = firstRace ? top.firstRaceTop : top.secondRaceTop;
        list.Add(firstRace ? m_runScore : firstResult + m_runScore);
        list.Sort((a, b) => b.CompareTo(a));
        if (list.Count > 10)
            list.RemoveRange(10, list.Count - 10);
        m_prefs.stats.Save();
    }

    private TrackMetaConfig Config()
    {
        var loader = States.State<LoadRaceState>();
        var args = loader != null ? loader.currentArgs : null;
        return args != null ? TrackMetaDB.GetConfig(args.scene, args.configuration, RaceMode.XDS) : null;
    }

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

    // Retry: run 1 again. Continue: run 1 → run 2; a disqualified run 2 → run 2 again; run 2 → a new pair.
    public void DoRestart(bool retry)
    {
        if (retry)
        {
            firstRace = true;
            firstResult = 0f;
        }
        else if (firstRace)
        {
            firstRace = false;
        }
        else if (disqualifyReason == DisqualifyReason.Unknown)
        {
            firstRace = true;
            firstResult = 0f;
        }
        RestartRace();
    }

    protected override void OnRestart()
    {
        StartRun();
    }
}
