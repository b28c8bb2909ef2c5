/*
 * Runs the create-room screen. On activation it fills paramsList with a track switcher, five
 * on/off toggles and a password switcher, and restores their last-used values from GameConsole
 * keys. Changing the track reloads its preview sprite and recomputes the DLC and subscription lock
 * bindings. CreateRoom checks that the chosen track's DLC or subscription is installed, writes the
 * choices back under the same console keys, and hands map id, room code, name and settings byte to
 * NetworkController. Room-name edits go through the platform text filter before they are shown.
 */
using System;
using System.Collections.Generic;
using DB.Meta;
using DI;
using GameOverlay;
using SyncMultiplayer;
using UnityEngine;

[GameHotkeyBlocker(true)]
[RaycastBlocker(true)]
public class UICreateRoomContext : Binding.Base.BaseBindingBehaviourTarget
{
	protected override void OnActivate()
	{
		base.OnActivate();
		// The background context is added only when it is not already active, so reopening this
		// screen does not stack a second background.
		if (!owner.IsActive<UIBackgroundContext>())
		{
			owner.Add<UIBackgroundContext>();
		}

		BringForwardByDepth();

		// Whitespace-only or empty saved names fall back to the localized default, so the name
		// field is never shown blank.
		roomName.value = GameConsole.String["#network_lobby_lastname"];
		
		if (string.IsNullOrEmpty(roomName.value.Trim()))
		{
			roomName.value = DEFAULT_ROOM_NAME;
		}

		// The items are reused across activations: the list and the switcher's entries are cleared
		// and refilled rather than appended to, so rows do not duplicate.
		paramsList.Clear();

		if (m_trackSwitcher == null)
		{
			m_trackSwitcher = new SwitchListSettingsItem
			{
				title = LocalizationKeys.network_game_params_track.Localized()
			};
		}
		else
		{
			m_trackSwitcher.list.Clear();
		}

		// The switcher must be filled before the FindIndex lookup below, which searches this list
		// for the saved track id.
		FillMapSwitcher();

		paramsList.AddItem(m_trackSwitcher);

		int lastIdTrack = GameConsole.Int["#network_lobby_lasttrack"];
		m_trackSwitcher.index = m_trackSwitcher.list.FindIndex(x => ((NetworkMapItem)x).id == lastIdTrack);
		m_trackSwitcher.onChangeValue += () =>
		{
			// Unloading before loading matters because LoadResources overwrites m_trackTexture;
			// loading first would lose the reference to the previous texture.
			UnloadResources();
			LoadResources();
			paramsList.UpdateList();
			RefreshDLC();
		};
		m_trackSwitcher.OnChangeValue();

		// The toggle is reset to true here; its restored value is applied later by
		// SetSettingsFromFlags, once all five toggles exist.
		GetOrCreateToggle(ref m_driftMode);
		m_driftMode.sprite = driftIcon;
		m_driftMode.title = LocalizationKeys.network_game_params_drift_mode.Localized();
		m_driftMode.onChangeValue += () =>
		{
			// Each toggle swaps between its active and inactive sprite, so the icon follows the
			// toggle's value.
			m_driftMode.sprite = m_driftMode.value ? driftIcon : driftInactiveIcon;
			paramsList.UpdateList();
		};
		paramsList.AddItem(m_driftMode);

		GetOrCreateToggle(ref m_timeAttackMode);
		m_timeAttackMode.sprite = timeattackIcon;
		m_timeAttackMode.title = LocalizationKeys.network_game_params_timeattack_mode.Localized();
		m_timeAttackMode.onChangeValue += () =>
		{
			m_timeAttackMode.sprite = m_timeAttackMode.value ? timeattackIcon : timeattackInactiveIcon;
            paramsList.UpdateList();
		};
		paramsList.AddItem(m_timeAttackMode);

		GetOrCreateToggle(ref m_clippingMode);
		m_clippingMode.sprite = clippingIcon;
		m_clippingMode.title = LocalizationKeys.network_game_params_clipping_mode.Localized();
		m_clippingMode.onChangeValue += () =>
		{
			m_clippingMode.sprite = m_clippingMode.value ? clippingIcon : clippingInactiveIcon;
			paramsList.UpdateList();
		};
		paramsList.AddItem(m_clippingMode);

		GetOrCreateToggle(ref m_collisionsMode);
		m_collisionsMode.sprite = collisionIcon;
		m_collisionsMode.title = LocalizationKeys.network_game_params_collisions_enable.Localized();
		m_collisionsMode.onChangeValue += () =>
		{
			m_collisionsMode.sprite = m_collisionsMode.value ? collisionIcon : collisionInactiveIcon;
			paramsList.UpdateList();
		};
		paramsList.AddItem(m_collisionsMode);

		GetOrCreateToggle(ref m_voteMode);
		m_voteMode.sprite = voteIcon;
		m_voteMode.title = LocalizationKeys.network_game_params_vote_enable.Localized();
		m_voteMode.onChangeValue += () =>
		{
			m_voteMode.sprite = m_voteMode.value ? voteIcon : voteInactiveIcon;
			paramsList.UpdateList();
		};
		paramsList.AddItem(m_voteMode);

		if (m_passwordMode == null)
		{
			m_passwordMode = new SwitchListSettingsItem()
			{
				title = LocalizationKeys.network_game_params_track.Localized()
			};
		}
		else
		{
			m_passwordMode.list.Clear();
		}
		
		m_passwordMode.title = LocalizationKeys.network_game_params_password.Localized();
		// Index 0 is the "off" entry and index 1 the "on" entry, whose label is replaced with the
		// room code by the handler below.
		m_passwordMode.list.Add(LocalizationKeys.control_off.Localized());
		m_passwordMode.list.Add(LocalizationKeys.control_on.Localized());
		m_passwordMode.index = GameConsole.Int["#network_lobby_lastlocked"];
		m_passwordMode.onChangeValue += () =>
		{
			// A new room code is generated on every switch to "on"; switching off clears it to an
			// empty string, which CreateRoom reads as "no password".
			m_passwordRoom = m_passwordMode.index > 0 ? DependencyInjector.Resolve<NetworkController>().GenerateRoomCode() : "";
			// In ChampionshipMode the code is masked as "****" on screen, but m_passwordRoom still
			// holds the real code.
			m_passwordMode.list[1] = GameConsole.Bool["ChampionshipMode"] ? "****" : m_passwordRoom;
			paramsList.UpdateList();
		};
		paramsList.AddItem(m_passwordMode);
		m_passwordMode.OnChangeValue();

		// The list is recalculated only after all seven items are added, and selection starts on
		// the first row, the track switcher.
		paramsList.RecalcList();
		paramsList.selectedIndex = 0;

		// The saved int is truncated to a byte and decoded bit by bit; for example, a value with
		// only the drift and vote bits set leaves those two toggles on and the other three off.
		SetSettingsFromFlags((RoomVirtualItem.RoomSettingFlags)(byte)GameConsole.Int["#network_lobby_lastsettings"]);
		ShowBottomPanel(new ActionHintData[]
		{
			new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = Cancel },
		});
	}

	protected override void OnDeactivate()
	{
		// This releases the input lock that CreateRoom sets while the room is being created.
		UILockInputContext.DisableLock();

		base.OnDeactivate();
	}

	public static void Show(ContextOwner owner)
	{
		if (owner == null)
		{
			UIUtils.LogNullReference("UICreateRoomContext.Show", "owner");
			return;
		}

		owner.HideStackAndPush<UICreateRoomContext>();
	}

	public void Cancel()
	{
		// Clearing the static name stops a cancelled screen from leaving a user-chosen room name
		// behind.
		NetworkGame.USER_CREATED_ROOM_NAME = null;
		Hide();
	}

	public void CreateRoom()
	{
		// A default struct has id 0 and the default DLC code, so with no selection both DLC checks
		// are skipped and id 0 is sent.
		NetworkMapItem map = new NetworkMapItem();
		if (m_trackSwitcher.selectedItem != null)
		{
			map = (NetworkMapItem)m_trackSwitcher.selectedItem;
		}
				
		// Subscription tracks need the subscription. Any other non-default code is a purchasable
		// DLC, for which the dialog offers buying it or subscribing. The default code marks a free
		// track.
		if (map.dlcCode == DLCCode.Subscription)
		{
			if (!GameOverlay.Overlay.instance.IsDLCInstalled(map.dlcCode))
			{
				UIMessageBox.ShowSubscriptionDialog(owner);
				return;
			}
		}
		else if (map.dlcCode != default(DLCCode))
		{
			if (!GameOverlay.Overlay.instance.IsDLCInstalled(map.dlcCode))
			{
				UIMessageBox.ShowComplexDialog(
					LocalizationKeys.no_dlc_track.Localized(),
					null,
					LocalizationKeys.Cancel.Localized(),
					() =>
					{
						GameOverlay.Overlay.instance.ShowBuyDLCPage(map.dlcCode);
					},
					LocalizationKeys.buy_dlc.Localized(),
					() => { owner.HideStackAndPush<UISubscriptionContext>(); },
					LocalizationKeys.subs_subscribe.Localized());
				return;
			}
		}
		
		UILockInputContext.SetLock(owner);

		// The settings byte is built from the toggles before anything is persisted, so the same
		// value is both saved and sent.
		byte settings = (byte)this.SettingsToFlags();

		if (string.IsNullOrEmpty(roomName.value.Trim()))
		{
			roomName.value = DEFAULT_ROOM_NAME;
		}

		// These keys are the ones OnActivate reads back, so the next visit starts with this name,
		// track and settings.
		GameConsole.String["#network_lobby_lastname"] = roomName.value;
		GameConsole.Bool["#network_lobby_lastlocked"] = !string.IsNullOrEmpty(m_passwordRoom);
		GameConsole.Int["#network_lobby_lasttrack"] = map.id;
		GameConsole.Int["#network_lobby_lastsettings"] = settings;

		// The name is clipped after it is saved, so a 200-character name is stored in full but
		// sent as its first 150 characters.
		if (roomName.value.Length > 150)
		{
			roomName.value = roomName.value.Substring(0, 150);
		}
		NetworkGame.USER_CREATED_ROOM_NAME = roomName.value;

		GameOverlay.Overlay.instance.GetFilteredCachedText(GameOverlay.TextFilterType.Roomname, GameOverlay.Overlay.instance.GetPlatform(), roomName.value, null);

		// When user-generated content is restricted, the default name is sent to the server,
		// although USER_CREATED_ROOM_NAME still holds the user's text.
		string name = GameOverlay.Overlay.instance.IsUserGeneratedContentRestricted ? DEFAULT_ROOM_NAME : roomName.value;
        // m_passwordRoom is empty when the password switch is off, and that empty value is passed
        // through DecorateRoomCode as is.
        NetworkController.CreateRoom(map.id, NetworkController.DecorateRoomCode(m_passwordRoom), name, settings);
	}

	public void ChangeRoomName()
	{
		UIMessageBox.ShowInputDialog(LocalizationKeys.network_room_change_name_title.Localized(), roomName.value, null, null, LocalizationKeys.Cancel.Localized(), OnReceiveInputText, LocalizationKeys.Ok.Localized());
	}
	
	private void OnReceiveInputText(string text)
	{
		// Empty input is ignored, so the previous name stays.
		if (string.IsNullOrEmpty(text))
			return;
		
		// The lock holds until the filter callback runs. In the meantime the raw text is shown and
		// stored in the static name, which the filtered result does not overwrite.
		UILockInputContext.SetLock(owner);
		roomName.value = text;
		NetworkGame.USER_CREATED_ROOM_NAME = text;
		GameOverlay.Overlay.instance.GetFilteredCachedText(GameOverlay.TextFilterType.Roomname, GameOverlay.Overlay.instance.GetPlatform(), text, (filteredText) =>
		{
			UILockInputContext.DisableLock();
			if (!string.IsNullOrEmpty(filteredText))
			{
				// The filtered text has its color markup converted and is clipped to 150
				// characters; an empty filter result falls back to the default name.
				roomName.value = UIUtils.ConvertNGUIColorToRich(filteredText);
				if (roomName.value.Length > 150)
				{
					roomName.value = roomName.value.Substring(0, 150);
				}
			}
			else
			{
				roomName.value = DEFAULT_ROOM_NAME;
			}
		});
	}

	[GameHotkey(GameInput.ActionType.NavUp, false, true)]
	public void NavigationUp() {
		// The index is clamped at 0 so pressing up on the first row stays there.
		paramsList.selectedIndex--;
		if (paramsList.selectedIndex < 0)
			paramsList.selectedIndex = 0;
		
		paramsList.UpdateList();
	}
	
	[GameHotkey(GameInput.ActionType.NavDown, false, true)]
	public void NavigationDown() {
		paramsList.selectedIndex++;
		// The index is clamped to the last row; with the seven items added in OnActivate it stays
		// within 0 to 6.
		if (paramsList.selectedIndex >= paramsList.GetCount())
			paramsList.selectedIndex = paramsList.GetCount() - 1;
		
		paramsList.UpdateList();
	}

	[GameHotkey(GameInput.ActionType.NavRight, false, false)]
	public void NavigationRight() {
		var value = paramsList.GetSelectedItem();
		// If no item is selected, the null-conditional call makes the input a no-op.
		value?.NextValue();
	}

	[GameHotkey(GameInput.ActionType.NavLeft, false, false)]
	public void NavigationLeft() {
		var value = paramsList.GetSelectedItem();
		value?.PrevValue();
	}

	public void LoadResources()
	{
		// The path is built from the icon name of the currently indexed track entry.
		m_trackTexture = UIUtils.LoadUITexture("NewUI/Sprites/Icons/Lobby/Tracks/" + ((NetworkMapItem)m_trackSwitcher.list[m_trackSwitcher.index]).icon);
		if (m_trackTexture != null)
		{
			trackIcon.value = UIUtils.CreateSprite(m_trackTexture);
		}
	}

	public void UnloadResources()
	{
		trackIcon.value = null;
		// The Unity object truth test skips unloading when no texture was loaded or it was already
		// destroyed.
		if (m_trackTexture)
		{
			UIUtils.UnloadTex(m_trackTexture);
		}
	}

	private RoomVirtualItem.RoomSettingFlags SettingsToFlags()
	{
		var result = RoomVirtualItem.RoomSettingFlags.NONE;

		if (m_driftMode.value)
		{
			result |= RoomVirtualItem.RoomSettingFlags.DRIFT_ALLOWED;
		}

		if (m_timeAttackMode.value)
		{
			result |= RoomVirtualItem.RoomSettingFlags.TIME_ALLOWED;
		}
		
		if (m_clippingMode.value)
		{
			result |= RoomVirtualItem.RoomSettingFlags.CLIPPING_DUEL_ALLOWED;
		}
		
		if (m_collisionsMode.value)
		{
			result |= RoomVirtualItem.RoomSettingFlags.COLLISIONS_ACTIVE;
		}
		
		if (m_voteMode.value)
		{
			result |= RoomVirtualItem.RoomSettingFlags.VOTE_ALLOWED;
		}

		// The championship flag comes from the console, not from a toggle, and
		// SetSettingsFromFlags does not read it back into any item.
		if (GameConsole.Bool["ChampionshipMode"])
		{
			result |= RoomVirtualItem.RoomSettingFlags.CHAMPIONSHIP_MODE;
		}

		return result;
	}

	private void SetSettingsFromFlags(RoomVirtualItem.RoomSettingFlags flags)
	{
		// A toggle is on when its flag's bit is non-zero in the byte; the OnChangeValue call then
		// updates its sprite to match.
		m_driftMode.value = ((byte)flags & (byte)RoomVirtualItem.RoomSettingFlags.DRIFT_ALLOWED) > 0;
		m_driftMode.OnChangeValue();

		m_timeAttackMode.value = ((byte)flags & (byte)RoomVirtualItem.RoomSettingFlags.TIME_ALLOWED) > 0;
		m_timeAttackMode.OnChangeValue();
		
		m_clippingMode.value = ((byte)flags & (byte)RoomVirtualItem.RoomSettingFlags.CLIPPING_DUEL_ALLOWED) > 0;
		m_clippingMode.OnChangeValue();
		
		m_collisionsMode.value = ((byte)flags & (byte)RoomVirtualItem.RoomSettingFlags.COLLISIONS_ACTIVE) > 0;
		m_collisionsMode.OnChangeValue();
		
		m_voteMode.value = ((byte)flags & (byte)RoomVirtualItem.RoomSettingFlags.VOTE_ALLOWED) > 0;
		m_voteMode.OnChangeValue();
	}

	private string DEFAULT_ROOM_NAME
	{
		// The default name is localized again on every read, so it follows the current language.
		get { return LocalizationKeys.network_game_servername_default.Localized(); }
	}

	private void GetOrCreateToggle(ref ToggleListSettingsItem item)
	{
		// An existing item is kept so handlers and list membership refer to the same object across
		// activations.
		item = item ?? new ToggleListSettingsItem();
		item.value = true;
	}

	private void RefreshDLC()
	{
		var map = (NetworkMapItem)m_trackSwitcher.list[m_trackSwitcher.index];
		// There are three cases. Subscription tracks set only the subscription lock and blank the
		// DLC name. Other DLC tracks show the DLC name only while it is locked. Free tracks clear
		// every lock.
		if (map.dlcCode == DLCCode.Subscription)
		{
			isLockedDLC.value = false;
			isLockedSubscription.value = !GameOverlay.Overlay.instance.IsDLCInstalled(DLCCode.Subscription);
			dlcName.value = "";
		}
		else if (map.dlcCode != default(DLCCode))
		{
			isLockedDLC.value = !GameOverlay.Overlay.instance.IsDLCInstalled(map.dlcCode);
			isLockedSubscription.value = false;
			dlcName.value = isLockedDLC.value ? GameOverlay.Overlay.instance.GetDLCName(map.dlcCode) : string.Empty;
		}
		else
		{
			isLockedDLC.value = false;
			isLockedSubscription.value = false;
			dlcName.value = string.Empty;
		}
	}

	private void FillMapSwitcher()
	{
		List<Track> trackList = m_model.QueryAll<Track>();
		// Tracks are ordered by ascending id. Only enabled tracks with the "default" configuration
		// (compared case-insensitively) are listed, and hidden tracks appear only in
		// ChampionshipMode.
		trackList.Sort((x, y) => x.id < y.id ? -1 : 1);
		foreach (Track track in trackList)
		{
			if (track.enabled)
			{
				if (GameConsole.Bool["ChampionshipMode"] || !track.hidden)
				{
					if (track.configuration.ToLower() != "default")
						continue;
					
					m_trackSwitcher.list.Add(new NetworkMapItem
					{
						name = LocalizationService.Localize(track.name),
						id = track.id,
						icon = track.icon,
						dlcCode = track.dlcCode
					});
				}
			}
		}
	}
	
	[Dependency]
	protected GamePrefs m_prefs;

	[Dependency]
	private DB.BaseModel m_model;

	public struct NetworkMapItem
	{
		public string name;
		public string icon;
		public int id;
		public DLCCode dlcCode;

		/// <summary>
		/// ToString returns the localized track name, which lets the struct serve as the switcher
		/// entry's display text.
		/// </summary>
		public override string ToString() => name;
	}

	public CreateRoomParamsList paramsList;

	/// <summary>
	/// These are bound properties read by the view: the track preview, the editable room name and
	/// the DLC lock state set by RefreshDLC.
	/// </summary>
	public readonly Binding.Base.Property<UnityEngine.Sprite> trackIcon = new Binding.SpriteProperty();
	public readonly Binding.Base.Property<string> roomName = new Binding.StringProperty();
	public readonly Binding.Base.Property<string> dlcName = new Binding.StringProperty();
	public readonly Binding.Base.Property<bool> isLockedDLC = new Binding.BoolProperty();
	public readonly Binding.Base.Property<bool> isLockedSubscription = new Binding.BoolProperty();

	Texture2D m_trackTexture;

	public Sprite driftIcon;
	public Sprite timeattackIcon;
	public Sprite clippingIcon;
	public Sprite collisionIcon;
	public Sprite voteIcon;

    /// <summary>
    /// Each inactive sprite pairs with the active sprite above it and is shown while the matching
    /// toggle is off.
    /// </summary>
    public Sprite driftInactiveIcon;
    public Sprite timeattackInactiveIcon;
    public Sprite clippingInactiveIcon;
    public Sprite collisionInactiveIcon;
    public Sprite voteInactiveIcon;
    
    private SwitchListSettingsItem m_trackSwitcher;
    private ToggleListSettingsItem m_driftMode;
    private ToggleListSettingsItem m_timeAttackMode;
    private ToggleListSettingsItem m_clippingMode;
    private ToggleListSettingsItem m_collisionsMode;
    private ToggleListSettingsItem m_voteMode;
    private SwitchListSettingsItem m_passwordMode;

    /// <summary>
    /// The password handler writes this and CreateRoom reads it; an empty string means the room has
    /// no password.
    /// </summary>
    private string m_passwordRoom = "";

    private string m_receivedIMEInputString = string.Empty;
}
