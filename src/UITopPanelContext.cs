/*
 * Runs the header bar bound to the UI. It switches between a title mode and an action-switcher
 * mode, shows the player's avatar, money, level, race counts and rating, and drives the
 * connection, age and patch error indicators. On activation it prepares a space-grouped number
 * format and seeds the avatar. It listens for decoded avatars and Steam subscription changes, and
 * runs a first connection check that can show a one-time hint. After that, Update polls GameSync's
 * error flags each frame, refreshes the error bindings only when they change, and then refreshes
 * the cached stats.
 */
using System;
using System.Globalization;
using Binding;
using Binding.Base;
using PelvaLix.Gameplay.ClippingZone;
using PelvaLix.Gameplay.RatingSystem;
using DB.Meta;
using DI;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class UITopPanelContext : BaseBindingBehaviourTarget
{
	/// <summary>
	/// Reports the mode last passed to ShowPanel. Before the first call it holds the enum's default
	/// value.
	/// </summary>
	public ETopPanelState currentState
	{
		get
		{
			return this.m_statePanel;
		}
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		if (this.m_nfi == null)
		{
			// The invariant culture's NumberFormatInfo is read-only, so it is cloned before the
			// separator is changed. With "#,0", the value 1234567 then formats as "1 234 567".
			this.m_nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
			this.m_nfi.NumberGroupSeparator = " ";
		}
		this.avatar.value = GameManager.GetMainPlayerAvatarNotNull();
		// CheckConnection below stores the current flags, so the first Update refreshes the error
		// bindings only if the flags change after activation.
		this.m_lastErrorFlags = 0;
		this.RefreshAvatar();
		this.CheckConnection();
		this.UpdateValues();
		this.UpdateSeasonInfo();
		GameOverlay.SteamOverlay steamOverlay = GameOverlay.Overlay.instance as GameOverlay.SteamOverlay;
		if (steamOverlay != null)
		{
			steamOverlay.steamSubscribtionManager.onChangeStateSubscriptions += this.RefreshSubscriptionState;
			// Applies the current subscription state now rather than waiting for the next event.
			this.RefreshSubscriptionState(steamOverlay.steamSubscribtionManager.hasSubscription);
		}
	}

	protected override void OnDeactivate()
	{
		GameOverlay.SteamOverlay steamOverlay = GameOverlay.Overlay.instance as GameOverlay.SteamOverlay;
		if (steamOverlay != null)
		{
			// Removes the handler added in OnActivate, so the manager no longer calls into this
			// context while it is inactive.
			steamOverlay.steamSubscribtionManager.onChangeStateSubscriptions -= this.RefreshSubscriptionState;
		}
		base.OnDeactivate();
	}

	private void RefreshSubscriptionState(bool hasSubscriptions)
	{
		this.visibleSubscriptionCrown.value = hasSubscriptions;
	}

	private void Update()
	{
		if (this.CheckIsConnectionStateChanged())
		{
			this.UpdateErrorMessage();
		}
		this.UpdateValues();
	}

	/// <summary>
	/// Side-effecting comparison. For example, if the last value is 0 and the current value is 4,
	/// it returns true and stores 4; the next call with 4 returns false. Calling it twice in a row
	/// always yields false the second time.
	/// </summary>
	private bool CheckIsConnectionStateChanged()
	{
		int connectionErrorFlags = GameSync.GetConnectionErrorFlags();
		bool result = connectionErrorFlags != this.m_lastErrorFlags;
		this.m_lastErrorFlags = connectionErrorFlags;
		return result;
	}

	private void UpdateErrorMessage()
	{
		bool flag = !GameSync.isAuthorized;
		// The error icon is on while unauthorized and also while authorization is still running.
		this.syncErrorIco.value = (flag || GameSync.isAuthorizationInProgress);
		if (!GameSync.isAuthorizationInProgress)
		{
			this.syncErrorMPAllowed.value = flag;
			this.showAgeErrorIcon.value = UITopPanelContext.CheckOverlayAgeEligibility();
			this.syncErrorText.value = GameSync.GetCurrentSyncStateMessage();
			// This override comes after the two assignments above, so a pending patch always wins:
			// the multiplayer flag becomes true and the age icon false.
			bool needUpdatePatch = GameOverlay.Overlay.instance.NeedUpdatePatch;
			if (needUpdatePatch)
			{
				this.syncErrorMPAllowed.value = true;
				this.showAgeErrorIcon.value = false;
			}
		}
		else
		{
			this.syncErrorMPAllowed.value = false;
			this.showAgeErrorIcon.value = false;
			this.syncErrorText.value = string.Empty;
		}
	}

	public override bool IsHotkeysEnabled()
	{
		// ShowPanel clears the switcher on every call and adds actions only in Actions mode, so
		// hotkeys stay off in Title mode.
		return this.switcherActions.listActions.Count > 0;
	}

	public void OnSwitchNextPage()
	{
		this.switcherActions.OnNextPage();
	}

	public void OnSwitchPrevPage()
	{
		this.switcherActions.OnPrevPage();
	}

	public void GoToProfile()
	{
		UIPlayerProfileContext.Show(this.owner);
	}

	public void ShowPanel(ETopPanelState newState, string title = null, HeaderActionData[] actions = null)
	{
		this.switcherActions.ClearActions();
		this.m_statePanel = newState;
		this.visiblePanel.value = true;
		// Any state other than Title or Actions leaves visibleTitle and visibleCategories as they
		// were. The title is assigned in every mode.
		if (newState != ETopPanelState.Title)
		{
			if (newState == ETopPanelState.Actions)
			{
				this.visibleTitle.value = false;
				this.visibleCategories.value = true;
				this.switcherActions.AddActions(actions);
				this.switcherActions.Select(0);
			}
		}
		else
		{
			// A null or empty title hides the title row; Show passes null, so its title row starts
			// hidden.
			this.visibleTitle.value = !string.IsNullOrEmpty(title);
			this.visibleCategories.value = false;
		}
		this.title.value = title;
		this.BringForwardByDepth();
	}

	public static UITopPanelContext Show(ContextOwner owner)
	{
		if (owner == null)
		{
			UIUtils.LogNullReference("UITopPanelContext.Show", "owner");
			return null;
		}
		// Reuses an already active instance instead of adding a second one. In both cases the
		// panel is reset to Title mode with no title.
		UITopPanelContext uitopPanelContext = owner.IsActive<UITopPanelContext>() ? owner.Get<UITopPanelContext>() : owner.Add<UITopPanelContext>();
		if (uitopPanelContext != null)
		{
			uitopPanelContext.ShowPanel(ETopPanelState.Title, null, null);
		}
		return uitopPanelContext;
	}

	public void HidePanel()
	{
		this.visiblePanel.value = false;
	}

	private void CheckConnection()
	{
		this.CheckIsConnectionStateChanged();
		this.UpdateErrorMessage();
		// The hint is shown only when the player is neither authorized nor authorizing, and only
		// while the static m_firstEnter is still true. Later assignments override earlier ones, so
		// the priority is patch, then age, then the generic message.
		if (!GameSync.isAuthorized && !GameSync.isAuthorizationInProgress)
		{
			bool firstEnter = UITopPanelContext.m_firstEnter;
			if (firstEnter)
			{
				string text = LocalizationKeys.sync_not_connect_extended.Localized();
				if (UITopPanelContext.CheckOverlayAgeEligibility())
				{
					text = LocalizationKeys.age_restriction_error_extended.Localized();
				}
				bool needUpdatePatch = GameOverlay.Overlay.instance.NeedUpdatePatch;
				if (needUpdatePatch)
				{
					text = LocalizationKeys.need_patch_update_extended.Localized();
				}
				UIMessageBox.ShowHint(text, LocalizationKeys.error.Localized(), "#h_syncerror_warn", null);
			}
			// The flag is cleared only inside this branch, so activations made while connected do
			// not use up the one-time hint.
			UITopPanelContext.m_firstEnter = false;
		}
	}

	private void RefreshAvatar()
	{
		GameOverlay.Overlay.OnPlayerAvatarDecoded.Subscribe(GameEventFlag.Global, delegate(GameOverlay.Overlay.AvatarInfo e)
		{
			// Avatars decoded for other users are ignored.
			if (GameOverlay.Overlay.instance.player.id == e.userId)
			{
				this.avatar.value = e.avatar;
			}
		});
	}

	private static bool CheckOverlayAgeEligibility()
	{
		// While offline this is false, so no age error is reported without an internet connection.
		return GameOverlay.Overlay.instance.ConnectedToInternet() && !GameOverlay.Overlay.instance.IsValidAge;
	}

	public void UpdateValues()
	{
		if (this.m_prefs == null)
		{
			// Falls back to resolving prefs here if the injected field is still null.
			this.m_prefs = DependencyInjector.Resolve<GamePrefs>();
		}
		this.driftTracksComplete.SetCached(this.m_prefs.stats.driftRacesPlayed);
		this.timeattackTracksComplete.SetCached(this.m_prefs.stats.timeAttackRacesPlayed);
		// The money string is rebuilt only when UpdateCache returns true. For example, 1234567
		// coins becomes "<color=white>$</color> 1 234 567".
		if (this.moneyPlayer.UpdateCache(this.m_prefs.money.coins))
		{
			this.moneyPlayer.value = "<color=white>$</color> " + this.m_prefs.money.coins.ToString("#,0", this.m_nfi);
		}
		if (this.levelPlayer.UpdateCache(this.m_prefs.playerProfile.level))
		{
			this.levelPlayer.value = string.Format("lvl {0}", this.m_prefs.playerProfile.level);
		}
	}

	private void UpdateSeasonInfo()
	{
		// Asynchronous and requested only on activation. If the response has no entry for the
		// Simple season type, the rating keeps its previous text.
		GlobalRating.Instance.GetShortSeasonInfo(delegate(RestRatingSeasonInfo seasonInfo)
		{
			string friendlyString = RatingSeasonType.Simple.ToFriendlyString();
			RestRatingSeasonShortInfo restRatingSeasonShortInfo;
			if (seasonInfo.infosPerType.TryGetValue(friendlyString, out restRatingSeasonShortInfo))
			{
				this.ratingPlayer.value = restRatingSeasonShortInfo.playerResult.rating.ToString();
			}
		});
	}

	public readonly Property<bool> visibleCategories = new BoolProperty(false);

	public readonly Property<bool> visiblePanel = new BoolProperty(true);

	public readonly Property<bool> visibleTitle = new BoolProperty(false);

	public readonly Property<bool> visibleLogo = new BoolProperty(false);

	public readonly Property<string> title = new StringProperty();

	public readonly StringCachedProperty<int> levelPlayer = new StringCachedProperty<int>();

	public readonly StringCachedProperty<int> driftTracksComplete = new StringCachedProperty<int>();

	public readonly StringCachedProperty<int> timeattackTracksComplete = new StringCachedProperty<int>();

	public readonly Property<string> ratingPlayer = new StringProperty();

	public readonly StringCachedProperty<int> moneyPlayer = new StringCachedProperty<int>();

	public readonly Property<Texture> avatar = new TextureProperty();

	public readonly Property<UnityEngine.Sprite> rankSprite = new SpriteProperty(null);

	public readonly Property<bool> syncErrorIco = new BoolProperty();

	public readonly Property<bool> syncErrorTooltip = new BoolProperty();

	public readonly Property<string> syncErrorText = new StringProperty();

	public readonly Property<bool> syncErrorMPAllowed = new BoolProperty();

	public readonly BoolProperty showAgeErrorIcon = new BoolProperty();

	public readonly BoolProperty visibleSubscriptionCrown = new BoolProperty(false);

	public SwitcherActions switcherActions = new SwitcherActions();

	[Dependency]
	private GamePrefs m_prefs;

	private ETopPanelState m_statePanel;

	private int m_lastErrorFlags;

	/// <summary>
	/// Hint variable key passed to UIMessageBox.ShowHint for the connection warning.
	/// </summary>
	public const string m_syncErrorVar = "#h_syncerror_warn";

	/// <summary>
	/// Static, so it is shared by all instances and the connection hint appears at most once per
	/// process.
	/// </summary>
	public static bool m_firstEnter = true;

	private NumberFormatInfo m_nfi;
}
