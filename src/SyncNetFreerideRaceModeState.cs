using System.Collections.Generic;
using HUD;
using SyncMultiplayer;
using UnityEngine;

// The race state of a multiplayer room: free ride on the room's track among the other players' cars (laps go on,
// drifts count anywhere), with the sub-room competitions and rating races the network systems run (NetworkGame
// runs its systems while this is the main state and the race is not ended). A sub-race restarts the run from a
// start point (Reset, ResetPoints); its lap and penalty times are kept here. Ending the race (pause menu) shows the
// session's result. Leaving the state leaves the room, except while the room's track changes (map vote).
public class SyncNetFreerideRaceModeState : NetworkRaceState
{
    // a race result of a rating game stays this long before the player is ready for the next race
    private const float RATING_RESULT_SECONDS = 8f;
    private const float INPUT_ACTIVITY = 0.05f;

    private float m_penalty;
    private bool m_penaltyGrowing;
    private float m_lastOffRoadTime = -1f;
    // lap time of the finished run (null while driving)
    private float? m_finishedLapTime;

    private bool m_waitingScreen;
    private bool m_ratingReadySent;
    private float m_ratingReadyTime;

    public override RaceMode raceMode => RaceMode.NetworkFreeride;

    protected override bool allowRepeatDrift => true;

    protected override bool allowDriftOutsideTrack => true;

    public bool isRaceEnded => isRaceOver;

    public GhostPlayer ghostPlayer { get; private set; }

    public GhostRecorder ghostRecorder { get; private set; }

    public ConfigurationManager configuration { get; private set; }

    public override float? currentLapTime
    {
        get
        {
            if (m_finishedLapTime.HasValue)
                return m_finishedLapTime;
            return checkpointManager != null && userCar != null ? checkpointManager.GetCurrentLapTime(userCar) : null;
        }
    }

    // penalty seconds of the run (null before its start)
    public float? currentPenaltyTime => currentLapTime.HasValue ? m_penalty : (float?)null;

    public bool isPenaltyGrowing => m_penaltyGrowing;

    private NetGameSubroomsSystem subrooms
    {
        get
        {
            NetworkGame game = NetworkController.InstanceGame;
            return game != null && game.systems ? game.systems.Get<NetGameSubroomsSystem>() : null;
        }
    }

    public override void OnEnter()
    {
        NetworkController.IsMapChanging = false;
        ClearRun();
        m_waitingScreen = false;
        m_ratingReadySent = false;
        m_ratingReadyTime = 0f;

        base.OnEnter();

        if (checkpointManager != null)
        {
            checkpointManager.lapsCount = int.MaxValue;
            checkpointManager.OnCheckpointMissed -= OnCheckpointMissed;
            checkpointManager.OnCheckpointMissed += OnCheckpointMissed;
        }
        configuration = ConfigurationManager.GetOrCreate(checkpointManager);
        EnsureGhosts();
        BindLocalPlayerCar();
    }

    // The room's local player drives the new car: the network systems (collisions, sub-races, stats) see it, and
    // like any car that appears it passes through the others for a while.
    private void BindLocalPlayerCar()
    {
        NetworkGame game = NetworkController.InstanceGame;
        if (game == null || userCar == null || game.LocalPlayer.NetworkID == -1)
            return;
        game.LocalPlayer.userCar = userCar;
        userCar.networkPlayer = game.LocalPlayer;
        game.systems.Get<NetGameCollisionManager>().PlayerSpawned(game.LocalPlayer);
    }

    public override void OnExit()
    {
        CloseWaitDialog();
        if (checkpointManager != null)
            checkpointManager.OnCheckpointMissed -= OnCheckpointMissed;
        if (ghostRecorder != null)
            ghostRecorder.Stop();
        if (ghostPlayer != null)
            ghostPlayer.ClearPlayers();

        bool mapChanging = NetworkController.IsMapChanging;
        base.OnExit();
        if (!mapChanging && NetworkController.InstanceGame != null)
            NetworkController.LobbyExit();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_ratingReadyTime > 0f && Time.unscaledTime >= m_ratingReadyTime)
            SendRatingReady();
    }

    protected override void UpdateRace()
    {
        TrackPenalty();
        if (IsDriving())
        {
            NetworkGame game = NetworkController.InstanceGame;
            if (game != null)
                game.stats.SendUserActiveSignal();
        }
    }

    // A new run from a start point (freeRide false: the car must cross the start line again), or back to free ride
    // after a run (freeRide true: the car drives on). The run's lap time and penalties are cleared.
    public void Reset(bool freeRide)
    {
        ClearRun();
        if (!freeRide && checkpointManager != null)
            checkpointManager.ResetRace();
        if (freeRide && driftController != null)
            driftController.allowRepeatDrift = allowRepeatDrift;
    }

    public void ResetPoints()
    {
        currentDriftPoints = 0;
    }

    private void ClearRun()
    {
        m_penalty = 0f;
        m_penaltyGrowing = false;
        m_lastOffRoadTime = -1f;
        m_finishedLapTime = null;
    }

    protected override void OnLapCompleted(RaceCar car, int lap, float lapTime, bool personalBest, bool absoluteBest)
    {
        if (car != userCar)
            return;
        NetGameSubroomsSystem rooms = subrooms;
        if (rooms == null || !rooms.IsPlayerInRoom(true) || m_finishedLapTime.HasValue)
            return;
        m_finishedLapTime = lapTime;
        m_penaltyGrowing = false;
        rooms.OnLocalRunCompleted();
    }

    private void OnCheckpointMissed(RaceCar car, Checkpoint checkpoint)
    {
        if (car == userCar && !m_finishedLapTime.HasValue)
            m_penalty += checkpoint.penaltyTime;
    }

    // off the road the penalty grows a second per second while the run is on
    private void TrackPenalty()
    {
        float? lap = checkpointManager != null && userCar != null ? checkpointManager.GetCurrentLapTime(userCar) : null;
        m_penaltyGrowing = lap.HasValue && !m_finishedLapTime.HasValue && userCar.offRoad;
        TimeAttackRaceModeState.GrowOffRoadPenalty(m_penaltyGrowing, lap.GetValueOrDefault(), ref m_penalty, ref m_lastOffRoadTime);
    }

    private bool IsDriving()
    {
        if (userCar == null || userCar.carX == null || PlayerCarControl.instance == null || PlayerCarControl.instance.isBlocked)
            return false;
        var car = userCar.carX;
        return car.accelerate > INPUT_ACTIVITY || car.brake > INPUT_ACTIVITY || car.handbrake > INPUT_ACTIVITY
            || Mathf.Abs(car.GetSteer()) > INPUT_ACTIVITY;
    }

    private void EnsureGhosts()
    {
        if (ghostPlayer == null)
            ghostPlayer = gameObject.GetOrAddComponent<GhostPlayer>();
        if (ghostRecorder == null)
            ghostRecorder = gameObject.GetOrAddComponent<GhostRecorder>();
    }

    // --- the session's end ---

    protected override DetailedRaceAward BuildAward(bool outOfTime)
    {
        var award = new DetailedRaceAward();
        award.raceDriftPoints = currentDriftPoints;
        NetworkGame game = NetworkController.InstanceGame;
        award.raceTimeSpent = game != null ? Time.unscaledTime - game.stats.gameStart : 0f;
        return award;
    }

    // no track records from a room; the session counts as a multiplayer race
    protected override void StoreResult(DetailedRaceAward award)
    {
        if (m_prefs == null)
            return;
        m_prefs.stats.MPRacesPlayed++;
        m_prefs.stats.Save();
    }

    // --- rating games (NetGameMatchMakingSystem) ---

    // Both players are told to wait for the rating race; the player is ready for it.
    public void ShowWaitingRaceScreen()
    {
        if (!m_waitingScreen && contextOwner != null)
        {
            m_waitingScreen = true;
            UIWaitDialogContext.Show(contextOwner, LocalizationKeys.please_wait.Localized(), LocalizationKeys.rating_challenge_loading.Localized());
        }
        SendRatingReady();
    }

    // The next rating race starts: the waiting screen and the last race's results go.
    public void HideWaitingPlayersScreen()
    {
        if (contextOwner != null && contextOwner.IsActive<UIRatingGameResultContext>())
        {
            var results = contextOwner.Get<UIRatingGameResultContext>();
            if (!results.gameFinished.value)
                results.Close();
        }
        CloseWaitDialog();
    }

    // The results of a rating race (null: the game was lost); the player is ready for the next race when the
    // screen is closed or after a while.
    public void ShowFinishRatingScreen(List<NetGameMatchMakingSystem.RtgRaceResult> results)
    {
        CloseWaitDialog();
        m_ratingReadySent = false;
        m_ratingReadyTime = results != null ? Time.unscaledTime + RATING_RESULT_SECONDS : 0f;

        var screen = RatingResultScreen();
        if (screen == null)
            return;
        screen.ShowRace(results);
        screen.onClosed = results != null ? (System.Action)SendRatingReady : GarageGUIState.ExitToGarage;
    }

    // The rating change of the finished game; closing the screen leaves for the garage.
    public void ShowRatingFinishScreen(NetGameMatchMakingSystem.RatingGameResult result)
    {
        CloseWaitDialog();
        m_ratingReadyTime = 0f;
        m_ratingReadySent = true;

        var screen = RatingResultScreen();
        if (screen == null)
            return;
        screen.ShowGame(result);
        screen.onClosed = GarageGUIState.ExitToGarage;
    }

    private void CloseWaitDialog()
    {
        if (m_waitingScreen && contextOwner != null)
            UIWaitDialogContext.Close(contextOwner);
        m_waitingScreen = false;
    }

    private UIRatingGameResultContext RatingResultScreen()
    {
        if (contextOwner == null)
            return null;
        return contextOwner.IsActive<UIRatingGameResultContext>()
            ? contextOwner.Get<UIRatingGameResultContext>()
            : contextOwner.Push<UIRatingGameResultContext>();
    }

    private void SendRatingReady()
    {
        m_ratingReadyTime = 0f;
        if (m_ratingReadySent)
            return;
        NetworkGame game = NetworkController.InstanceGame;
        if (game == null || !game.isMatchmaking)
            return;
        m_ratingReadySent = true;
        game.systems.Get<NetGameMatchMakingSystem>().SEND_ReadyForSecondRace();
    }
}
