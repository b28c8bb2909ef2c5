/*
 * Drives the main menu screen: it exposes bindable properties for the view, switches between four
 * pages (singleplayer, multiplayer, settings, subscription) through the top panel's switcher, and
 * remembers the last page and the last chosen entry on the singleplayer and multiplayer pages. On
 * activation it resolves dependencies, shows the garage car and requests season and league data
 * through callbacks. It then asks the switcher to select the saved page and restores the saved
 * entry indices from GameConsole integer settings. Deactivation or a confirmed exit writes those
 * values back. Update reapplies the entry selection once after each page change, because
 * OnChangeCategory clears initializedSelection, and it refreshes the season countdown and the
 * event timer every frame.
 */
using System;
using PelvaLix.Gameplay.RatingSystem;
using DB;
using DB.Meta;
using JetBrains.Annotations;
using LocalCaching.Manager;
using LocalCaching.Model;
using Binding;
using Binding.Base;
using DI;
using PrefsModels;
using UnityEngine;
using UnityEngine.UI;
using SyncMultiplayer;

public class UIMainMenuContext : BaseBindingBehaviourTarget
{
	/// <summary>
	/// Page indices: 0 is the singleplayer page and 1 the multiplayer page. Settings (2) and
	/// subscription (3) appear only as bare numbers elsewhere.
	/// </summary>
	public enum EStateType
	{
		Default = 0,
		CarLocked = 1
	}
	/// <summary>
	/// SaveSelection stores the page index only when it is below this value, so on page 3 the
	/// previously stored page is kept.
	/// </summary>
	private const int MAX_CATEGORIES = 3;
	/// <summary>
	/// Keys for GameConsole.Int entries that keep the last page and the last selected entry index
	/// on the singleplayer and multiplayer pages between menu visits.
	/// </summary>
	private const string CATEGORY_PARAM = "#mainmenu_category";
	private const string TICKET_SINGLEPLAYER_PARAM = "#mainmenu_singleplayer_ticket";
	private const string TICKET_MULTIPLAYER_PARAM = "#mainmenu_multiplayer_ticket";
	private RatingSeasonState m_seasonState;
	/// <summary>
	/// Current page index, 0 to 3. UpdateValues resets it to 0 on every activation, and
	/// OnChangeCategory, subscribed in OnActivate, clears initializedSelection.
	/// </summary>
	public readonly Property<int> indexCategory = new IntProperty(0);
	public readonly Property<string> matchmakingState = new StringProperty();
	public readonly Property<bool> visibleMatchmakingStatus = new BoolProperty();
	public readonly BoolProperty standaloneBuild = new BoolProperty();
	/// <summary>
	/// Stays "N/A" until league data finds the player's sub-league.
	/// </summary>
	public readonly Property<string> ratingPosition = new StringProperty("N/A");
	public readonly Property<Sprite> rankSprite = new SpriteProperty(null);
	public readonly Property<string> matchmakingInfo = new StringProperty();
	public readonly Property<int> transmissionIndex = new IntProperty();
	public readonly Property<string> transmissionName = new StringProperty("ALL");
	public readonly Property<string> carLevel = new StringProperty();
	public readonly Property<string> carName = new StringProperty();
	public readonly Property<string> carProfileName = new StringProperty();

	/// <summary>
	/// False means the next Update must reapply the remembered entry for the current page.
	/// </summary>
	private bool initializedSelection;

	[SerializeField]
	private Transform m_singleplayerContainer;
	[SerializeField]
	protected Transform m_multiplayerStandaloneContainer;
	[SerializeField]
	protected Transform m_multiplayerConsoleContainer;
	[SerializeField]
	protected Transform m_settingsStandaloneContainer;
	[SerializeField]
	private Transform m_settingsConsoleContainer;

	/// <summary>
	/// Navigable entries collected once in Awake from each page container. The ticket fields store
	/// positions in these arrays.
	/// </summary>
	private ElementNavigate[] m_singleplayerNavigates;
	private ElementNavigate[] m_multiplayerNavigates;
	private ElementNavigate[] m_settingsNavigates;

	/// <summary>
	/// Last chosen entry index per page. It is -1 when CheckElementSelection did not find the
	/// selection, and it is clamped to 0..3 when read back from storage.
	/// </summary>
	private int m_lastSingleplayerTicket;
	private int m_lastMultiplayerTicket;

	[NonSerialized]
	public UISettingsButtonsPanelContext settingsBtnsPanel;

	[Dependency]
	private GamePrefs m_prefs;
	[CanBeNull]
	[Dependency]
	private BaseModel m_baseModel;
	[CanBeNull]
	[Dependency]
	private PlayerCarFactory m_playerCarFactory;

	[ContextDependency]
	private GarageCar3dViewContext m_garageContext;

	MainMenuCamera m_menuCamera;

	/// <summary>
	/// Seconds left in the current season phase. It is -1 until season info arrives and is then
	/// counted down by unscaled frame time.
	/// </summary>
	float m_timeUntilNextState = -1f;
	/// <summary>
	/// Last shown time span and season state. matchmakingInfo is rewritten only when a displayed
	/// field or the state differs from these.
	/// </summary>
	TimeSpan m_cachedPrevTimeSpan;
	RatingSeasonState m_cachedLastSeasonState;

	public readonly Property<string> eventsTimer = new StringProperty();
	public readonly Property<bool> eventsLocked = new BoolProperty();

	public SoundSample soundSwitchPages = SoundSample.SwitchPages;

	/// <summary>
	/// Keeps the injector lookup for the camera in Update to a single attempt.
	/// </summary>
	private bool initializedMainCamera = false;

	/// <summary>
	/// Gathers the navigable elements before activation; RestoreTickets indexes into these arrays.
	/// </summary>
	private void Awake()
    {
		if (m_singleplayerContainer != null)
		{
			m_singleplayerNavigates = m_singleplayerContainer.GetComponentsInChildren <ElementNavigate>();
        }

		// A stored page above 1 becomes 0, so a saved settings page (2) is replaced by
		// singleplayer before RestoreSelection reads it.
		if (GameConsole.Int[CATEGORY_PARAM] > 1)
			GameConsole.Int[CATEGORY_PARAM] = 0;

        {
			Transform multiplayerContainer = null;
			Transform settingsContainer = null;

			// The standalone path runs without a condition: standaloneBuild becomes true and the
			// standalone multiplayer and settings containers supply the arrays.
			standaloneBuild.value = true;
			multiplayerContainer = m_multiplayerStandaloneContainer;
			settingsContainer = m_settingsStandaloneContainer;

			if (multiplayerContainer != null)
			{
				m_multiplayerNavigates = multiplayerContainer.GetComponentsInChildren <ElementNavigate>();
			}

			if (settingsContainer != null)
			{
				m_settingsNavigates = settingsContainer.GetComponentsInChildren <ElementNavigate>();
			}
		}
	}

    protected override void OnActivate()
    {
	    base.OnActivate();

	    if (m_menuCamera == null)
		    m_menuCamera = FindObjectOfType<MainMenuCamera>();

        // Runs first so the page is reset to 0 and a missing garage context or prefs is resolved
        // before the calls below use them.
        UpdateValues();
		
		// reinit true leaves the current matchmakingState text in place instead of showing the
		// loading message while the request runs.
		UpdateSeasonInfo(true);
        
        m_garageContext.Set3DModelVisible(true);
        m_garageContext.SelectCarById(m_prefs.globals.lastCarId);
		
		// Removing before adding keeps a single subscription across repeated activations; the same
		// holds for onTopContextChanged below.
		indexCategory.OnValueChanged -= OnChangeCategory;
		indexCategory.OnValueChanged += OnChangeCategory;

		if (owner.IsActive<UIBackgroundContext>())
		{
			owner.Hide<UIBackgroundContext>();
		}

		UpdateTopAndBottomPanels();

		if (m_menuCamera != null)
			m_menuCamera.StartCamera();

		// Must follow UpdateTopAndBottomPanels, which selects switcher entry 2. The saved page
		// selected here then replaces it.
		RestoreSelection();

		owner.onTopContextChanged -= CheckTopContext;
        owner.onTopContextChanged += CheckTopContext;
		
		// Saves are locked on deactivate and on confirmed exit, and unlocked here once the menu is
		// active again.
		BasePrefsModel.LockSaves(false);
    }

    protected override void OnDeactivate()
    {
		// Locks prefs saves, then persists the page and entry indices through GameConsole.Save.
		BasePrefsModel.LockSaves();
		SaveSelection();

        if (m_menuCamera != null)
        {
	        m_menuCamera.StopCamera();
        }

		base.OnDeactivate();
    }

	private void Update()
	{
		// Fallback for when FindObjectOfType found no camera during activation. The camera is
		// resolved from the injector only once and enabled if found.
		if (m_menuCamera == null && !initializedMainCamera)
		{
			initializedMainCamera = true;
			if (m_menuCamera == null)
			{
				m_menuCamera = DependencyInjector.Resolve<MainMenuCamera>();
				if (m_menuCamera != null)
					m_menuCamera.enabled = true;
			}
		}

		// Applied on the next Update after a page change, once indexCategory already holds the new
		// page.
		if (!initializedSelection)
        {
            RestoreTickets();
            initializedSelection = true;
        }

		UpdateSeasonTimer();
		UpdateEventsTimer();
    }

	void UpdateTopAndBottomPanels()
	{
		ShowTopPanel(ETopPanelState.Actions, null,
			new HeaderActionData { text = LocalizationKeys.screen_title_singleplayer.Localized().ToUpper(), action = OnSwitchToSingleplayer },
			new HeaderActionData { text = LocalizationKeys.screen_title_multiplayer.Localized().ToUpper(), action = OnSwitchToMultiplayer },
			new HeaderActionData { text = LocalizationKeys.screen_title_settings.Localized().ToUpper(), action = OnSwitchToSettings },
			new HeaderActionData { text = LocalizationKeys.subscription_title.Localized().ToUpper(), action = OnSwitchToSubscription });

        // Selects switcher entry 2 each time the panels are rebuilt.
        m_topPanelContext.switcherActions.SelectionAction(2);
        UpdateBottomPanel();
    }

	public void UpdateBottomPanel()
	{
		// Both variants offer select; only the first adds the exit hint bound to Exit.
		if (!IsExitDisabled())
			ShowBottomPanel(
				new ActionHintData { hint = LocalizationKeys.nav_hint_exit.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = Exit },
				new ActionHintData { hint = LocalizationKeys.nav_hint_select.Localized(), type = GameInput.ActionType.NavSelectBtnA, action = SubmitInput }
			);
		else                                                                      
			ShowBottomPanel(
				new ActionHintData { hint = LocalizationKeys.nav_hint_select.Localized(), type = GameInput.ActionType.NavSelectBtnA, action = SubmitInput }
			);
	}

	void CheckTopContext(BaseContext prevContext)
	{
        // When this menu returns to the top while on settings, the settings button panel is
        // registered again and both panels are rebuilt.
        if (owner.topContext == this && indexCategory.value == 2 && settingsBtnsPanel != null)
        {
            settingsBtnsPanel.RegisterPanel();
            UpdateTopAndBottomPanels();
        }
    }

	public static bool IsExitDisabled()
    {
	    return false;
    }

	void UpdateValues()
	{
		if (m_prefs == null)
			m_prefs = DependencyInjector.Resolve<GamePrefs>();

		indexCategory.value = (int)EStateType.Default;

        if (m_garageContext == null)
            m_garageContext = DependencyInjector.Resolve<GarageCar3dViewContext>();

		if (m_playerCarFactory == null)
			m_playerCarFactory = DependencyInjector.Resolve<PlayerCarFactory>();
	}

	/// <summary>
	/// Example: on page 3 with tickets 2 and -1, the stored page is left unchanged and 2 and -1 are
	/// written. RestoreSelection later clamps -1 to 0.
	/// </summary>
	void SaveSelection()
	{
		if (indexCategory.value < MAX_CATEGORIES)
			GameConsole.Int[CATEGORY_PARAM] = indexCategory.value;

		GameConsole.Int[TICKET_SINGLEPLAYER_PARAM] = m_lastSingleplayerTicket;
		GameConsole.Int[TICKET_MULTIPLAYER_PARAM] = m_lastMultiplayerTicket;
		GameConsole.Save();
	}

	void RestoreSelection()
	{
		int lastCategory = GameConsole.Int[CATEGORY_PARAM];

		// Clamps the stored page to 0..2, so corrupt or out-of-range values fall back to a valid
		// page.
		lastCategory = Mathf.Clamp(lastCategory, 0, 2);

		m_topPanelContext.switcherActions.SelectionAction(lastCategory);

		m_lastSingleplayerTicket = GameConsole.Int[TICKET_SINGLEPLAYER_PARAM];
		m_lastSingleplayerTicket = Mathf.Clamp(m_lastSingleplayerTicket, 0, 3);

		m_lastMultiplayerTicket = GameConsole.Int[TICKET_MULTIPLAYER_PARAM];
		m_lastMultiplayerTicket = Mathf.Clamp(m_lastMultiplayerTicket, 0, 3);

		RestoreTickets();
	}

    /// <summary>
    /// Deselects whatever is currently selected and selects the remembered entry for the current
    /// page. Settings always selects its first entry, and page 3 adds the subscription context
    /// instead.
    /// </summary>
    private void RestoreTickets()
    {
        switch (indexCategory.value)
        {
            case (int)EStateType.Default:
                if (m_singleplayerNavigates.Length > 0)
                {
                    if (selectedItem != null)
                    {
                        selectedNavigate.Deselect();
                    }
                    // Bounds check: a ticket of 3 with only three entries deselects and then
                    // selects nothing.
                    if (m_lastSingleplayerTicket >= 0 && m_lastSingleplayerTicket < m_singleplayerNavigates.Length)
                    {
                        m_singleplayerNavigates[m_lastSingleplayerTicket].Select();
                    }
                }
                else
                {
                    GameLog.Print(AlertLevel.Error, "MainMenu", "Array of singleplayer navigate elements is empty");
                }
                return;

            case (int)EStateType.CarLocked:
                if (m_multiplayerNavigates.Length > 0)
                {
                    if (selectedItem != null)
                    {
						selectedNavigate.Deselect();
                    }
                    if (m_lastMultiplayerTicket >= 0 && m_lastMultiplayerTicket < m_multiplayerNavigates.Length)
                    {
						m_multiplayerNavigates[m_lastMultiplayerTicket].Select();
                    }
                }
                else
                {
                    GameLog.Print(AlertLevel.Error, "MainMenu", "Array of multiplayer navigate elements is empty");
                }
                return;

            case 2:
                // The settings panel is looked up among child components on the first visit and
                // given this context as its owner.
                if (settingsBtnsPanel == null)
                {
                    settingsBtnsPanel = GetComponentInChildren<UISettingsButtonsPanelContext>();
                    if (settingsBtnsPanel != null)
                    {
                        settingsBtnsPanel.SetOwner(this);
                    }
                }
                if (m_settingsNavigates.Length > 0)
                {
                    if (selectedItem != null)
                    {
						selectedNavigate.Deselect();
                    }
                    m_settingsNavigates[0].Select();
                }
                return;
            case 3:
                owner.Add<UISubscriptionContext>();
                break; 
        }
    }

	/// <summary>
	/// Linear search for the selection's position. Returns -1 when the array is null or empty or
	/// the element is not in it.
	/// </summary>
	int CheckElementSelection(ref ElementNavigate[] navigates, ElementNavigate selection)
	{
		if (navigates != null && navigates.Length > 0)
		{
			for (int index = 0; index < navigates.Length; index++)
			{
				if (navigates[index] == selection)
				{
					return index;
				}
			}
		}

		return -1;
	}

	void OnChangeCategory()
	{
		initializedSelection = false;
	}

	/// <summary>
	/// Handles the side effects of leaving the old page and entering the new one before storing the
	/// index. Leaving 3 hides an active subscription context, entering 2 registers the settings
	/// panel and leaving 2 unregisters it.
	/// </summary>
	void SwitchPageTo(int index)
	{
        if (indexCategory.value == 3 && index != 3)
        {
            UISubscriptionContext subscription = owner.Get<UISubscriptionContext>();
            if (subscription && subscription.isActive)
            {
                subscription.Hide();
            }
        }
        if (settingsBtnsPanel != null)
        {
            if (indexCategory.value != 2 &&
                index == 2)
            {
                settingsBtnsPanel.RegisterPanel();
            }
            else if (indexCategory.value == 2 &&
                     index != 2)
            {
                settingsBtnsPanel.UnregisterPanel();
            }
        }

        if(UICommon.chat != null)
        {
            // Chat is shown only on pages 0 and 1.
            UICommon.chat.SetVisible(index < 2);
        }

        // A change fires OnChangeCategory, so the next Update restores the entry selection for the
        // new page.
        indexCategory.value = index;

		SoundController.Play2DSound(soundSwitchPages, 1, 1, false);
	}

	public void OnSwitchToSingleplayer()
	{
		SwitchPageTo((int)EStateType.Default);
	}

	public void OnSwitchToMultiplayer()
	{
		SwitchPageTo((int)EStateType.CarLocked);
	}

	public void OnSwitchToSettings()
	{
		SwitchPageTo(2);
	}

	public void OnSwitchToSubscription()
	{
		// Without internet, a message is shown for 3 seconds and the page stays as it is.
		if (WebConfigManager.status == WebConfigManager.EStatus.HaveNoInternet)
		{
			GUICommonGodVoice.ShowText(LocalizationKeys.no_server_connection.Localized(), 3.0f);
			return;
		}

		SwitchPageTo(3);
	}

	/// <summary>
	/// When navigation hits an edge, right and left move the top panel to the next or previous
	/// page.
	/// </summary>
	protected override void OnFailedMoveSelection(NavigateDirection direction)
    {
		if (m_topPanelContext != null && m_topPanelContext.isActiveAndEnabled)
		{
			if (direction == NavigateDirection.Right)
			{
				m_topPanelContext.OnSwitchNextPage();
			}
			if (direction == NavigateDirection.Left)
			{
				m_topPanelContext.OnSwitchPrevPage();
			}
		}
	}

	public void OnFailedMoveByNavigation(NavigateDirection direction)
	{
		OnFailedMoveSelection(direction);
	}

	public void GoToGarage(bool multiplayer)
	{
		HideTopPanel();
		HideBottomPanel();

		if (multiplayer)
		{
			// The selection is recorded against the array of the requested page before hiding, so
			// returning to the menu can restore it.
			m_lastMultiplayerTicket = CheckElementSelection(ref m_multiplayerNavigates, selectedNavigate);
		}
		else
		{
			m_lastSingleplayerTicket = CheckElementSelection(ref m_singleplayerNavigates, selectedNavigate);
		}
		Hide();

		owner.Push<UIGarageContext>();
    }

	public void GoToDriftRaces()
	{
		// Entries are ignored while GameManager's raceDisabledByPhysExplo_Time is later than the
		// current unscaled time. The other race entries below use the same guard.
		if (GameManager.raceDisabledByPhysExplo_Time > Time.unscaledTime)
			return;

		m_lastSingleplayerTicket = CheckElementSelection(ref m_singleplayerNavigates, selectedNavigate);

		owner.HideStackAndPush<UISelectorTrackContext>().SetRaceMode(RaceMode.Drift);
	}

	public void GoToTimeAttack()
	{
		if (GameManager.raceDisabledByPhysExplo_Time > Time.unscaledTime)
			return;

		m_lastSingleplayerTicket = CheckElementSelection(ref m_singleplayerNavigates, selectedNavigate);

		owner.HideStackAndPush<UISelectorTrackContext>().SetRaceMode(RaceMode.TimeAttack);
	}

	public void GoToTraining()
	{
		if (GameManager.raceDisabledByPhysExplo_Time > Time.unscaledTime)
			return;

		m_lastSingleplayerTicket = CheckElementSelection(ref m_singleplayerNavigates, selectedNavigate);

		owner.HideStackAndPush<UISelectorTrackContext>().SetRaceMode(RaceMode.Freeride);
	}

	public void GoToHalloweenEvent()
	{
		// Also blocked while eventsLocked is set; UpdateEventsTimer refreshes that flag every
		// frame.
		if (GameManager.raceDisabledByPhysExplo_Time > Time.unscaledTime || eventsLocked.value)
			return;

		m_lastSingleplayerTicket = CheckElementSelection(ref m_singleplayerNavigates, selectedNavigate);

		owner.HideStackAndPush<UISelectorTrackContext>().SetRaceMode(RaceMode.HalloweenEvent);
	}

	public void GoToXDS()
	{
		if (GameManager.raceDisabledByPhysExplo_Time > Time.unscaledTime)
			return;

		m_lastSingleplayerTicket = CheckElementSelection(ref m_singleplayerNavigates, selectedNavigate);

		owner.HideStackAndPush<UISelectorTrackContext>().SetRaceMode(RaceMode.XDS);
	}

	public void GoToMatchmaking()
	{
		// Only shows a 10-second unavailable message; no page or context changes.
		GUICommonGodVoice.ShowText(LocalizationKeys.matchmaking_unavailable.Localized(), 10.0f);
	}

	public void GoToRoomsList()
	{
		ApprovedGoToRoomsList();
	}

	void ApprovedGoToRoomsList()
	{
		if (GameManager.raceDisabledByPhysExplo_Time > Time.unscaledTime)
			return;

		m_lastMultiplayerTicket = CheckElementSelection(ref m_multiplayerNavigates, selectedNavigate);

		// Hides the background before NetworkController takes the owner to enter multiplayer.
		owner.Hide<UIBackgroundContext>();
		NetworkController.TryEnterToMultiplayer(owner, true);
	}

	public void GoToLeaderboard()
	{
		m_lastMultiplayerTicket = CheckElementSelection(ref m_multiplayerNavigates, selectedNavigate);

		HideTopPanel();
		HideBottomPanel();

		owner.HideStackAndPush<UIRatingTableContext>();
    }

	public void GoToDiscord()
	{
		// Cancel does nothing; confirming opens an external link through Application.OpenURL.
		UIMessageBox.ShowQuestion(LocalizationKeys.prevention_discord_message.Localized(), () => { }, LocalizationKeys.Cancel.Localized(),
			() => Application.OpenURL("https://discord.gg/example"), LocalizationKeys.Yes.Localized());
	}

	public void SubmitInput()
	{
		NavigationInputModule.instance.Submit();
	}

	public void Exit()
	{
		if (IsExitDisabled())
			return;

		// Cancel registers the settings panel again when on page 2. Confirming repeats the
		// deactivation steps (lock saves, persist, stop camera) and then quits through
		// KeepAliveManager.
		UIMessageBox.ShowQuestion(LocalizationKeys.exit_question.Localized(), () =>
		{
			if (indexCategory.value == 2 && settingsBtnsPanel != null)
			{
				settingsBtnsPanel.RegisterPanel();
			}
		}, LocalizationKeys.Cancel.Localized(), () =>
		{
			BasePrefsModel.LockSaves();
			SaveSelection();

			if (m_menuCamera != null)
			{
				m_menuCamera.StopCamera();
			}
			
            KeepAliveManager.Quit();
        }, LocalizationKeys.Exit.Localized());
	}

	[CanBeNull]
	CarProfileProxy GetCarProfile(int carId, PlayerCarFactory carFactory)
	{
		if (m_baseModel == null)
			m_baseModel = DependencyInjector.Resolve<BaseModel>();

		var profileId = m_prefs.carSettings.GetProfileIdForCar(carId);
		var lastSelectedProfile = m_baseModel.GetById<PlayerCarProfile>(profileId);

		if (lastSelectedProfile != null)
		{
			var carProfiles = CarProfileCacheManager.GetProfileList(m_baseModel, carFactory, carId);
			foreach (var p in carProfiles)
			{
				if (p.id == lastSelectedProfile.id)
				{
					return p;
				}
			}
		}

		return null;
	}

    void UpdateSeasonInfo(bool reinit = false)
    {
	    if (!standaloneBuild.value)
		    return;

	    if(!reinit)
			matchmakingState.value = LocalizationKeys.rating_challenge_loading.Localized();

        // Exceptions thrown inside the callbacks are caught here only if the callbacks run before
        // GetLeaguesInfo returns.
        try
        {
            GlobalRating.Instance.GetLeaguesInfo(delegate(RestLeaguesInfo s)
            {
                // With no leagues, or with the first league having no sub-leagues, nothing is
                // updated and the state text keeps its previous value.
                if (s.leagues.Count > 0 && s.leagues[0].subLeagueConfigs.Count > 0)
                {
                    // Both indices stay -1 when the player has no position or no id matches.
                    // ratingPosition is then left unchanged.
                    var leagueIndex = -1;
                    var subLeagueIndex = -1;
					if (s.playerPosition != null)
					{
						for (var i = 0; i < s.leagues.Count; i++)
						{
							if (s.leagues[i].leagueId.Equals(s.playerPosition.leagueId))
							{
								leagueIndex = i;
								break;
							}
						}

                        if (leagueIndex >= 0)
                        {
                            for (var i = 0; i < s.leagues[leagueIndex].subLeagueConfigs.Count; i++)
                            {
                                if (s.leagues[leagueIndex].subLeagueConfigs[i].subLeagueId.Equals(s.playerPosition.subLeagueId))
                                {
                                    subLeagueIndex = i;
                                    break;
                                }
                            }
                        }
					}

                    GlobalRating.Instance.GetShortSeasonInfo(delegate(RestRatingSeasonInfo seasonInfo)
                    {
                        // Only the Simple season type's entry is read. Milliseconds become
                        // seconds, so 90000 ms gives 90 s for UpdateSeasonTimer to count down.
                        var infos = seasonInfo.infosPerType[SeasonTypeExtensions.ToFriendlyString(RatingSeasonType.Simple)];
                        m_timeUntilNextState = infos.millisecondsUntilFinish * 0.001f;
                        m_seasonState = infos.currentPhaseValue;

                        // A player result already held by GlobalRating takes precedence over the
                        // one in the season info.
                        var playerRaceResult = GlobalRating.Instance.playerResult != null ? GlobalRating.Instance.playerResult : infos.playerResult;

                        switch (m_seasonState)
                        {
							case RatingSeasonState.Loading:
								matchmakingState.value = LocalizationKeys.rating_challenge_loading.Localized();
								break;
							case RatingSeasonState.Finished:
							case RatingSeasonState.Finishing:
								matchmakingState.value = LocalizationKeys.rating_challenge_finished.Localized();
								break;
							case RatingSeasonState.Active:
								matchmakingState.value = string.Empty;
								break;
							default:
								matchmakingState.value = LocalizationKeys.rating_challenge_inactive.Localized();
								break;
						}
						
						visibleMatchmakingStatus.value = m_seasonState == RatingSeasonState.Active;
						// In an active season an unqualified player sees the qualification message
						// instead of an empty state.
						if (visibleMatchmakingStatus.value && playerRaceResult != null && !playerRaceResult.qualified)
						{
							matchmakingState.value = LocalizationKeys.rating_challenge_qualifiedraces.Localized();
						}

						if (subLeagueIndex >= 0)
						{
							// Positions arrive zero-based, so position 0 is shown as 1.
							ratingPosition.value = String.Format("{0} {1} / {2}/ {3}", s.playerPosition.positionInSubLeague + 1, LocalizationKeys.rating_position_title.Localized(), GetSubLeagueTitle(subLeagueIndex), GetLeagueTitle(leagueIndex));
						}

						// A negative rating leaves the previous rank sprite in place.
						if (playerRaceResult != null && playerRaceResult.rating >= 0)
						{
							rankSprite.value = GlobalRating.Instance.GetSpriteRank((ulong)playerRaceResult.rating);
						}
					});
                }
            });
        }
        catch (Exception e)
        {
            Debug.LogError($"Get first league info exception: {e.Message}");
        }
    }

    private string GetSubLeagueTitle(int index)
    {
        // Suffixes count down from the index: sub-league index 0 maps to suffix 3 and index 2 to
        // suffix 1. Leagues use 4 minus the index the same way.
        return  LocalizationKeys.globalrating_subleague_.AddLocalized((3 - index).ToString());
    }

    private string GetLeagueTitle(int index)
    {
        return LocalizationKeys.globalrating_league_.AddLocalized((4 - index).ToString());
    }

    void UpdateEventsTimer()
    {
	    // Queries the Halloween event each frame. The timer text changes only when the call
	    // returns true, but eventsLocked takes the out value either way.
	    if (Singleton<GameplayEvents>.instance != null)
	    {
		    TimeSpan cachedTimer;
		    string stringTimer;
		    bool locked;
		    if (Singleton<GameplayEvents>.instance.GetTimeForEndEvent(GameEventCode.Halloween, out cachedTimer, out stringTimer, out locked))
		    {
				eventsTimer.value = stringTimer;
		    }

		    eventsLocked.value = locked;
	    }
    }

	void UpdateSeasonTimer()
	{
		if (!standaloneBuild.value)
			return;

		// Returns while the countdown is below zero and the status is hidden, which covers the
		// time before season info arrives. An active season keeps counting even past zero.
		if ((m_timeUntilNextState < 0f) && !visibleMatchmakingStatus.value)
			return;

		m_timeUntilNextState -= Time.unscaledDeltaTime;
		TimeSpan timerValue = TimeSpan.FromSeconds(m_timeUntilNextState);

		string newTimerValue = string.Empty;

		bool changedValue = false;

		if (m_seasonState == RatingSeasonState.Active || m_seasonState == RatingSeasonState.NoNewRaces)
		{
			// Format depends on the remaining time: days and hours above a day, hours, minutes and
			// seconds above an hour, otherwise minutes and seconds. Example: 93784 s is 1 d 2 h 3
			// min 4 s, shown as 01d:02h, and it is rebuilt only when the hour changes.
			if (timerValue.Days > 0)
			{
				if ((m_cachedPrevTimeSpan.Days != timerValue.Days) ||
					(m_cachedPrevTimeSpan.Hours != timerValue.Hours))
				{
					newTimerValue = String.Format("{0:D2}d:{1:D2}h", timerValue.Days, timerValue.Hours);
					m_cachedPrevTimeSpan = timerValue;
					changedValue = true;
				}
			}
			else if (timerValue.Hours > 0)
			{
				if ((m_cachedPrevTimeSpan.Hours != timerValue.Hours) ||
					(m_cachedPrevTimeSpan.Minutes != timerValue.Minutes) ||
					(m_cachedPrevTimeSpan.Seconds != timerValue.Seconds))
				{
					newTimerValue = String.Format("{0:D2}h:{1:D2}m:{2:D2}s", timerValue.Hours, timerValue.Minutes, timerValue.Seconds);
					m_cachedPrevTimeSpan = timerValue;
					changedValue = true;
				}
			}
			else
			{
				if ((m_cachedPrevTimeSpan.Minutes != timerValue.Minutes) ||
					(m_cachedPrevTimeSpan.Seconds != timerValue.Seconds))
				{
					newTimerValue = String.Format("{0:D2}m:{1:D2}s", timerValue.Minutes, timerValue.Seconds);
					m_cachedPrevTimeSpan = timerValue;
					changedValue = true;
				}
			}
		}

		// Rewritten only when the state or a displayed field changed. States other than Active and
		// NoNewRaces clear the text.
		if (m_cachedLastSeasonState != m_seasonState || changedValue)
		{
			m_cachedLastSeasonState = m_seasonState;

			switch (m_seasonState)
			{
				case RatingSeasonState.Active:
					matchmakingInfo.value = LocalizationKeys.season_info_timer_until_finish_season.LocalizedFormat(newTimerValue);
					break;
				case RatingSeasonState.NoNewRaces:
					matchmakingInfo.value = LocalizationKeys.season_info_timer_until_next_season.LocalizedFormat(newTimerValue);
					break;
				default:
					matchmakingInfo.value = String.Empty;
					break;
			}
		}
	}
}
