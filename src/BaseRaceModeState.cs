using DB;
using DI;
using HUD;
using UnityEngine;

// A single-player race on a loaded track: the car carries a DriftController whose banked points add up in
// currentDriftPoints; the race HUD of the mode is shown. When the race ends (finish, time out, the player ending
// it) the award is computed, the result stored in the prefs, GameEvents.RaceEnd raised and the result screen shown.
public abstract class BaseRaceModeState : BaseRaceState
{
    // What a finished race earned (the result screens and the experience controller read it).
    public class DetailedRaceAward : GameEvents.RaceAwardInfo
    {
        public int raceDriftPoints;
        public bool isOutOfTime;
        public int cupIndex;
        // coins: finishing, cup, time left; all times the car's and the player's coin factors
        public int finishAward;
        public int cupAward;
        public int leftTimeAward;
        public float bonusTime;
        public int totalAward;
        public int expFinishAward;
    }

    protected GamePrefs m_prefs;
    protected BaseModel m_model;
    protected UIRaceModeContext m_hud;
    protected RaceHudFlow m_flow;
    private bool m_raceOver;

    public DriftController driftController { get; protected set; }
    public int currentDriftPoints { get; protected set; }
    public bool isRaceOver => m_raceOver;
    public DetailedRaceAward lastAward { get; private set; }
    public RaceHudFlow hudFlow => m_flow;

    // allowDriftOnOutsideTrack, allowRepeatDrift, considerWrongWay for DriftController.Configure
    protected virtual bool allowDriftOutsideTrack => false;
    protected virtual bool allowRepeatDrift => false;
    protected virtual bool considerWrongWay => true;
    // scored drift (the time attack keeps a controller for the HUD only)
    protected virtual bool scoresDrift => true;

    public override void OnEnter()
    {
        base.OnEnter();
        m_prefs = DependencyInjector.Resolve<GamePrefs>();
        m_model = DependencyInjector.Resolve<BaseModel>();
        m_raceOver = false;
        lastAward = null;
        currentDriftPoints = 0;

        AttachDriftController();
        if (checkpointManager != null)
        {
            checkpointManager.OnLapCompleted -= OnLapCompleted;
            checkpointManager.OnLapCompleted += OnLapCompleted;
            checkpointManager.OnRaceEnd -= OnRaceEnded;
            checkpointManager.OnRaceEnd += OnRaceEnded;
        }
        if (PlayerCarControl.instance != null)
            PlayerCarControl.instance.SetBlockControl(false);
        m_flow = m_flow ?? new RaceHudFlow(this);
        if (m_flow.ShowLoadingScreen(ForceContinuePlay))
            startPlayPressed = false;
        m_flow.Begin();
        ShowHud();
        // In a race the chat fades out unless the player looks at it (the single-player setting may hide it).
        if (UICommon.chat)
            UICommon.chat.SetActive(true, uguiRoot as RectTransform);
    }

    public override void OnExit()
    {
        if (checkpointManager != null)
        {
            checkpointManager.OnLapCompleted -= OnLapCompleted;
            checkpointManager.OnRaceEnd -= OnRaceEnded;
        }
        if (driftController != null)
            driftController.earnedPointsEvent -= OnEarnedPoints;
        if (m_flow != null)
            m_flow.End();
        if (!m_raceOver)
            GameEvents.RaceEnd(false, null);
        base.OnExit();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (!m_raceOver)
            UpdateRace();
    }

    // per frame while the race runs: mode timers, end conditions
    protected virtual void UpdateRace()
    {
    }

    // The player ends the race (pause menu): the results come at once, without the finish banner.
    public override void ForceFinishRace()
    {
        EndRace(true, false, false);
    }

    public override void RestartRace()
    {
        HideResult();
        base.RestartRace();
        if (checkpointManager != null)
        {
            foreach (var clip in checkpointManager.clippingObjects)
            {
                if (clip != null)
                    clip.Reset();
            }
        }
        currentDriftPoints = 0;
        m_raceOver = false;
        lastAward = null;
        if (driftController != null)
        {
            driftController.enabled = false;
            driftController.enabled = true;
            ConfigureDriftController();
        }
        if (PlayerCarControl.instance != null)
            PlayerCarControl.instance.SetBlockControl(false);
        if (m_flow != null)
            m_flow.Restart();
        // a fresh run of the loaded race: its experience starts over, as after loading
        GameEvents.RaceLoaded();
        OnRestart();
    }

    protected virtual void OnRestart()
    {
    }

    protected virtual void OnLapCompleted(RaceCar car, int lap, float lapTime, bool personalBest, bool absoluteBest)
    {
    }

    private void OnRaceEnded(RaceCar[] classification)
    {
        if (!m_raceOver)
            EndRace(true, false);
    }

    private void AttachDriftController()
    {
        if (userCar == null)
            return;
        driftController = userCar.GetComponent<DriftController>();
        if (driftController == null)
            driftController = userCar.gameObject.AddComponent<DriftController>();
        driftController.earnedPointsEvent -= OnEarnedPoints;
        driftController.earnedPointsEvent += OnEarnedPoints;
        ConfigureDriftController();
    }

    private void ConfigureDriftController()
    {
        if (driftController == null || !scoresDrift || checkpointManager == null)
            return;
        // the property also forgets the drift window of a previous run (restart)
        driftController.allowRepeatDrift = allowRepeatDrift;
        driftController.Configure(allowDriftOutsideTrack, allowRepeatDrift, considerWrongWay, checkpointManager);
    }

    // banked before DriftController reads currentDriftPoints back for GameEvents.DriftPointsEarned
    private void OnEarnedPoints(int points)
    {
        if (!m_raceOver && scoresDrift)
        {
            currentDriftPoints += points;
            m_prefs.stats.maxPointsPerDrift = Mathf.Max(m_prefs.stats.maxPointsPerDrift, points);
        }
    }

    // Ends the race: banks the drift being driven, builds the award, stores the result, raises RaceEnd and shows
    // the result screen. completed = a finished (not cancelled) race.
    protected void EndRace(bool completed, bool outOfTime, bool banner = true)
    {
        if (m_raceOver)
            return;
        if (driftController != null && driftController.isActiveAndEnabled)
            driftController.StopDrift();
        m_raceOver = true;
        if (PlayerCarControl.instance != null)
            PlayerCarControl.instance.SetBlockControl(true);

        var award = BuildAward(outOfTime);
        lastAward = award;
        if (completed)
            StoreResult(award);
        // the cup's experience is counted once, here, before the result screen applies the run's experience
        if (completed && award.cupIndex > 0)
            GameEvents.RaceCupEarned(new GameEvents.CupInfo(award.cupIndex));
        GameEvents.RaceEnd(completed, award);
        if (m_flow != null)
            m_flow.Finish(outOfTime, banner, () => ShowResult(award));
        else
            ShowResult(award);
    }

    protected virtual DetailedRaceAward BuildAward(bool outOfTime)
    {
        var award = new DetailedRaceAward();
        award.raceDriftPoints = currentDriftPoints;
        award.isOutOfTime = outOfTime;
        award.raceTimeSpent = RaceTime() ?? 0f;
        return award;
    }

    // seconds since the car crossed the start line (null before the start)
    protected float? RaceTime()
    {
        return checkpointManager != null && userCar != null ? checkpointManager.GetTotalTime(userCar, true) : null;
    }

    public virtual float? currentLapTime => checkpointManager != null && userCar != null ? checkpointManager.GetCurrentLapTime(userCar) : null;

    // coin factor of the player's car and account, as the result screen divides it back out
    protected int CoinsFactor()
    {
        float f = m_prefs != null && m_prefs.locks != null ? m_prefs.locks.GetCarCurrentCoinsFactor() * m_prefs.coinsFactor : 1f;
        return Mathf.Max(1, (int)f);
    }

    protected DB.Meta.RaceResultNorm GetNorms()
    {
        if (m_model == null || m_prefs == null)
            return null;
        int carId = m_prefs.globals.lastCarId;
        int profileId = m_prefs.carSettings.GetProfileIdForCar(carId);
        return m_model.GetNorms(carId, profileId, m_prefs.globals.lastTrackId, raceMode);
    }

    protected DB.Meta.RaceResult GetStoredResult()
    {
        if (m_prefs == null)
            return null;
        int carId = m_prefs.globals.lastCarId;
        return m_prefs.stats.GetRaceResult(m_prefs.globals.lastTrackId, carId, m_prefs.carSettings.GetProfileIdForCar(carId), raceMode);
    }

    // The race's records (best points, lap times), counters and coins into the prefs.
    protected virtual void StoreResult(DetailedRaceAward award)
    {
        if (m_prefs == null)
            return;
        int carId = m_prefs.globals.lastCarId;
        int profileId = m_prefs.carSettings.GetProfileIdForCar(carId);
        var result = GetStoredResult() ?? new DB.Meta.RaceResult
        {
            trackId = m_prefs.globals.lastTrackId,
            carId = carId,
            profileId = profileId,
            raceMode = raceMode
        };
        result.recordDriftPoints = Mathf.Max(result.recordDriftPoints, award.raceDriftPoints);
        StoreLapTimes(result);
        m_prefs.stats.maxPointsPerRace = Mathf.Max(m_prefs.stats.maxPointsPerRace, award.raceDriftPoints);
        if (award.cupIndex == 1) m_prefs.stats.cups1++;
        else if (award.cupIndex == 2) m_prefs.stats.cups2++;
        else if (award.cupIndex == 3) m_prefs.stats.cups3++;
        CountRace();
        m_prefs.stats.SetRaceResult(result);
        if (award.totalAward > 0)
            m_prefs.money.coins += award.totalAward;
    }

    protected virtual void StoreLapTimes(DB.Meta.RaceResult result)
    {
    }

    protected virtual void CountRace()
    {
    }

    // --- screens ---

    protected virtual void ShowHud()
    {
        if (contextOwner == null)
            return;
        m_hud = UIRaceModeContext.GetContext(contextOwner, this);
        if (m_hud != null)
            contextOwner.Add(m_hud.GetType());
        contextOwner.Add<UIInputOverlayContext>(); // registers the console's r_input and hides unless it is on
    }

    protected virtual void ShowResult(DetailedRaceAward award)
    {
        if (contextOwner == null)
            return;
        // a page over the race (its HUD hidden until a retry); the replay of the run plays behind it from its start
        var result = contextOwner.Preload<UIPostCombatContext>();
        if (result == null)
            return;
        result.SetGhostPlayer(m_flow != null ? m_flow.ReplayOfLastRun() : null);
        contextOwner.HideStackAndPush<UIPostCombatContext>();
        result.SetResult(raceMode, GetStoredResult(), award);
    }

    protected virtual void HideResult()
    {
        if (contextOwner != null && contextOwner.IsActive<UIPostCombatContext>())
            contextOwner.Hide<UIPostCombatContext>();
    }
}
