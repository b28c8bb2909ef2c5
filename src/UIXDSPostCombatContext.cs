/*
 * Result screen after an XDS run. On activation it reads the current XDSRaceModeState, decides
 * whether replay and continue are offered, builds the bottom hints, and starts looping the ghost
 * replay with a 3-second pause at the end. It also fills per-sector rows plus a total row from
 * UIXDSInfoContext's controller. Score strings are built from the stored first-race result, the
 * current scores, and their sum. Exit, retry and continue cancel any pending replay restart before
 * leaving. SetReward is called separately to grant experience and coins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Binding;
using Binding.Base;
using PelvaLix.Gameplay.ClippingZone;
using DB.Meta;
using DI;
using UnityEngine;
using UnityEngine.UI;

public class UIXDSPostCombatContext : BaseBindingBehaviourTarget
{
	protected override void OnActivate()
	{
		base.OnActivate();
		// Unity's implicit bool check: selection is skipped when no element is assigned.
		if (this.m_firstSelected)
		{
			this.m_firstSelected.Select(true);
		}
		this.ShowTopPanel(ETopPanelState.Title, LocalizationKeys.mp_battle_end_result.Localized(), null);
		XDSRaceModeState xdsraceModeState = States.mainCurrent as XDSRaceModeState;
		this.m_replayAllowed = !xdsraceModeState.firstRace;
		// Example traces: a clean first race allows continue but not replay; a first race with a
		// disqualify reason allows neither; a second race allows both.
		this.m_continueAllowed = (!xdsraceModeState.firstRace || xdsraceModeState.disqualifyReason == SyncMultiplayer.DisqualifyReason.Unknown);
		List<ActionHintData> list = new List<ActionHintData>();
		list.Add(new ActionHintData
		{
			hint = LocalizationKeys.nav_hint_exit.Localized(),
			type = GameInput.ActionType.NavCancelBtnB,
			action = new Action(this.GotoGarage)
		});
		list.Add(new ActionHintData
		{
			hint = LocalizationKeys.nav_hint_restart.Localized(),
			type = GameInput.ActionType.NavAdditional0BtnX,
			action = new Action(this.OnRetryClick)
		});
		bool replayAllowed = this.m_replayAllowed;
		if (replayAllowed)
		{
			list.Add(new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_replay.Localized(),
				type = GameInput.ActionType.NavAdditional1BtnY,
				action = new Action(this.OnReplayClick)
			});
		}
		bool continueAllowed = this.m_continueAllowed;
		if (continueAllowed)
		{
			// Continue combined with a reason above Unknown can only happen after the second race.
			// It is labelled as a second-race retry, but both labels call OnContinueClick.
			list.Add((xdsraceModeState.disqualifyReason > SyncMultiplayer.DisqualifyReason.Unknown) ? new ActionHintData
			{
				hint = LocalizationKeys.xds_retry_second_race.Localized(),
				type = GameInput.ActionType.NavSelectBtnA,
				action = new Action(this.OnContinueClick)
			} : new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_continue.Localized(),
				type = GameInput.ActionType.NavSelectBtnA,
				action = new Action(this.OnContinueClick)
			});
		}
		this.ShowBottomPanel(list.ToArray());
		this.isTotalResult.value = false;
		this.m_ghostPlayer = xdsraceModeState.ghostController.player;
		if (this.m_ghostPlayer != null)
		{
			// Removing the handler before adding it prevents a double subscription when the same
			// ghost player survives a reactivation.
			this.m_ghostPlayer.onPlayEndEvent -= this.OnPlayEndEvent;
			this.m_ghostPlayer.onPlayEndEvent += this.OnPlayEndEvent;
			// Playback starts at once; OnPlayEndEvent keeps it looping.
			this.m_ghostPlayer.Play();
		}
		if (CameraSwitch.instance)
		{
			CameraSwitch.instance.ActivateFollowCamera();
		}
		this.FillResultList();
		this.firstTotalResult.value = DriftControllerXDS.ConvertScoresToResultString(xdsraceModeState.firstResult);
		this.secondTotalResult.value = DriftControllerXDS.ConvertScoresToResultString(UIXDSInfoContext.instance.scores);
		this.totalResult.value = DriftControllerXDS.ConvertScoresToResultString(xdsraceModeState.firstResult + UIXDSInfoContext.instance.scores);
		this.m_topPanelContext.BringForwardByDepth();
		this.m_bottomPanelContext.BringForwardByDepth();
		// The first race shows the leader role and race-1 label, and any other race shows chaser
		// and race 2.
		this.playerRole.value = (xdsraceModeState.firstRace ? LocalizationKeys.xds_ui_leader.Localized() : LocalizationKeys.xds_ui_chaser.Localized());
		this.raceType.value = (xdsraceModeState.firstRace ? LocalizationKeys.xds_ui_race1.Localized() : LocalizationKeys.xds_ui_race2.Localized());
		this.PostActivityFeed(xdsraceModeState);
	}

	public void SetReward(RaceMode raceMode, BaseRaceModeState.DetailedRaceAward reward)
	{
		GameExpController gameExpController = DependencyInjector.Resolve<GameExpController>();
		// A null reward hands 0 experience to the controller. Otherwise expFinishAward goes
		// through an int cast.
		gameExpController.HandleXDSFinishRace((reward != null) ? ((int)reward.expFinishAward) : 0);
		// Read after HandleXDSFinishRace and before Apply.
		this.expReward.value = gameExpController.raceExp.ToString();
		gameExpController.Apply();
		if (reward == null)
		{
			this.coinsReward.value = "0";
		}
		else
		{
			this.coinsReward.value = reward.finishAward.ToString();
			// Coins are added to prefs only when a reward exists; the null branch only displays
			// "0".
			DependencyInjector.Resolve<GamePrefs>().money.coins += (int)reward.finishAward;
		}
	}

	/// <summary>
	/// Moves the end-of-play handler from the old player to the new one without starting playback.
	/// Passing null just detaches.
	/// </summary>
	public void SetGhostPlayer(GhostPlayer ghostPlayer)
	{
		if (this.m_ghostPlayer != null)
		{
			this.m_ghostPlayer.onPlayEndEvent -= this.OnPlayEndEvent;
		}
		this.m_ghostPlayer = ghostPlayer;
		if (this.m_ghostPlayer != null)
		{
			this.m_ghostPlayer.onPlayEndEvent += this.OnPlayEndEvent;
		}
	}

	private void PostActivityFeed(XDSRaceModeState state)
	{
		// Disqualified runs post no story.
		bool flag = state.disqualifyReason > SyncMultiplayer.DisqualifyReason.Unknown;
		if (!flag)
		{
			ActivityFeedService.StoryType type = (state.firstRace ? ActivityFeedService.StoryType.XDSComplete1 : ActivityFeedService.StoryType.XDSComplete2);
			// The first race posts its own result; the second posts the sum. For example,
			// firstResult 1200 and scores 900 post 2100 as XDSComplete2.
			float num = state.firstRace ? state.firstResult : (state.firstResult + UIXDSInfoContext.instance.scores);
			ActivityFeedService.ProcessStory(type, num);
		}
	}

	private void OnPlayEndEvent()
	{
		if (this.m_ghostPlayer != null)
		{
			this.m_ghostPlayer.holdLastFrame = true;
			// Cancels any pending restart before scheduling a new one, so at most one restart is
			// pending at a time.
			IEnumerator restartReplay = this.m_restartReplay;
			if (restartReplay != null)
			{
				TimeController.RemoveCoroutine(restartReplay);
				this.m_restartReplay = null;
			}
			this.m_restartReplay = TimeController.RunCoroutine(this.RestartReplay());
		}
	}

	private IEnumerator RestartReplay()
	{
		yield return new WaitForSeconds(3f);
		// After the pause, the replay restarts only if the current ghost player still sits exactly
		// at progress 1.
		if (this.m_ghostPlayer != null && this.m_ghostPlayer.progress == 1f)
		{
			this.m_ghostPlayer.progress = 0f;
			this.m_ghostPlayer.Play();
		}
		yield break;
	}

	public void SubmitInput()
	{
		NavigationInputModule.instance.Submit();
	}

	public void GotoGarage()
	{
		// Stops the pending 3-second restart so it cannot fire after the state change.
		IEnumerator restartReplay = this.m_restartReplay;
		if (restartReplay != null)
		{
			TimeController.RemoveCoroutine(restartReplay);
			this.m_restartReplay = null;
		}
		States.Change<GarageGUIState>();
	}

	protected override bool OnEscape()
	{
		this.GotoGarage();
		return true;
	}

	public void OnContinueClick()
	{
		// Disallowed continues do nothing; this matches the hint not being offered.
		bool flag = !this.m_continueAllowed;
		if (!flag)
		{
			IEnumerator restartReplay = this.m_restartReplay;
			if (restartReplay != null)
			{
				TimeController.RemoveCoroutine(restartReplay);
				this.m_restartReplay = null;
			}
			XDSRaceModeState xdsraceModeState = States.mainCurrent as XDSRaceModeState;
			// After the second race, a Steam player without a subscription gets the subscription
			// dialog and stays on this screen. The restart coroutine has already been removed, so
			// the replay stays frozen on its last frame.
			if (!xdsraceModeState.firstRace)
			{
				GameOverlay.SteamOverlay steamOverlay = GameOverlay.Overlay.instance as GameOverlay.SteamOverlay;
				if (steamOverlay && !steamOverlay.steamSubscribtionManager.hasSubscription)
				{
					UIMessageBox.ShowSubscriptionDialog(this.owner);
					return;
				}
			}
			this.HideTopPanel();
			this.HideBottomPanel();
			base.Hide();
			// Continue passes false to DoRestart, while retry passes true.
			xdsraceModeState.DoRestart(false);
		}
	}

	public void OnRetryClick()
	{
		// Retry has no allowed check and is always listed in the hints.
		IEnumerator restartReplay = this.m_restartReplay;
		if (restartReplay != null)
		{
			TimeController.RemoveCoroutine(restartReplay);
			this.m_restartReplay = null;
		}
		this.HideTopPanel();
		this.HideBottomPanel();
		base.Hide();
		(States.mainCurrent as XDSRaceModeState).DoRestart(true);
	}

	public void OnReplayClick()
	{
		bool flag = !this.m_replayAllowed;
		if (!flag)
		{
			// Replay does not cancel the pending restart coroutine. It unpauses effects audio and
			// hands the ghost player to the replay viewer, which replaces the stacked contexts.
			SoundController.instance.fxAudioPause = false;
			this.HideTopPanel();
			this.HideBottomPanel();
			this.owner.HideStackAndPush<UIViewingReplayContext>().Init(this.m_ghostPlayer, true);
		}
	}

	public void FillResultList()
	{
		// Returns without doing anything when no list node is assigned.
		bool flag = !this.resultListNode;
		if (!flag)
		{
			XDSRaceModeState xdsraceModeState = States.mainCurrent as XDSRaceModeState;
			UIUtils.DestroyChildren(this.resultListNode.transform);
			DriftControllerXDS controller = UIXDSInfoContext.instance.controller;
			// The row prefab is kept inactive as a template, and each clone is activated
			// explicitly.
			this.resultItemPrefab.gameObject.SetActive(false);
			// Stops one short of the last sector. For example, 4 sectors give rows for sectors 0
			// to 2, followed by the total row; an empty sector array still gets the total row.
			for (int i = 0; i < controller.sectors.Length - 1; i++)
			{
				DriftControllerXDS.SectorInfo sectorInfo = controller.sectors[i];
				UIXDSPostCombatContext.ResultItemNode orAddComponent = UnityEngine.Object.Instantiate<Transform>(this.resultItemPrefab, this.resultListNode.transform, false).gameObject.GetOrAddComponent<UIXDSPostCombatContext.ResultItemNode>();
				orAddComponent.gameObject.SetActive(true);
				orAddComponent.FillFrom(DriftControllerXDS.GetSectorName(i), sectorInfo, this.clipZoneItemPrefab);
			}
			UIXDSPostCombatContext.ResultItemNode orAddComponent2 = UnityEngine.Object.Instantiate<Transform>(this.resultItemPrefab, this.resultListNode.transform, false).gameObject.GetOrAddComponent<UIXDSPostCombatContext.ResultItemNode>();
			orAddComponent2.gameObject.SetActive(true);
			// The total row uses the controller's whole score and the race's disqualify reason.
			orAddComponent2.FillFrom(LocalizationKeys.xds_total.Localized(), controller.score, xdsraceModeState.disqualifyReason);
		}
	}

	public BoolProperty isTotalResult = new BoolProperty();

	public BoolProperty isContinueAllowed = new BoolProperty();

	public StringProperty raceType = new StringProperty();

	public StringProperty playerRole = new StringProperty();

	public StringProperty firstTotalResult = new StringProperty();

	public StringProperty secondTotalResult = new StringProperty();

	public StringProperty totalResult = new StringProperty();

	public StringProperty expReward = new StringProperty();

	public StringProperty coinsReward = new StringProperty();

	[SerializeField]
	private ElementNavigate m_firstSelected;

	public GameObject resultListNode;

	public Transform resultItemPrefab;

	public Transform clipZoneItemPrefab;

	private GhostPlayer m_ghostPlayer;

	private bool m_replayAllowed;

	private bool m_continueAllowed;

	/// <summary>
	/// Handle returned by TimeController.RunCoroutine, kept so a pending restart can be removed.
	/// </summary>
	private IEnumerator m_restartReplay;

	/// <summary>
	/// Binding target for one result row. The sector overload clears totalMode and the total
	/// overload sets it.
	/// </summary>
	private class ResultItemNode : BaseBindingBehaviourTarget
	{
		public void FillFrom(string name, DriftControllerXDS.SectorInfo info, Transform clipZonePrefab)
		{
			this.totalMode.value = false;
			this.sectorName.value = name;
			// Blank sectors show a fixed " - BLANK - " text instead of a score.
			this.points.value = (info.info.isblank ? " - BLANK - " : DriftControllerXDS.ConvertScoresToResultString(info.GetFinalScores()));
			// Unknown means not discarded: empty text and a hidden label. Otherwise the reason's
			// enum name, lower-cased, is appended to the localized key.
			this.discard.value = ((info.discardReason == SyncMultiplayer.DisqualifyReason.Unknown) ? "" : LocalizationKeys.xds_rsn_.AddLocalized(info.discardReason.ToString().ToLower()));
			this.discardVisible.value = info.discardReason != SyncMultiplayer.DisqualifyReason.Unknown;
			// Clip-zone children are created only when the row binds a container, one per
			// clipping, from a template that is kept inactive.
			if (this.clipZonesNode.value)
			{
				clipZonePrefab.gameObject.SetActive(false);
				for (int i = 0; i < info.clippings.Count; i++)
				{
					BaseClipping baseClipping = info.clippings[i];
					UIXDSPostCombatContext.ClipZoneItemNode orAddComponent = UnityEngine.Object.Instantiate<Transform>(clipZonePrefab, this.clipZonesNode.value, false).gameObject.GetOrAddComponent<UIXDSPostCombatContext.ClipZoneItemNode>();
					orAddComponent.gameObject.SetActive(true);
					orAddComponent.FillFrom(baseClipping);
				}
			}
		}

		public void FillFrom(string name, float totalScore, SyncMultiplayer.DisqualifyReason disqualifyReason)
		{
			this.totalMode.value = true;
			this.sectorName.value = name;
			this.points.value = DriftControllerXDS.ConvertScoresToResultString(totalScore);
			this.discard.value = (disqualifyReason == SyncMultiplayer.DisqualifyReason.Unknown) ? "" : LocalizationKeys.xds_rsn_.AddLocalized(disqualifyReason.ToString().ToLower());
			this.discardVisible.value = (disqualifyReason != SyncMultiplayer.DisqualifyReason.Unknown);
		}

		public StringProperty sectorName = new StringProperty();

		public StringProperty points = new StringProperty();

		public StringProperty discard = new StringProperty();

		public BoolProperty discardVisible = new BoolProperty();

		public BoolProperty totalMode = new BoolProperty();

		public TransformProperty clipZonesNode = new TransformProperty();
	}

	private class ClipZoneItemNode : BaseBindingBehaviourTarget
	{
		public void FillFrom(BaseClipping clipping)
		{
			// Any state other than Activated marks the zone as failed.
			this.failed.value = (clipping.state != BaseClipping.State.Activated);
		}

		public BoolProperty failed = new BoolProperty();
	}
}
