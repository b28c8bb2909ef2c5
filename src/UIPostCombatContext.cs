/*
 * Fills the bindable properties of the post-race result screen from a finished race and applies
 * its rewards. A caller passes the race outcome to SetResult. SetResult decides per race mode
 * whether a cup and a reward apply, looks up cup norms for the last car, profile and track, and
 * sets the caption and event counters. It then either computes network freeride coins or shows the
 * award lines and experience. OnActivate shows the panels and replays any ghost set through
 * SetGhostPlayer. It also starts a coroutine that, one frame later, records cup statistics only if
 * SetResult has run since the last report.
 */
using System.Collections;
using System.Globalization;
using System.Text;
using Binding;
using Binding.Base;
using DB.Meta;
using DI;
using GameOverlay;
using UnityEngine;

public class UIPostCombatContext : BaseBindingBehaviourTarget
{
	/// <summary>
	/// Mode of the last result passed to SetResult; OnRetryClick also reports it to analytics.
	/// </summary>
	private RaceMode m_raceMode = RaceMode.Drift;
	private GhostPlayer m_ghostPlayer;
	/// <summary>
	/// Set by SetResult and cleared by UpdateCupStat, so each result is counted in the cup
	/// statistics at most once even if the screen is activated again.
	/// </summary>
	private bool m_cupStatPending;
	[Dependency]
	private GamePrefs m_prefs;
	[Dependency]
	private DB.BaseModel m_model;
	[SerializeField]
	private UICapsResultContext m_capsResult;

	public readonly StringProperty caption = new StringProperty();
	public readonly IntProperty modeType = new IntProperty();
	public readonly IntProperty cupIndex = new IntProperty();
	public readonly IntProperty driftPoints = new IntProperty();
	public readonly StringProperty raceTime = new StringProperty();
	public readonly IntProperty coinsReward = new IntProperty();
	public readonly IntProperty expReward = new IntProperty();
	public readonly IntProperty expByCombo = new IntProperty();
	public readonly IntProperty expByCups = new IntProperty();
	public readonly IntProperty expByRace = new IntProperty();
	/// <summary>
	/// Award lines: line1 is the finish award, line2 the cup award, line3 the time-left award with
	/// its bonus time; Cost holds the coin amount and Data the detail text.
	/// </summary>
	public readonly StringProperty line1Cost = new StringProperty();
	public readonly StringProperty line1Data = new StringProperty();
	public readonly StringProperty line2Cost = new StringProperty();
	public readonly StringProperty line2Data = new StringProperty();
	public readonly StringProperty line3Cost = new StringProperty();
	public readonly StringProperty line3Data = new StringProperty();
	/// <summary>
	/// Multiplier labels such as "2x"; empty when the factor is 1 or below.
	/// </summary>
	public readonly StringProperty expFactor = new StringProperty();
	public readonly StringProperty coinsFactor = new StringProperty();
	public readonly BoolProperty hasReward = new BoolProperty();
	public readonly BoolProperty hasCup = new BoolProperty();

	public readonly BoolProperty isTimeattack = new BoolProperty(false);
	public readonly BoolProperty driftEventsVisible = new BoolProperty();
	public readonly BoolProperty raceFail = new BoolProperty(false);
	public readonly BoolProperty finishedOutOfTime = new BoolProperty(false);

	/// <summary>
	/// Copied from the UIDriftEventsContext counters in InitLists.
	/// </summary>
	public readonly IntProperty eventSpeedCounter = new IntProperty();
	public readonly IntProperty eventSideChangeCounter = new IntProperty();
	public readonly IntProperty eventAngleCounter = new IntProperty();
	public readonly IntProperty eventAccuracyCounter = new IntProperty();
	public readonly IntProperty eventQualityCounter = new IntProperty();
	public readonly IntProperty eventJumpCounter = new IntProperty();
	public readonly IntProperty eventBackwardCounter = new IntProperty();

    /// <summary>
    /// Filled only for network freeride: a total row followed by one row per subroom mode.
    /// </summary>
    public readonly ListProperty challengesList = new ListProperty();
    public readonly BoolProperty challengesListVisible = new BoolProperty();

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

		if(CameraSwitch.instance)
			CameraSwitch.instance.ActivateFollowCamera();

		m_topPanelContext.BringForwardByDepth();
		m_bottomPanelContext.BringForwardByDepth();
		GameOverlay.Overlay.NotifyMPFeature(false);

		SyncMultiplayer.NetworkGame.USER_CREATED_ROOM_NAME = null;
		// The coroutine waits one frame before checking m_cupStatPending, so a result set later in
		// the same frame as activation is still reported.
		StartCoroutine(UpdateCupStat());
	}

	IEnumerator UpdateCupStat()
	{
		yield return null;
		if (!m_cupStatPending)
			yield break;
		m_cupStatPending = false;
		SendCupsStat();
	}

	protected override void OnDeactivate()
	{
		if (m_ghostPlayer != null)
			m_ghostPlayer.onPlayEndEvent -= OnPlayEndEvent;
		base.OnDeactivate();
	}

	/// <summary>
	/// Example: Drift with norms giving cup 2 sets hasCup, cupIndex 2, raceFail false and the
	/// silver caption. Freeride sets hasReward and hasCup to false, so no norms lookup and no award
	/// are made.
	/// </summary>
	public void SetResult(RaceMode raceMode, DB.Meta.RaceResult raceResult, BaseRaceModeState.DetailedRaceAward raceAward)
	{
		m_raceMode = raceMode;
		m_cupStatPending = true;
		this.modeType.value = (int)m_raceMode;

		isTimeattack.value = m_raceMode == RaceMode.TimeAttack;
		hasReward.value = m_raceMode != RaceMode.Freeride && m_raceMode != RaceMode.Dyno;
		hasCup.value = m_raceMode == RaceMode.Drift || m_raceMode == RaceMode.TimeAttack;
		// Reset so that a mode without a cup, missing norms or an out-of-time finish leaves index
		// 0.
		cupIndex.value = 0;
		finishedOutOfTime.value = raceAward.isOutOfTime;
		if (m_capsResult != null && hasCup.value)
		{
			int carId = m_prefs.globals.lastCarId;
			int trackId = m_prefs.globals.lastTrackId;
			int profileId = m_prefs.carSettings.GetProfileIdForCar(carId);
			var resultNorms = m_model.GetNorms(carId, profileId, trackId, m_raceMode);
			if (resultNorms != null)
			{
				if (!raceAward.isOutOfTime)
				{
					// Drift cups are judged on drift points and time attack cups on time spent;
					// the norms object maps that value to a cup index.
					var points = m_raceMode == RaceMode.Drift ? raceAward.raceDriftPoints : raceAward.raceTimeSpent;
					cupIndex.value = resultNorms.GetCupIndex(points);
				}
			}
			// Called even when resultNorms is null, with the index still 0.
			m_capsResult.SetInfo(resultNorms, cupIndex.value);
		}

		// Example: time attack with cupIndex 0 gives raceFail true; Dyno has no cup, so raceFail
		// stays false whatever the index.
		raceFail.value = hasCup.value && cupIndex.value <= 0;
		raceTime.value = UIUtils.TimeToMSMString(raceAward.raceTimeSpent);
		driftPoints.value = raceAward.raceDriftPoints;

		SetCaption(m_raceMode, cupIndex.value, raceAward.isOutOfTime);

		InitLists(m_raceMode);

		if (hasReward.value)
		{
			// Network freeride computes its own coins and experience from the session stats
			// instead of the race award.
			if (m_raceMode == RaceMode.NetworkFreeride)
			{
				SetUpNetworkFreerideModeData();
			}
			else
			{
				SetupTotalAward(raceAward);
				ActivityFeedService.ProcessStory(ActivityFeedService.StoryType.GainRacePoints, raceAward.raceDriftPoints);
			}
		}
	}

	private void InitLists(RaceMode raceMode)
	{
		driftEventsVisible.value = raceMode != RaceMode.TimeAttack;
		if (driftEventsVisible.value)
		{
			// Counters are read from row 1 of countersEvents, indexes 1 to 7, and must be copied
			// before ResetStatsEvents runs.
			eventSpeedCounter.value = (int)UIDriftEventsContext.countersEvents[1][1];
			eventSideChangeCounter.value = (int)UIDriftEventsContext.countersEvents[1][2];
			eventAngleCounter.value = (int)UIDriftEventsContext.countersEvents[1][3];
			eventAccuracyCounter.value = (int)UIDriftEventsContext.countersEvents[1][4];
			eventQualityCounter.value = (int)UIDriftEventsContext.countersEvents[1][5];
			eventJumpCounter.value = (int)UIDriftEventsContext.countersEvents[1][6];
			eventBackwardCounter.value = (int)UIDriftEventsContext.countersEvents[1][7];
			
			UIDriftEventsContext.ResetStatsEvents();
		}

		// Cleared every time, so rows from a previous result never carry over.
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
				// The header row is added first and its value filled in after the loop, once the
				// totals are known. Each value reads tries/wins, so rows 3/1 and 2/2 give a header
				// of 5/3.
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

	private void SetUpNetworkFreerideModeData()
    {
		var stats = SyncMultiplayer.NetworkController.InstanceGame.stats;
		// The time shown is the session length, from the stats' start to now, not a race time.
		raceTime.value = UIUtils.TimeToMSMString(Time.realtimeSinceStartup - stats.gameStart);
		driftPoints.value = stats.pointsAll;

		line3Data.value = stats.pointsPerDrift.ToString(CultureInfo.InvariantCulture);

		// Coins are a fifth of the session points times both coin factors, e.g. 1000 / 5 × 1.5 × 2
		// = 600. A result above 10,000,000 is replaced by 0 before it is added to the player's
		// coins.
		coinsReward.value = Mathf.RoundToInt(stats.pointsAll / 5f * m_prefs.locks.GetCarCurrentCoinsFactor() * m_prefs.coinsFactor);
		if (coinsReward.value > 10000000)
			coinsReward.value = 0;


		m_prefs.money.coins += coinsReward.value;

		var expController = DI.DependencyInjector.Resolve<GameExpController>();
		float exp = m_prefs.expFactor;
		expFactor.value = exp > 1f ? string.Format("{0}x", exp) : "";
		expReward.value = expController.raceExp;

		// raceExp is read for display before Apply is called.
		expController.Apply();
	}


	/// <summary>
	/// Splits race experience into drift, cup and remaining race parts, e.g. 120 total with 50
	/// drift and 30 cup gives 40 by race; the remainder is clamped at 0. All values are read before
	/// Apply.
	/// </summary>
	void SetupExpAward()
	{
		var expController = DI.DependencyInjector.Resolve<GameExpController>();

		expReward.value = expController.raceExp;
		expByCombo.value = expController.GetExpBySource(GameExpController.ExpSource.Drift);
		expByCups.value = expController.GetExpBySource(GameExpController.ExpSource.Cup);
		expByRace.value = Mathf.Max(0, expController.raceExp - expByCombo.value - expByCups.value);

		expController.Apply();

		float exp = m_prefs.expFactor;
		expFactor.value = exp > 1f ? string.Format("{0}x", exp) : "";
	}

	void SetupTotalAward(BaseRaceModeState.DetailedRaceAward raceAward)
	{
		// The cup line is filled before the finish line; both divide by the product of the car and
		// global coin factors.
		DrawCupAward((int)raceAward.cupAward);
		DrawDriftAward((int)raceAward.finishAward);

		line3Cost.value = raceAward.leftTimeAward.ToString(CultureInfo.InvariantCulture);
		line3Data.value = UIUtils.TimeToMSMString(raceAward.bonusTime);

		coinsReward.value = raceAward.totalAward;
		float coins = m_prefs.coinsFactor;
		coinsFactor.value = coins > 1f ? string.Format("{0}x", coins) : "";

		SetupExpAward();
	}

	/// <summary>
	/// Shows the finish award and, unless the race ran out of time, splits it into base amount and
	/// integer multiplier. For example, 600 coins with factors 1.5 and 2 gives (int)3.0 = 3, so the
	/// text is "200 x 3".
	/// </summary>
	void DrawDriftAward(int raceFinishedCost)
	{
		line1Cost.value = raceFinishedCost.ToString(CultureInfo.InvariantCulture);

		if (!finishedOutOfTime.value)
		{
			if (raceFinishedCost > 0)
			{
				int x = raceFinishedCost / (int)(m_prefs.locks.GetCarCurrentCoinsFactor() * m_prefs.coinsFactor);
				line1Data.value = MakeXInfo(x, null, (int)(m_prefs.locks.GetCarCurrentCoinsFactor() * m_prefs.coinsFactor));
			}
			else
				line1Data.value = string.Empty;
		}
		else
			line1Data.value = string.Empty;
	}

	/// <summary>
	/// Same split as the finish award but without the out-of-time check; with a combined factor of
	/// 1.2 the cast gives 1, so the text is the full amount with no multiplier.
	/// </summary>
	void DrawCupAward(int cupAwardCost)
	{
		line2Cost.value = cupAwardCost.ToString(CultureInfo.InvariantCulture);

		if (cupAwardCost > 0)
		{
			int x = cupAwardCost / (int)(m_prefs.locks.GetCarCurrentCoinsFactor() * m_prefs.coinsFactor);
			line2Data.value = MakeXInfo(x, null, (int)(m_prefs.locks.GetCarCurrentCoinsFactor() * m_prefs.coinsFactor));
		}
		else
			line2Data.value = string.Empty;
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
	/// Cup captions apply only to drift and time attack: out of time wins over any cup, indexes 1,
	/// 2 and 3 map to gold, silver and bronze, and anything else gets the plain finish title. Modes
	/// not listed leave the caption unchanged.
	/// </summary>
	void SetCaption(RaceMode raceMode, int cupIndex, bool isOutOfTime)
	{
		switch (raceMode)
		{
			case RaceMode.Drift:
			case RaceMode.TimeAttack:
				if (isOutOfTime)
					caption.value = LocalizationKeys.race_result_out_of_time.Localized();
				else
				{
					switch (cupIndex)
					{
						case 1:
							caption.value = LocalizationKeys.cup_name_gold.Localized(); break;
						case 2:
							caption.value = LocalizationKeys.cup_name_silver.Localized(); break;
						case 3:
							caption.value = LocalizationKeys.cup_name_bronze.Localized(); break;
						default:
							caption.value = LocalizationKeys.window_title_race_finish.Localized(); break;
					}
				}
			break;
			case RaceMode.Freeride:
				caption.value = LocalizationKeys.track_mode_training_title.Localized();
				break;

            case RaceMode.Dyno:
            case RaceMode.NetworkFreeride:
                caption.value = LocalizationKeys.window_title_race_finish.Localized();
                break;
		}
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

	public void GotoLobby()
	{
		SyncMultiplayer.NetworkController.TryEnterToMultiplayer(owner, true);
	}

	public void GotoGarage()
	{
		GarageGUIState.ExitToGarage();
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

	/// <summary>
	/// Counts this result's cup, then checks whether every enabled, visible track has a gold cup
	/// (index 1) in drift or time attack with at least one car profile. The first track without one
	/// stops the search. If none is missing, including when no track qualifies, CupsAllGold is set
	/// to 1.
	/// </summary>
	void SendCupsStat()
	{
        int cupIndex = this.cupIndex.value;

		switch (cupIndex)
        {
            case 1:
                StatsManager.IncStat(StatsManager.EStats.CupsGold);
                break;
            case 2:
                StatsManager.IncStat(StatsManager.EStats.CupsSilver);
                break;
            case 3:
                StatsManager.IncStat(StatsManager.EStats.CupsBronze);
                break;
            case 0:
                break;
        }

		var tracks = m_model.QueryAll<DB.Meta.Track>();
		var cars = m_model.QueryAll<DB.Meta.PlayerCarProfile>();
		bool allGold = true;
		foreach(var t in tracks)
        {
			if(t.enabled && !t.hidden)
            {
				bool goldCupForTrack = false;
				foreach(var c in cars)
                {
					var resultDrift = m_prefs.stats.GetRaceResult(t.id, c.carId, c.id, RaceMode.Drift);
					int driftCupIndex = 0;
					if (resultDrift != null)
						driftCupIndex = m_model.GetNorms(c.carId, c.id, t.id, RaceMode.Drift).GetCupIndex(resultDrift.recordDriftPoints);

					var resultTA = m_prefs.stats.GetRaceResult(t.id, c.carId, c.id, RaceMode.TimeAttack);
					int taCupIndex = 0;
					if(resultTA != null)
						taCupIndex = m_model.GetNorms(c.carId, c.id, t.id, RaceMode.TimeAttack).GetCupIndex(resultTA.GetBestLapTime());

					if(driftCupIndex == 1 || taCupIndex == 1)
                    {
						goldCupForTrack = true;
						break;
                    }
                }

				if(!goldCupForTrack)
                {
					allGold = false;
					break;
                }
            }
        }

		if(allGold)
        {
			StatsManager.SetStat(StatsManager.EStats.CupsAllGold, 1);
        }
    }
}
