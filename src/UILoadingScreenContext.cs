/*
 * Fills the bindable properties of a loading screen while a race loads. These cover the track name
 * and preview icon, car and setup names, the mode and the player's best result, and cup targets
 * and rewards for local races. For network races they cover the league and both sides' names and
 * ratings. OnActivate takes the local or network path through FillInfo and picks a hint text.
 * Loading code then calls SetLoadedAndShowContinuePlay, which either continues on its own or
 * enables the continue and cancel handlers. On deactivation the object unloads its track texture
 * and destroys itself two frames later.
 */
using System;
using System.Collections;
using System.Reflection;
using Binding;
using Binding.Base;
using DB;
using DB.Meta;
using TrackLayout.Behaviours;
using UnityEngine;
using Object = UnityEngine.Object;

[GameHotkeyBlocker(true)]
public class UILoadingScreenContext : BaseBindingBehaviourTarget
{
	[DI.Dependency]
	private BaseModel m_model;

	[DI.Dependency]
	private GamePrefs m_prefs;

	[DI.Dependency]
	private MultiplayerManager m_multiplayerManager;

	/// <summary>
	/// Number of hint texts to cycle through; GetHintName wraps its index back to 1 after this
	/// value.
	/// </summary>
	[SerializeField]
	private int m_maxHintNumber = 20;

	/// <summary>
	/// Backing field for m_trackIconName; write through the property so that the icon texture is
	/// reloaded.
	/// </summary>
	private string m_tmpTrackIconName;

	private int m_hintIndex;

	public GameObject minimapNode;

	/// <summary>
	/// When true, the screen fires ContinueClickEvent as soon as loading is done instead of waiting
	/// for the player.
	/// </summary>
	public bool autoContinue;

	public Action ContinueClickEvent;

	public readonly Property<int> modeType = new IntProperty();

	public readonly Property<string> modeTime = new StringProperty();

	public readonly Property<string> yourResult = new StringProperty();

	public readonly Property<string> modeName = new StringProperty();

	public readonly Property<bool> isNetworkRace = new BoolProperty();

	/// <summary>
	/// Set to 0 for a local race, 1 for training, 2 for qualification, 3 for battle, replay or top
	/// replay, and 4 for dyno, by FillInfo and FillLocalRaceInfo.
	/// </summary>
	public readonly Property<int> raceMode = new IntProperty();

	public readonly Property<bool> visibleCups = new BoolProperty();

	public readonly Property<bool> visibleXDS = new BoolProperty();

	public readonly Property<string> hintName = new StringProperty();

	public readonly Property<string> pointsTitle = new StringProperty();

	public readonly Property<string> cup1Data = new StringProperty();

	public readonly Property<string> cup1Cost = new StringProperty();

	public readonly Property<string> cup2Data = new StringProperty();

	public readonly Property<string> cup2Cost = new StringProperty();

	public readonly Property<string> cup3Data = new StringProperty();

	public readonly Property<string> cup3Cost = new StringProperty();

	public readonly Property<string> trackName = new StringProperty();

	public readonly TextureProperty trackIcon = new TextureProperty();

	public readonly Property<string> carName = new StringProperty();

	public readonly Property<string> profileName = new StringProperty();

	public readonly StringProperty setupIcon = new StringProperty();

	public readonly Property<bool> loaded = new BoolProperty();

	public readonly Property<string> leagueName = new StringProperty();

	public readonly Property<string> attackerName = new StringProperty();

	public readonly Property<string> defenderName = new StringProperty();

	public readonly Property<string> attackerRating = new StringProperty();

	public readonly Property<string> defenderRating = new StringProperty();

	public readonly Property<string> defenderCarName = new StringProperty();

	public readonly Property<string> defenderProfileName = new StringProperty();

	public readonly BoolProperty isReverse = new BoolProperty();

	/// <summary>
	/// Equals the 5 used in FillNetworkRaceInfo to turn a league id into the displayed league
	/// number.
	/// </summary>
	public const int MaxLeague = 5;

	private string m_trackIconName
	{
		get
		{
			return m_tmpTrackIconName;
		}
		// Each assignment unloads the previous preview texture and loads the new one through
		// LoadResources, so assign only once the name is final.
		set
		{
			m_tmpTrackIconName = value;
			LoadResources();
		}
	}

	public void OnContinueClick()
	{
		// Ignored until WaitAndContinuePlay has set loaded to true; the cancel hotkey below
		// behaves the same way.
		if (loaded.value)
		{
			ContinueClickEvent.Call();
		}
	}

	[GameHotkey(GameInput.ActionType.NavCancelBtnB, false)]
	public void OnCancel()
	{
		if (loaded.value)
		{
			ContinueClickEvent.Call();
		}
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		// Reset before FillInfo because only FillTrackInfo sets isReverse, and the dyno path never
		// calls it.
		isReverse.value = false;
		FillInfo();
		// Cleared after filling, so both continue handlers stay inert until
		// SetLoadedAndShowContinuePlay finishes.
		loaded.value = false;
		hintName.value = GetHintName();
		SoundController.PlayMusic(JukeBox.MusicSignal.Silence);
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		// Destruction itself is delayed by SelfDestroy.
		States.ClearMemory();
		StartCoroutine(SelfDestroy());
	}

	private static string GetCupDimmyNormAsString(RaceMode mode)
	{
		// Passes whether the mode is time based; used when no norms exist for the car and track.
		return UIUtils.CupNormToString(mode == RaceMode.TimeAttack);
	}

	private void FillInfo()
	{
		isNetworkRace.value = m_multiplayerManager.isInNetworkRace;
		if (!m_multiplayerManager.isInNetworkRace)
		{
			visibleCups.value = true;
			this.raceMode.value = 0;
			FillLocalRaceInfo();
			return;
		}
		visibleCups.value = false;
		switch (m_multiplayerManager.currentState)
		{
		// Any other multiplayer state only hides the cups and leaves raceMode, track, car and
		// names as they were.
		default:
			return;
		case MultiplayerManager.EMultiplayerState.TrainingRace:
			this.raceMode.value = 1;
			FillNetworkRaceInfo();
			return;
		case MultiplayerManager.EMultiplayerState.QualificationRace:
			this.raceMode.value = 2;
			FillNetworkRaceInfo();
			return;
		case MultiplayerManager.EMultiplayerState.BattleRace:
		case MultiplayerManager.EMultiplayerState.Replay:
			this.raceMode.value = 3;
			FillNetworkRaceInfo();
			return;
		// A top replay takes both sides' cars, the track and the league from the replay record
		// instead of the live session.
		case MultiplayerManager.EMultiplayerState.TopReplay:
			this.raceMode.value = 3;
			FillNetworkRaceInfo(m_multiplayerManager.GetCurrentTopReplay());
			return;
		}
	}

	private void FillNetworkRaceInfo(TopReplay topReplay)
	{
		// A missing replay is logged, and the live session data is used instead.
		if (topReplay == null)
		{
			Debug.LogError("UILoadingScreenContext::FillNetworkRaceInfo(): topReplay is null.");
			FillNetworkRaceInfo();
			return;
		}
		int carId = topReplay.userData.carId;
		int profileId = topReplay.userData.profileId;
		string trackScene = topReplay.mapInfo.mapName;
		// The replay stores a scene name, so the track record is found by matching the scene
		// rather than by id.
		Track byId = m_model.QueryAll<Track>().Find((Track t) => t.scene == trackScene);
		FillTrackInfo(byId.id);
		FillCarInfo(carId, profileId, carName, profileName);
		int carId2 = topReplay.oppData.carId;
		int profileId2 = topReplay.oppData.profileId;
		FillCarInfo(carId2, profileId2, defenderCarName, defenderProfileName);
		// League id 0 stands for the best-of-all table.
		if (topReplay.leagueId == 0)
		{
			leagueName.value = LocalizationKeys.multiplayer_top_best.Localized();
		}
		else
		{
			// Reverses the numbering: league id 1 is shown as league 5 and league id 5 as league
			// 1.
			string key = (5 - topReplay.leagueId + 1).ToString();
			leagueName.value = LocalizationKeys.league_caps.Localized() + " " + LocalizationKeys.mp_league_.AddLocalized(key);
		}
		attackerName.value = topReplay.userName;
		// A missing rating shows the localized no-rating text instead of a number.
		attackerRating.value = (topReplay.userElo.HasValue ? topReplay.userElo.Value.ToString() : LocalizationKeys.mp_no_rating.Localized());
		defenderName.value = topReplay.oppName;
		defenderRating.value = (topReplay.oppElo.HasValue ? topReplay.oppElo.Value.ToString() : LocalizationKeys.mp_no_rating.Localized());
	}

	private void FillNetworkRaceInfo()
	{
		// The player's own car is the last one used, together with the setup profile saved for it.
		int num = m_prefs.globals.lastCarId;
		int profileIdForCar = m_prefs.carSettings.GetProfileIdForCar(num);
		string trackScene = m_multiplayerManager.currentLeague.clientSettings.mapName;
		Track byId = m_model.QueryAll<Track>().Find((Track t) => t.scene == trackScene);
		FillTrackInfo(byId.id);
		FillCarInfo(num, profileIdForCar, carName, profileName);
		MultiplayerGhost opponentGhost = m_multiplayerManager.GetOpponentGhost();
		// Without an opponent ghost, the defender car and profile keep their previous text.
		if (opponentGhost != null)
		{
			int carId = opponentGhost.settings.carId;
			int profileId = opponentGhost.settings.profileId;
			FillCarInfo(carId, profileId, defenderCarName, defenderProfileName);
		}
		leagueName.value = LocalizationKeys.league_caps.Localized() + " " + LocalizationService.Localize(m_multiplayerManager.currentLeague.name);
		User currentUser = m_multiplayerManager.currentUser;
		attackerName.value = currentUser.nickname;
		attackerRating.value = (currentUser.elo.HasValue ? currentUser.elo.Value.ToString() : LocalizationKeys.mp_no_rating.Localized());
		Opponent currentOpponent = m_multiplayerManager.currentOpponent;
		if (currentOpponent != null)
		{
			defenderName.value = currentOpponent.nickname;
			defenderRating.value = currentOpponent.elo.ToString();
		}
	}

	private void FillLocalRaceInfo()
	{
		int lastCarId = m_prefs.globals.lastCarId;
		int profileIdForCar = m_prefs.carSettings.GetProfileIdForCar(lastCarId);
		int lastTrackId = m_prefs.globals.lastTrackId;
		RaceMode raceMode = RaceMode.Drift;
		LoadRaceState loadRaceState = States.State<LoadRaceState>();
		// The mode of the race being loaded wins; without a LoadRaceState the last mode played on
		// the last track is used, so the Drift default above is always replaced.
		raceMode = ((loadRaceState != null) ? loadRaceState.currentRaceMode : m_prefs.stats.GetLastRaceModeForTrack(lastTrackId));
		modeType.value = (int)raceMode;
		modeName.value = UIUtils.GetRaceModeLocalizedName(raceMode);
		// Cups are shown only for modes with cup targets: dyno, freeride, network freeride, XDS
		// and the Halloween event are excluded.
		visibleCups.value = raceMode != RaceMode.Dyno && raceMode != RaceMode.Freeride && raceMode != RaceMode.NetworkFreeride && raceMode != RaceMode.XDS && raceMode != RaceMode.HalloweenEvent;
		visibleXDS.value = raceMode == RaceMode.XDS;
		// Dyno has no track, so only the dyno caption and icon are filled, with no car, result or
		// cups.
		if (raceMode == RaceMode.Dyno)
		{
			this.raceMode.value = 4;
			FillDynoInfo();
			return;
		}
		// Runs before the result switch because for XDS it writes yourResult itself, and the XDS
		// case below leaves that value in place.
		FillTrackInfo(lastTrackId);
		RaceResult raceResult = UIUtils.GetRaceResult(lastTrackId, raceMode);
		switch (raceMode)
		{
		case RaceMode.Drift:
			yourResult.value = UIUtils.MakeViewBestDriftPoints(lastTrackId);
			break;
		case RaceMode.TimeAttack:
			// A missing race result passes null to the formatter.
			yourResult.value = UIUtils.TimeToMSMString(raceResult?.GetBestLapTime());
			break;
		case RaceMode.XDS:
			break;
		default:
			yourResult.value = "";
			break;
		}
		FillCarInfo(lastCarId, profileIdForCar, carName, profileName);
		FillCupsInfo(lastCarId, profileIdForCar, lastTrackId, raceMode);
	}

	private void FillTrackInfo(int trackId)
	{
		Track byId = m_model.GetById<Track>(trackId);
		trackName.value = LocalizationService.Localize(byId.name).ToUpper();
		m_trackIconName = byId.largeIcon;
		// Only the exact configuration string "Reversed" counts as reverse.
		isReverse.value = byId.configuration == "Reversed";
		if (!minimapNode)
		{
			return;
		}
		LoadRaceState loadRaceState = States.State<LoadRaceState>();
		// The minimap's parent is shown only when the loading race state carries a track layout.
		minimapNode.transform.parent.gameObject.SetActive(loadRaceState != null && loadRaceState.currentTrackLayout != null);
		if (loadRaceState != null && !(loadRaceState.currentTrackLayout == null))
		{
			TrackLayoutController.instance.SetDataRAW(loadRaceState.currentTrackLayout, autoDrawing: true);
			TrackLayoutController.instance.BindPreview(minimapNode.transform);
			if (loadRaceState.currentRaceMode == RaceMode.XDS)
			{
				// XDS best results are stored per encoded meta configuration and track scene, so
				// the key is rebuilt from the last meta config.
				string arg = m_prefs.globals.lastMetaConfig.EncodeName(loadRaceState.currentRaceMode, byId.scene);
				yourResult.value = DriftControllerXDS.ConvertScoresToResultString(m_prefs.stats.GetXDSBestResult(arg));
			}
		}
	}

	public void HideAndDestroy()
	{
		// Destroys at once, unlike OnDeactivate, which waits two frames and unloads the texture
		// first.
		Hide();
		Object.Destroy(base.gameObject);
	}

	private void FillDynoInfo()
	{
		trackName.value = LocalizationKeys.car_profile_dyno_state_caption.Localized();
		m_trackIconName = "DynoState";
		if ((bool)minimapNode)
		{
			minimapNode.transform.parent.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Writes names into whichever properties it is given, so the same method fills both the
	/// player's side and the defender's side.
	/// </summary>
	private void FillCarInfo(int carId, int profileId, Property<string> outNameProperty, Property<string> outProfileProperty)
	{
		PlayerCar byId = m_model.GetById<PlayerCar>(carId);
		// A missing car or profile is logged and leaves its name property unchanged.
		if (byId != null)
		{
			outNameProperty.value = byId.name.ToUpper();
		}
		else
		{
			Debug.LogError("UILoadingScreenContext::FillCarInfo(): carId not found.");
		}
		PlayerCarProfile byId2 = m_model.GetById<PlayerCarProfile>(profileId);
		if (byId2 != null)
		{
			outProfileProperty.value = byId2.name.ToUpper();
			// setupIcon is shared by both sides, so when this runs twice the later profile decides
			// it; a missing profile clears it. Example: a profile named "Grip" gives "ico_grip".
			setupIcon.value = "ico_" + byId2.name.ToLower();
		}
		else
		{
			setupIcon.value = string.Empty;
			Debug.LogError("UILoadingScreenContext::FillCarInfo(): profile not found.");
		}
	}

	private void FillCupsInfo(int carId, int profileId, int trackId, RaceMode mode)
	{
		// The title reads drift points for Drift and time for every other mode.
		pointsTitle.value = ((mode == RaceMode.Drift) ? LocalizationKeys.drift_points : LocalizationKeys.Time).Localized();
		RaceResultNorm norms = m_model.GetNorms(carId, profileId, trackId, mode);
		if (norms != null)
		{
			cup1Data.value = UIUtils.GetCupNormAsString(norms, UIUtils.ECup.First);
			cup1Cost.value = UIUtils.MoneyToString(UIUtils.GetCupNormAward(norms, UIUtils.ECup.First));
			cup2Data.value = UIUtils.GetCupNormAsString(norms, UIUtils.ECup.Second);
			cup2Cost.value = UIUtils.MoneyToString(UIUtils.GetCupNormAward(norms, UIUtils.ECup.Second));
			cup3Data.value = UIUtils.GetCupNormAsString(norms, UIUtils.ECup.Third);
			cup3Cost.value = UIUtils.MoneyToString(UIUtils.GetCupNormAward(norms, UIUtils.ECup.Third));
			return;
		}
		// Without norms, every cup shows a placeholder target and "---" as its reward.
		cup1Data.value = GetCupDimmyNormAsString(mode);
		cup1Cost.value = "---";
		cup2Data.value = GetCupDimmyNormAsString(mode);
		cup2Cost.value = "---";
		cup3Data.value = GetCupDimmyNormAsString(mode);
		cup3Cost.value = "---";
	}

	private string GetHintName()
	{
		// Reads the saved index and stores the next one, wrapping at m_maxHintNumber. With 20,
		// index 7 stores 8, index 20 stores 1, and a saved 0 stores 1.
		m_hintIndex = m_prefs.globals.lastHintId;
		m_prefs.globals.lastHintId = m_hintIndex % m_maxHintNumber + 1;
		// The hint key is found by reflection on a public static field named HintText plus the
		// index; if no such field exists, an empty key is localized instead.
		FieldInfo field = typeof(LocalizationKeys).GetField("HintText" + m_hintIndex, BindingFlags.Static | BindingFlags.Public);
		return LocalizationService.Localize((field != null) ? ((LocalizationKeys.Key)field.GetValue(null)).KeyValue : "");
	}

	private IEnumerator SelfDestroy()
	{
		// Waits two frames before unloading the track texture and destroying the object.
		yield return null;
		yield return null;
		if (trackIcon.value != null)
		{
			UIUtils.UnloadTexProp(trackIcon);
		}
		Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// waitAction is polled once per frame until it returns true; null means no wait.
	/// </summary>
	public void SetLoadedAndShowContinuePlay(Func<bool> waitAction)
	{
		StartCoroutine(WaitAndContinuePlay(waitAction));
	}

	private IEnumerator WaitAndContinuePlay(Func<bool> waitAction)
	{
		if (waitAction != null)
		{
			while (!waitAction())
			{
				yield return null;
			}
		}
		// With autoContinue, the continue event fires directly and loaded stays false. Otherwise
		// loaded becomes true, and the player's continue or cancel fires the event.
		if (autoContinue)
		{
			ContinueClickEvent.Call();
		}
		else
		{
			loaded.value = true;
		}
	}

	public void LoadResources()
	{
		if (trackIcon.value != null)
		{
			UIUtils.UnloadTexProp(trackIcon);
		}
		// The icon name is appended to a fixed resource folder; FillDynoInfo uses the same path
		// with a fixed name.
		trackIcon.value = UIUtils.LoadUITexture("NewUI/Sprites/Icons/Tracks/TrackPreviewFullHD/" + m_trackIconName);
	}

	public void UnloadResources()
	{
	}
}
