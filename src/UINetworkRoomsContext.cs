/*
 * Shows the multiplayer lobby room list and keeps it in step with the network controller's room
 * list. OnGameListUpdate handles each list change: it removes stale items, updates or adds rooms,
 * totals the players and re-sorts. Sorting uses an ordered list of descriptors, one per ESortMode.
 * The first descriptor is the active column, and later ones only break ties. That order and each
 * column's direction load from and save to a console string on activation and deactivation.
 * Gamepad navigation moves focus between the column header row (indexHeaderSelection) and the room
 * list (selectedIndex), keeping only one of them selected at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Binding;
using Binding.Base;
using DB;
using DB.Meta;
using GameOverlay;
using SyncMultiplayer;
using static SyncMultiplayer.SmartfoxLobby;
using UnityEngine;
using UnityEngine.UI;
using InputField = UnityEngine.UI.InputField;

[GameHotkeyBlocker(true)]
public class UINetworkRoomsContext : BaseBindingBehaviourTarget
{
	/// <summary>
	/// The integer values serve as the persisted sort ids and as header column indexes 0–4.
	/// </summary>
	public enum ESortMode
	{
		Locked,
		Caption,
		Name,
		Settings,
		Players
	}

	/// <summary>
	/// Pairs a column with its comparator and the bound property holding its reversed flag, which
	/// the comparator receives on each call.
	/// </summary>
	private class SortDescriptor
	{
		public ESortMode mode;

		public Property<bool> reversedProperty;

		public Func<NetworkRoomListItem, NetworkRoomListItem, bool, int> comparator;
	}

	public enum ENavMode
	{
		List,
		Header
	}

	public NetworkRoomList networkRoomList;

	[DI.Dependency]
	private BaseModel m_model;

	[DI.Dependency]
	private GamePrefs m_prefs;

	/// <summary>
	/// Ordered by priority: index 0 is the active column, and later entries are tie-breakers.
	/// </summary>
	private List<SortDescriptor> m_sortPriorities = new List<SortDescriptor>();

	public readonly Property<int> playerCount = new IntProperty();

	public readonly Property<bool> canJoin = new BoolProperty();

	public readonly Property<bool> canCreate = new BoolProperty();

	public readonly Property<int> activeSorter = new IntProperty();

	public readonly Property<bool> captionReversed = new BoolProperty();

	public readonly Property<bool> nameReversed = new BoolProperty();

	public readonly Property<bool> lockedReversed = new BoolProperty();

	public readonly Property<bool> playersReversed = new BoolProperty();

	public readonly Property<bool> settingsReversed = new BoolProperty();

	public readonly Property<bool> voidBarsOnBg = new BoolProperty();

	public readonly BoolProperty enableCrossMP = new BoolProperty();

	public readonly BoolProperty crossMpToggle = new BoolProperty();

	public readonly BoolProperty enableWorkshop = new BoolProperty();

	public readonly BoolProperty workshopToggle = new BoolProperty();

	public readonly Property<int> indexHeaderSelection = new IntProperty(0);

	/// <summary>
	/// Tracks whether input focus is on the sort header row or on the room list.
	/// </summary>
	private ENavMode navigateMode = ENavMode.Header;

	protected override void OnActivate()
	{
		base.OnActivate();
		if (!owner.Get<UIBackgroundContext>().gameObject.activeSelf)
		{
			owner.Add<UIBackgroundContext>();
		}
		BringForwardByDepth();
		ShowBottomPanel(new ActionHintData
		{
			hint = LocalizationKeys.nav_hint_goto_back.Localized(),
			type = GameInput.ActionType.NavCancelBtnB,
			action = NavigationCancel
		}, new ActionHintData
		{
			hint = LocalizationKeys.nav_hint_select.Localized(),
			type = GameInput.ActionType.NavSelectBtnA,
			action = NavigationSubmit
		}, new ActionHintData
		{
			hint = LocalizationKeys.network_game_btn_joinpass.Localized(),
			type = GameInput.ActionType.NavAdditional0BtnX,
			action = NavigationJoinByPass
		});
		// Loads the sort order before any rooms arrive, so the first update sorts correctly.
		InitiateSorter();
		if (!NetworkController.IsActive)
		{
			NetworkController.LobbyEnter();
		}
		NetworkController.InstanceGame.OnGameListUpdate += OnGameListUpdate;
		// Removing before adding keeps the handler from being attached twice when the screen is
		// activated again.
		networkRoomList.onClick -= ResetHeaderSelection;
		networkRoomList.onClick += ResetHeaderSelection;
		playerCount.value = 0;
		enableCrossMP.value = WebConfigManager.ServerAllowCrossPlatform;
		crossMpToggle.value = m_prefs.globals.crossPlatformPlay;
		enableWorkshop.value = GameOverlay.Overlay.instance.GetPlatform() == UserPlatform.Id.Steam;
		workshopToggle.value = m_prefs.globals.workshopNetworkCars;
		ClearGameList();
	}

	protected override void OnDeactivate()
	{
		NetworkController.InstanceGame.OnGameListUpdate -= OnGameListUpdate;
		// Stores the current sort order and directions for the next activation.
		SaveSorter();
		owner.Hide<UIBackgroundContext>();
		base.OnDeactivate();
	}

	private void ResetHeaderSelection(int index)
	{
		navigateMode = ENavMode.List;
		// -1 clears the header highlight when a list row is clicked; SubmitSort ignores that
		// index.
		indexHeaderSelection.value = -1;
	}

	private void OnGameListUpdate(List<string> removedRooms = null)
	{
		NetworkRoomListItem roomOut = null;
		// A null argument means a full refresh: every item is dropped and rebuilt from the current
		// rooms.
		if (removedRooms == null)
		{
			ClearGameList();
		}
		else
		{
			// An empty list means the caller did not name removals, so they are computed: ids
			// shown in the list, minus rating-game rooms, that the controller no longer reports.
			if (removedRooms.Count == 0)
			{
				HashSet<string> hashSet = new HashSet<string>();
				foreach (NetworkRoomListItem item in networkRoomList.items)
				{
					if (item != null && !item.roomId.ToUpper().Contains("RATING_GAME_"))
					{
						hashSet.Add(item.roomId);
					}
				}
				foreach (RoomLobbyInfo room in NetworkController.InstanceGame.GetRooms())
				{
					hashSet.Remove(room.options.Name);
				}
				removedRooms.AddRange(hashSet);
			}
			foreach (string item2 in removedRooms)
			{
				if (TryGetRoom(item2, out roomOut))
				{
					// Clears the selection first so it does not point at a removed row.
					if (networkRoomList.GetSelectedItem() == roomOut)
					{
						networkRoomList.ClearSelection();
					}
					RemoveRoom(item2);
				}
			}
		}
		int num = 0;
		foreach (RoomLobbyInfo room2 in NetworkController.InstanceGame.GetRooms())
		{
			// Rooms without a name cannot be matched to list items, so they are skipped.
			if (string.IsNullOrEmpty(room2.options.Name))
			{
				continue;
			}
			SmartfoxRoomOptions roomInfo = room2.options;
			Track value = m_model.GetById<Track>(roomInfo.TrackID);
			// Existing rooms keep their list item and only refresh room data; new rooms get an
			// item, whose track name is empty when the track id is unknown.
			if (TryGetRoom(room2.options.Name, out roomOut))
			{
				roomOut.roomInfo = roomInfo;
				roomOut.UpdateDynamicProps();
				num += roomOut.userCount;
				continue;
			}
			NetworkRoomListItem item3 = new NetworkRoomListItem(this, roomInfo, (value == null) ? "" : value.name);
			networkRoomList.AddItem(item3, false);
			num += item3.userCount;
		}
		// Total players across all listed rooms, summed from both updated and newly added items.
		playerCount.value = num;
		// Sorting here does not scroll, so a background refresh leaves the view where the user put
		// it.
		Resort(needScroll: false);
		networkRoomList.ApplyChangeList();
	}

	/// <summary>
	/// Linear search by room id that skips null slots; roomOut is null when nothing matches.
	/// </summary>
	private bool TryGetRoom(string roomName, out NetworkRoomListItem roomOut)
	{
		roomOut = null;
		foreach (NetworkRoomListItem item in networkRoomList.items)
		{
			if (item != null && roomName == item.roomId)
			{
				roomOut = item;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Removes only the first item whose name matches.
	/// </summary>
	private void RemoveRoom(string roomName)
	{
		for (int i = 0; i < networkRoomList.items.Count; i++)
		{
			NetworkRoomListItem networkRoomListItem = networkRoomList.items[i];
			if (networkRoomListItem != null && roomName == networkRoomListItem.name)
			{
				networkRoomList.RemoveItem(i);
				break;
			}
		}
	}

	private void Resort(bool needScroll = true)
	{
		networkRoomList.Sort(delegate(NetworkRoomListItem lhs, NetworkRoomListItem rhs)
		{
			// Items without room data sort ahead of all others, before any column comparator runs.
			if (ComparatorByRoomInfo(lhs, rhs, out var result))
			{
				return result;
			}
			// Walks the columns in priority order and stops at the first one that tells the pair
			// apart. For example, with Players first, two rooms of 3 players fall through to the
			// next column.
			foreach (SortDescriptor sortPriority in m_sortPriorities)
			{
				result = sortPriority.comparator(lhs, rhs, sortPriority.reversedProperty.value);
				if (result != 0)
				{
					break;
				}
			}
			return result;
		});
		networkRoomList.ApplyChangeList();
		if (needScroll)
		{
			// User-driven sorts scroll to keep the selected room in view.
			networkRoomList.ScrollTo(networkRoomList.GetSelectedItem());
		}
	}

	private void ClearGameList()
	{
		networkRoomList.Clear();
		networkRoomList.RecalcList();
	}

	private void OnReceiveInputText(string text)
	{
		// Empty input is ignored; otherwise input is locked while the join request is pending.
		if (!string.IsNullOrEmpty(text))
		{
			UILockInputContext.SetLock(owner);
			NetworkController.JoinRoom(NetworkController.DecorateRoomCode(text));
		}
	}

	public void OnJoinPress()
	{
		NetworkRoomListItem selectedItem = networkRoomList.GetSelectedItem();
		if (selectedItem == null)
		{
			return;
		}
		// A full room shows a message for 10 seconds instead of joining.
		if (selectedItem.userCount >= selectedItem.roomInfo.MaxPlayers)
		{
			GUICommonGodVoice.ShowText(LocalizationKeys.network_game_room_full.Localized(), 10f);
			return;
		}
		m_model.GetById<Track>(selectedItem.roomInfo.TrackID);
		// Password rooms go through the same code dialog as joining by code.
		if (selectedItem.isLocked)
		{
			OnJoinPassPress();
			return;
		}
		SmartfoxRoomOptions roomInfo = selectedItem.roomInfo;
		// Joining needs a matching mod name; otherwise the hint text depends on whether the local
		// model passed validation.
		if (roomInfo.ModName != ModelValidator.modelName)
		{
			UIMessageBox.ShowHint("", ModelValidator.isValid ? LocalizationKeys.mod_wrong_version_info.Localized() : LocalizationKeys.mod_wrong_version_info2.Localized(), LocalizationKeys.mod_wrong_version.Localized());
		}
		else
		{
			UILockInputContext.SetLock(owner);
			NetworkController.CreateRoom(roomInfo.TrackID, roomInfo.Name, roomInfo.Caption, (byte)roomInfo.RoomSettings);
		}
	}

	public void OnJoinPassPress()
	{
		// In championship mode the field takes a masked password; otherwise it accepts only
		// digits.
		UIMessageBox.ShowInputDialog(LocalizationKeys.network_game_join_hint.Localized(), string.Empty, LocalizationKeys.network_game_join_edit.Localized(), GameConsole.Bool["ChampionshipMode"] ? InputField.ContentType.Password : InputField.ContentType.IntegerNumber, (Action)null, LocalizationKeys.Cancel.Localized(), OnReceiveInputText, LocalizationKeys.network_game_btn_join.Localized());
	}

	public void OnCreateRoomPress()
	{
		if (GameOverlay.Overlay.instance.ConnectedToInternet())
		{
			UICreateRoomContext.Show(owner);
		}
		else
		{
			GUICommonGodVoice.ShowText(LocalizationKeys.no_server_connection.Localized(), 3f);
		}
	}

	public void OnEnableCrossMpPress()
	{
		// Flips the shown toggle and writes the new value to global prefs.
		crossMpToggle.value = !crossMpToggle.value;
		m_prefs.globals.crossPlatformPlay = crossMpToggle.value;
	}

	public void OnEnableWorkshopPress()
	{
		workshopToggle.value = !workshopToggle.value;
		m_prefs.globals.workshopNetworkCars = workshopToggle.value;
	}

	public void OnClickSortByCaption()
	{
		ToggleSorter(ESortMode.Caption);
		Resort();
	}

	public void OnClickSortBySettings()
	{
		ToggleSorter(ESortMode.Settings);
		Resort();
	}

	public void OnClickSortByLocked()
	{
		ToggleSorter(ESortMode.Locked);
		Resort();
	}

	public void OnClickSortByPlayers()
	{
		ToggleSorter(ESortMode.Players);
		Resort();
	}

	public void OnClickSortByName()
	{
		ToggleSorter(ESortMode.Name);
		Resort();
	}

	private void InitiateSorter()
	{
		List<SortDescriptor> defaultSorter = GetDefaultSorter();
		// The saved form is space-separated pairs of mode id and reversed flag, such as "1 0 0 1 2
		// 0 3 0 4 1": Caption ascending first, then Locked reversed, and so on. Trim drops the
		// trailing space SaveSorter writes.
		string text = GameConsole.String["#network_lobby_sorter"].Trim();
		string[] array = text.Split(' ');
		if (string.IsNullOrEmpty(text))
		{
			m_sortPriorities = defaultSorter;
			return;
		}
		try
		{
			for (int i = 0; i < array.Length / 2; i++)
			{
				ESortMode mode = (ESortMode)int.Parse(array[2 * i]);
				bool flag = int.Parse(array[2 * i + 1]) > 0;
				// Reuses the default descriptors, so loaded flags land on the bound reversed
				// properties the header shows.
				SortDescriptor sortDescriptor = defaultSorter.Find((SortDescriptor x) => x.mode == mode);
				if (sortDescriptor != null)
				{
					sortDescriptor.reversedProperty.value = flag;
					m_sortPriorities.Add(sortDescriptor);
				}
			}
			// A saved order that does not name every column is replaced by the default order.
			if (m_sortPriorities.Count != defaultSorter.Count)
			{
				m_sortPriorities = defaultSorter;
			}
		}
		catch
		{
		}
	}

	private void SaveSorter()
	{
		string text = "";
		foreach (SortDescriptor sortPriority in m_sortPriorities)
		{
			// Writes each column as "mode flag ", for example "1 0 0 1 " for Caption then reversed
			// Locked.
			text = text + (int)sortPriority.mode + " " + (sortPriority.reversedProperty.value ? "1" : "0") + " ";
		}
		GameConsole.String["#network_lobby_sorter"] = text;
	}

	private List<SortDescriptor> GetDefaultSorter()
	{
		List<SortDescriptor> list = new List<SortDescriptor>();
		// Builds one descriptor per enum value in declaration order, which is also the default
		// priority.
		ESortMode[] array = (ESortMode[])Enum.GetValues(typeof(ESortMode));
		foreach (ESortMode mode in array)
		{
			list.Add(new SortDescriptor
			{
				mode = mode
			});
		}
		foreach (SortDescriptor item in list)
		{
			switch (item.mode)
			{
			case ESortMode.Locked:
				item.comparator = ComparatorByRoomLocked;
				item.reversedProperty = lockedReversed;
				break;
			case ESortMode.Players:
				item.comparator = ComparatorByPlayerCount;
				item.reversedProperty = playersReversed;
				break;
			case ESortMode.Caption:
				item.comparator = ComparatorByRoomCaption;
				item.reversedProperty = captionReversed;
				break;
			case ESortMode.Name:
				item.comparator = ComparatorByRoomName;
				item.reversedProperty = nameReversed;
				break;
			case ESortMode.Settings:
				item.comparator = ComparatorByRoomSettings;
				item.reversedProperty = settingsReversed;
				break;
			default:
				// Fallback for a value without its own comparator: it ranks everything equal, with
				// a flag not bound to the UI.
				item.comparator = (NetworkRoomListItem i, NetworkRoomListItem j, bool k) => 0;
				item.reversedProperty = new Property<bool>(false);
				break;
			}
		}
		return list;
	}

	private void ToggleSorter(ESortMode mode)
	{
		// Clicking a column also moves focus to the header and clears the list selection.
		indexHeaderSelection.value = (int)mode;
		networkRoomList.selectedIndex = -1;
		navigateMode = ENavMode.Header;
		SortDescriptor sortDescriptor = m_sortPriorities.Find((SortDescriptor x) => x.mode == mode);
		if (sortDescriptor == null)
		{
			return;
		}
		// Clicking the active column flips its direction. Any other column moves to the front with
		// its direction kept, so [Locked, Caption, Name, Settings, Players] becomes [Name, Locked,
		// Caption, Settings, Players] after clicking Name.
		if (m_sortPriorities[0] == sortDescriptor)
		{
			sortDescriptor.reversedProperty.value = !sortDescriptor.reversedProperty.value;
		}
		else
		{
			m_sortPriorities.Remove(sortDescriptor);
			m_sortPriorities.Insert(0, sortDescriptor);
		}
		activeSorter.value = (int)m_sortPriorities[0].mode;
	}

	private int ComparatorByRoomName(NetworkRoomListItem lhs, NetworkRoomListItem rhs, bool reversed)
	{
		string trackName = lhs.trackName;
		string trackName2 = rhs.trackName;
		if (!reversed)
		{
			// Negating string.Compare puts later-sorting track names first unless reversed.
			return -string.Compare(trackName, trackName2);
		}
		return string.Compare(trackName, trackName2);
	}

	private int ComparatorByRoomSettings(NetworkRoomListItem lhs, NetworkRoomListItem rhs, bool reversed)
	{
		int num = 0;
		// Rooms with more flags sort first unless reversed.
		if (lhs.flagsCount > rhs.flagsCount)
		{
			num = -1;
		}
		else if (lhs.flagsCount < rhs.flagsCount)
		{
			num = 1;
		}
		if (!reversed)
		{
			return num;
		}
		return -num;
	}

	private int ComparatorByRoomCaption(NetworkRoomListItem lhs, NetworkRoomListItem rhs, bool reversed)
	{
		string roomCaption = lhs.roomCaption;
		string roomCaption2 = rhs.roomCaption;
		if (!reversed)
		{
			// Same negated order as track names, applied to room captions.
			return -string.Compare(roomCaption, roomCaption2);
		}
		return string.Compare(roomCaption, roomCaption2);
	}

	private int ComparatorByRoomLocked(NetworkRoomListItem lhs, NetworkRoomListItem rhs, bool reversed)
	{
		int num = 0;
		// Unlocked rooms sort ahead of locked ones unless reversed.
		if (lhs.isLocked && !rhs.isLocked)
		{
			num = 1;
		}
		else if (!lhs.isLocked && rhs.isLocked)
		{
			num = -1;
		}
		if (!reversed)
		{
			return num;
		}
		return -num;
	}

	private int ComparatorByPlayerCount(NetworkRoomListItem lhs, NetworkRoomListItem rhs, bool reversed)
	{
		int num = 0;
		// Fuller rooms sort first unless reversed.
		if (lhs.roomInfo.PlayerCount > rhs.roomInfo.PlayerCount)
		{
			num = -1;
		}
		else if (lhs.roomInfo.PlayerCount < rhs.roomInfo.PlayerCount)
		{
			num = 1;
		}
		if (!reversed)
		{
			return num;
		}
		return -num;
	}

	/// <summary>
	/// Returns true when missing room data decides the order alone; items lacking it come first,
	/// and two such items compare equal.
	/// </summary>
	private bool ComparatorByRoomInfo(NetworkRoomListItem lhs, NetworkRoomListItem rhs, out int result)
	{
		result = 0;
		if (lhs.roomInfo == null && rhs.roomInfo != null)
		{
			result = -1;
			return true;
		}
		if (lhs.roomInfo != null && rhs.roomInfo == null)
		{
			result = 1;
			return true;
		}
		if (lhs.roomInfo == null && rhs.roomInfo == null)
		{
			result = 0;
			return true;
		}
		return false;
	}

	[GameHotkey(GameInput.ActionType.NavUp, false, true)]
	public void NavigationUp()
	{
		switch (navigateMode)
		{
		case ENavMode.List:
			if (networkRoomList.GetCount() > 0)
			{
				// Moving up past the first row hands focus to the first header column.
				networkRoomList.selectedIndex--;
				if (networkRoomList.selectedIndex < 0)
				{
					networkRoomList.selectedIndex = -1;
					indexHeaderSelection.value = 0;
					navigateMode = ENavMode.Header;
				}
			}
			break;
		}
	}

	[GameHotkey(GameInput.ActionType.NavDown, false, true)]
	public void NavigationDown()
	{
		switch (navigateMode)
		{
		case ENavMode.Header:
			// The header hands focus to the first row only when the list has rooms.
			if (networkRoomList.GetCount() > 0)
			{
				indexHeaderSelection.value = -1;
				networkRoomList.selectedIndex = 0;
				navigateMode = ENavMode.List;
			}
			break;
		case ENavMode.List:
			if (networkRoomList.GetCount() > 0)
			{
				networkRoomList.selectedIndex++;
				if (networkRoomList.selectedIndex >= networkRoomList.GetCount())
				{
					// Moving down stops at the last row instead of wrapping.
					networkRoomList.selectedIndex = networkRoomList.GetCount() - 1;
				}
			}
			break;
		}
	}

	[GameHotkey(GameInput.ActionType.NavLeft, false, true)]
	public void NavigationLeft()
	{
		if (navigateMode == ENavMode.Header)
		{
			indexHeaderSelection.value--;
			if (indexHeaderSelection.value < 0)
			{
				indexHeaderSelection.value = 0;
			}
		}
	}

	[GameHotkey(GameInput.ActionType.NavRight, false, true)]
	public void NavigationRight()
	{
		if (navigateMode == ENavMode.Header)
		{
			indexHeaderSelection.value++;
			// Clamped to 4, the last of the five sort columns.
			if (indexHeaderSelection.value > 4)
			{
				indexHeaderSelection.value = 4;
			}
		}
	}

	public void NavigationSubmit()
	{
		switch (navigateMode)
		{
		case ENavMode.List:
			OnJoinPress();
			break;
		case ENavMode.Header:
			SubmitSort(indexHeaderSelection.value);
			break;
		}
	}

	public void NavigationCancel()
	{
		GarageGUIState.ExitToGarage();
	}

	public void NavigationJoinByPass()
	{
		OnJoinPassPress();
	}

	public void NavigationCreateRoom()
	{
		OnCreateRoomPress();
	}

	public void NavigationEnableCrossMP()
	{
		OnEnableCrossMpPress();
	}

	public void NavigationEnableWorkshop()
	{
		OnEnableWorkshopPress();
	}

	private void SubmitSort(int index)
	{
		// Only indexes of real sort columns trigger a sort; -1 from a list click does nothing.
		if (index >= 0 && index < Enum.GetValues(typeof(ESortMode)).Length)
		{
			ToggleSorter((ESortMode)index);
			Resort();
		}
	}
}
