/*
 * Fills the bindable properties of the result screen shown after a custom event race, like the
 * regular post-race screen but without cup lookup, cup statistics or network coin handling.
 * SetResult sets mode flags, time, drift points, a caption that only tells out-of-time from
 * finished, the event counters and the challenge list. For rewarded modes other than network
 * freeride, it also fills the time-left award line, coins and experience. OnActivate shows the
 * panels and replays a ghost set by SetGhostPlayer. When the current main state is the Halloween
 * event state, it also copies its pumpkin count.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using Binding;
using Binding.Base;
using DB.Meta;
using DI;
using UnityEngine;


public class UIPostCombatCustomEventContext : BaseBindingBehaviourTarget
{
    private RaceMode m_raceMode = RaceMode.Drift;
    private GhostPlayer m_ghostPlayer;
    [Dependency]
    private GamePrefs m_prefs;
    [Dependency]
    private DB.BaseModel m_model;
    [SerializeField]
    private UICapsResultContext m_capsResult;

    /// <summary>
    /// Filled only in OnActivate, from the Halloween event state's pumpkin count.
    /// </summary>
    public readonly IntProperty pumpkinsCount = new IntProperty();
    public readonly StringProperty caption = new StringProperty();
    public readonly IntProperty driftPoints = new IntProperty();
    public readonly StringProperty raceTime = new StringProperty();
    public readonly IntProperty coinsReward = new IntProperty();
    public readonly IntProperty expByRace = new IntProperty();
    public readonly StringProperty line3Cost = new StringProperty();
    public readonly StringProperty line3Data = new StringProperty();
    public readonly StringProperty expFactor = new StringProperty();
    public readonly StringProperty coinsFactor = new StringProperty();
    public readonly BoolProperty hasReward = new BoolProperty();
    public readonly BoolProperty hasCup = new BoolProperty();

    public readonly BoolProperty isTimeattack = new BoolProperty(false);
    public readonly BoolProperty driftEventsVisible = new BoolProperty();
    public readonly BoolProperty raceFail = new BoolProperty(false);
    public readonly BoolProperty finishedOutOfTime = new BoolProperty(false);

    public readonly IntProperty eventSpeedCounter = new IntProperty();
    public readonly IntProperty eventSideChangeCounter = new IntProperty();
    public readonly IntProperty eventAngleCounter = new IntProperty();
    public readonly IntProperty eventAccuracyCounter = new IntProperty();
    public readonly IntProperty eventQualityCounter = new IntProperty();
    public readonly IntProperty eventJumpCounter = new IntProperty();
    public readonly IntProperty eventBackwardCounter = new IntProperty();

    public readonly ListProperty challengesList = new ListProperty();
    public readonly BoolProperty challengesListVisible = new BoolProperty();
    /// <summary>
    /// Mirrors finishedOutOfTime; both come from the award's isOutOfTime.
    /// </summary>
    public readonly BoolProperty isTimeout = new BoolProperty();

    protected override void OnActivate()
    {
        base.OnActivate();

        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.mp_battle_end_result.Localized());
        ShowBottomPanel(new ActionHintData[] {
            new ActionHintData() {hint = LocalizationKeys.nav_hint_exit.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = GotoGarage},
            new ActionHintData() {hint = LocalizationKeys.nav_hint_select.Localized(), type = GameInput.ActionType.NavSelectBtnA, action = SubmitInput}
        });

        if (m_ghostPlayer != null)
        {
            // Removing before adding keeps a single handler when SetGhostPlayer has already
            // subscribed it.
            m_ghostPlayer.onPlayEndEvent -= OnPlayEndEvent;
            m_ghostPlayer.onPlayEndEvent += OnPlayEndEvent;
            m_ghostPlayer.Play();
        }

        if (CameraSwitch.instance)
            CameraSwitch.instance.ActivateFollowCamera();

        m_topPanelContext.BringForwardByDepth();
        m_bottomPanelContext.BringForwardByDepth();
        GameOverlay.Overlay.NotifyMPFeature(false);


        // pumpkinCount is truncated to int; when another state is current the value is left as it
        // was.
        var halloweeState = States.mainCurrent as HalloweenEventState;
        if (halloweeState)
            pumpkinsCount.value = (int)halloweeState.pumpkinCount;
    }

    IEnumerator UpdateCupStat()
    {
        yield return null;
    }

    protected override void OnDeactivate()
    {
        if (m_ghostPlayer != null)
            m_ghostPlayer.onPlayEndEvent -= OnPlayEndEvent;
        base.OnDeactivate();
    }

    /// <summary>
    /// No cup index is computed here, so the caption never names a cup. Example: Drift with an
    /// out-of-time award gives the out-of-time caption and isTimeout true, and still fills the
    /// award lines, since only Freeride, Dyno and network freeride skip rewards.
    /// </summary>
    public void SetResult(RaceMode raceMode, DB.Meta.RaceResult raceResult, BaseRaceModeState.DetailedRaceAward raceAward)
    {
        m_raceMode = raceMode;

        isTimeattack.value = m_raceMode == RaceMode.TimeAttack;
        hasReward.value = m_raceMode != RaceMode.Freeride && m_raceMode != RaceMode.Dyno;
        hasCup.value = m_raceMode == RaceMode.Drift || m_raceMode == RaceMode.TimeAttack;

        finishedOutOfTime.value = raceAward.isOutOfTime;
        raceTime.value = UIUtils.TimeToMSMString(raceAward.raceTimeSpent);
        driftPoints.value = raceAward.raceDriftPoints;
        isTimeout.value = raceAward.isOutOfTime;

        SetCaption(m_raceMode, 0, raceAward.isOutOfTime);

        InitLists(m_raceMode);

        // Network freeride gets no reward data at all on this screen.
        if (hasReward.value && m_raceMode != RaceMode.NetworkFreeride)
        {
            SetupTotalAward(raceAward);
            ActivityFeedService.ProcessStory(ActivityFeedService.StoryType.GainRacePoints, raceAward.raceDriftPoints);
        }
    }

    private void InitLists(RaceMode raceMode)
    {
        // All modes except time attack show drift event counters, copied from row 1 of
        // countersEvents before ResetStatsEvents runs.
        driftEventsVisible.value = raceMode != RaceMode.TimeAttack;
        if (driftEventsVisible.value)
        {
            eventSpeedCounter.value = (int)UIDriftEventsContext.countersEvents[1][1];
            eventSideChangeCounter.value = (int)UIDriftEventsContext.countersEvents[1][2];
            eventAngleCounter.value = (int)UIDriftEventsContext.countersEvents[1][3];
            eventAccuracyCounter.value = (int)UIDriftEventsContext.countersEvents[1][4];
            eventQualityCounter.value = (int)UIDriftEventsContext.countersEvents[1][5];
            eventJumpCounter.value = (int)UIDriftEventsContext.countersEvents[1][6];
            eventBackwardCounter.value = (int)UIDriftEventsContext.countersEvents[1][7];

            UIDriftEventsContext.ResetStatsEvents();
        }

        // Challenge rows appear only for network freeride: a header whose tries/wins total is
        // filled after the loop, then one tries/wins row per subroom mode.
        challengesList.Clear();
        if (raceMode == RaceMode.NetworkFreeride)
        {
            var subroomStats = SyncMultiplayer.NetworkController.InstanceGame.stats.GetSubroomStats();
            if (subroomStats.Count > 0)
            {
                var winAll = 0;
                var triesAll = 0;
                var challengesItem = new PostcombatListItem.Data()
                {
                    title = LocalizationKeys.challenges.Localized(),
                    value = ""
                };
                challengesList.Add(challengesItem);

                foreach (var stat in subroomStats)
                {
                    challengesList.Add(new PostcombatListItem.Data()
                    {
                        title = LocalizationKeys.network_room_mode_.AddLocalized(stat.mode.ToString().ToLower()),
                        value = string.Format("{0}/{1}", stat.tryCount, stat.winCount)
                    });
                    winAll += stat.winCount;
                    triesAll += stat.tryCount;
                }
                challengesItem.value = string.Format("{0}/{1}", triesAll, winAll);
            }
        }

        challengesListVisible.value = challengesList.count > 0;
    }

    /// <summary>
    /// Only the race share is shown: total race experience minus drift and cup experience, clamped
    /// at 0, so 80 - 50 - 40 gives 0. It is read before Apply.
    /// </summary>
    void SetupExpAward()
    {
        var expController = DI.DependencyInjector.Resolve<GameExpController>();

        expByRace.value = Mathf.Max(0, expController.raceExp - expController.GetExpBySource(GameExpController.ExpSource.Drift) - expController.GetExpBySource(GameExpController.ExpSource.Cup));

        expController.Apply();

        float exp = m_prefs.expFactor;
        expFactor.value = exp > 1f ? string.Format("{0}x", exp) : "";
    }

    /// <summary>
    /// Only the time-left line and total coins are shown; coinsFactor reads like "2x" and stays
    /// empty at 1 or below.
    /// </summary>
    void SetupTotalAward(BaseRaceModeState.DetailedRaceAward raceAward)
    {
        line3Cost.value = raceAward.leftTimeAward.ToString(CultureInfo.InvariantCulture);
        line3Data.value = UIUtils.TimeToMSMString(raceAward.bonusTime);

        coinsReward.value = raceAward.totalAward;
        float coins = m_prefs.coinsFactor;
        coinsFactor.value = coins > 1f ? string.Format("{0}x", coins) : "";

        SetupExpAward();
    }

    /// <summary>
    /// Builds the value, the optional info and, only when the multiplier is above 1, a " x n"
    /// suffix.
    /// </summary>
    static string MakeXInfo(int value, string valueInfo, int x)
    {
        var builder = new StringBuilder();
        builder.Append(value);

        if (!string.IsNullOrEmpty(valueInfo))
            builder.Append(valueInfo);

        if (x > 1)
        {
            builder.Append(" x ");
            builder.Append(x);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Only out of time versus finished decides the caption; the mode and cup index do not change
    /// it.
    /// </summary>
    void SetCaption(RaceMode raceMode, int cupIndex, bool isOutOfTime)
    {
        caption.value = isOutOfTime ? LocalizationKeys.race_result_out_of_time.Localized() : LocalizationKeys.window_title_race_finish.Localized();
    }

    /// <summary>
    /// Moves the play-end subscription from the previous ghost to the new one; passing null just
    /// detaches.
    /// </summary>
    public void SetGhostPlayer(GhostPlayer ghostPlayer)
    {
        if (m_ghostPlayer != null)
        {
            m_ghostPlayer.onPlayEndEvent -= OnPlayEndEvent;
        }

        m_ghostPlayer = ghostPlayer;

        if (m_ghostPlayer != null)
        {
            m_ghostPlayer.onPlayEndEvent += OnPlayEndEvent;
        }
    }

    /// <summary>
    /// Rewinds the ghost to the start when its playback ends.
    /// </summary>
    private void OnPlayEndEvent()
    {
        if (m_ghostPlayer != null)
            m_ghostPlayer.progress = 0f;
    }

    public void SubmitInput()
    {
        NavigationInputModule.instance.Submit();
    }

    /// <summary>
    /// Leaves by switching the state machine straight to the garage state.
    /// </summary>
    public void GotoGarage()
    {
        States.Change<GarageGUIState>();
    }

    protected override bool OnEscape()
    {
        GotoGarage();
        return true;
    }

    public void OnRetryClick()
    {
        // Retry only acts when the current main state is a race mode state.
        var raceState = States.mainCurrent as BaseRaceModeState;
        if (raceState)
        {
            raceState.RestartRace();
            GameAnalyticsService.LogRetryRace(m_raceMode);
        }
    }

    public void OnReplayClick()
    {
        HideTopPanel();
        HideBottomPanel();
        // Hides both panels before pushing the replay view with the stored ghost.
        owner.HideStackAndPush<UIViewingReplayContext>().Init(m_ghostPlayer, false);
    }
}
