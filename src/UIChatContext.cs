/*
 * Drives an in-game chat panel. It shows messages from the main, room and private network channels
 * and sends typed text to the target picked in a dropdown. It also keeps an ignore list, a
 * per-user context menu and a font size setting. Network handlers are registered only when the
 * game engine start event fires, and each incoming message goes through Handler, which drops
 * ignored authors, tells apart duplicate nicknames and formats the line. A two-way nickname/id
 * cache filled by incoming messages turns nicknames in outgoing text into links and maps clicked
 * links back to nicknames. Each frame Update decides who holds the game input lock and, in race
 * mode, fades the panel in and out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using chats;
using DI;
using GameOverlay;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Execution order 1 makes Unity run this component's event functions after those of scripts at the
/// default order 0; the pointer handlers only track hover for the race-mode fade.
/// </summary>
[DefaultExecutionOrder(1)]
public class UIChatContext : Binding.Base.BaseBindingBehaviourTarget, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	/// <summary>
	/// The main target is created before the target dropdown listener is attached, so that first
	/// AddTarget does not reach OnSelectedTarget. m_initialized is set just before the final
	/// SetVisible(false) because SetVisible ignores calls until then, so the panel starts hidden
	/// until SetActive is called.
	/// </summary>
	private void Awake()
	{
		m_canvasGroup = base.GetComponentInChildren<CanvasGroup>(true);
		m_prefs = DependencyInjector.Resolve<GamePrefs>();
		BaseGameState.escapeHandlers += this.EscapeHandled;
		GameEvents.OnGameEngineStart.Subscribe(GameEventFlag.OneCall, new GameEventHandler<GameEvents.EventInfo>(this.OnGameEngineStart));
		Overlay.OnUserNameUpdate.Subscribe(GameEventFlag.Global, new GameEventHandler<Overlay.UserInfo>(this.OnUserNameUpdate_Overplay));
		this.m_setectedTarget = this.SafeGetMainTargetItem();
		this.m_targetDropdown.onValueChanged.AddListener(new UnityAction<int>(this.OnSelectedTarget));
		this.m_fontSizeDropdown.ClearOptions();
		this.m_fontSizeDropdown.AddOptions(new List<string>
		{
			"16",
			"18",
			"20",
			"22",
			"24"
		});
		this.m_fontSizeDropdown.onValueChanged.AddListener(new UnityAction<int>(this.OnChangeFontSize));
		Canvas componentInParent = base.gameObject.GetComponentInParent<Canvas>();
		// A screen-space overlay canvas needs a null camera for the RectTransformUtility
		// conversion in OnClickLink; other render modes use the canvas camera.
		this.m_camera = ((componentInParent.renderMode == RenderMode.ScreenSpaceOverlay) ? null : componentInParent.worldCamera);
		TMPLink component = this.m_output.GetComponent<TMPLink>();
		if (component)
		{
			component.onClickLink += new Action<string, string, int>(this.OnClickLink);
		}
		Overlay.OnReady += new Action(this.ApplyFontSize);
		this.m_initialized = true;
		this.m_userMenu.SetActive(false);
		this.m_settingsMenu.SetActive(false);
		this.m_blackList.SetActive(false);
		this.SetVisible(false);
	}

	private void OnEnable()
	{
		this.DeselectInput();
		this.m_isHover = false;
	}

	private void OnDisable()
	{
		// Releases the input lock if either the input field or this panel holds it; DeselectInput
		// below also discards any unsent text.
		if (GameInput.InputManager.GetLockedInputObject() == this.m_inputField || GameInput.InputManager.GetLockedInputObject() == this)
		{
			GameInput.InputManager.LockInput(null);
		}
		this.DeselectInput();
	}

	/// <summary>
	/// Mirrors each subscription made in Awake and OnGameEngineStart.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		BaseGameState.escapeHandlers -= this.EscapeHandled;
		GameEvents.OnGameEngineStart.Unsubscribe(new GameEventHandler<GameEvents.EventInfo>(this.OnGameEngineStart));
		Overlay.OnUserNameUpdate.Unsubscribe(new GameEventHandler<Overlay.UserInfo>(this.OnUserNameUpdate_Overplay));
		NetworkChat.UnregisterHandler(NetworkChat.ChannelType.Main, new NetworkChat.ChatMessageHandler(this.MainHandler));
		NetworkChat.UnregisterHandler(NetworkChat.ChannelType.Room, new NetworkChat.ChatMessageHandler(this.MainHandler));
		NetworkChat.UnregisterHandler(NetworkChat.ChannelType.Private, new NetworkChat.ChatMessageHandler(this.PrivateHandler));
	}

	private void OnUserNameUpdate_Overplay(Overlay.UserInfo user)
	{
		// Only ids already in m_ignoreIds are updated, so a name reply for an id loaded in
		// PrivateConnectedHandler fills in its empty nickname and adds it to the ignore list
		// widget.
		if (this.m_ignoreIds.ContainsKey(user.userId))
		{
			this.AddToIgnoreList(user.userId, user.name);
		}
	}

	/// <summary>
	/// Main and Room share MainHandler, Private uses PrivateHandler, and the connected callback
	/// reloads the ignore list.
	/// </summary>
	private void OnGameEngineStart(GameEvents.EventInfo e)
	{
		NetworkChat.RegisterHandler(NetworkChat.ChannelType.Main, new NetworkChat.ChatMessageHandler(this.MainHandler));
		NetworkChat.RegisterHandler(NetworkChat.ChannelType.Room, new NetworkChat.ChatMessageHandler(this.MainHandler));
		NetworkChat.RegisterHandler(NetworkChat.ChannelType.Private, new NetworkChat.ChatMessageHandler(this.PrivateHandler));
		NetworkChat.RegisterConnectedHandler(NetworkChat.ChannelType.Private, new Action<NetworkChatNode>(this.PrivateConnectedHandler));
	}

	/// <summary>
	/// Showing requires m_active. In a race mode other than SyncNetFreerideRaceModeState the
	/// chatSingleplayer preference decides instead: active with chatSingleplayer false keeps the
	/// panel hidden.
	/// </summary>
	public void SetVisible(bool visible)
	{
		if (!this.m_initialized)
		{
			return;
		}
		if (visible)
		{
			if (this.m_active)
			{
				BaseState baseState = States.mainCurrent;
				if (baseState is BaseRaceModeState && !(baseState is SyncNetFreerideRaceModeState))
				{
					visible = this.m_prefs.globals.chatSingleplayer;
				}
			}
			base.gameObject.SetActive(visible && this.m_active);
			return;
		}
		base.gameObject.SetActive(false);
	}

	/// <summary>
	/// On activation the main target is relabelled and the window is parented to the race or garage
	/// rect. In race mode alpha starts at 0, so Update fades it in only on hover, an open menu or
	/// input focus.
	/// </summary>
	public void SetActive(bool active, RectTransform zone)
	{
		this.m_active = active;
		this.m_raceMode = (States.mainCurrent is BaseRaceModeState);
		this.SetVisible(this.m_active);
		if (this.m_active)
		{
			this.RefreshMainTarget();
			RectTransformExtensions.TieToParent(this.m_chatWndRect, this.m_raceMode ? this.m_raceRect : this.m_garageRect);
			this.m_canvasGroup.alpha = (float)(this.m_raceMode ? 0 : 1);
			this.m_outputScrollbar.value = 0f;
		}
	}

	/// <summary>
	/// The first list entry is the main channel target, created on demand with an invalid id;
	/// OnSubmitInputHandle treats an invalid id as a channel message.
	/// </summary>
	private UIChatContext.TargetItem SafeGetMainTargetItem()
	{
		if (this.m_targetList.Count > 0)
		{
			return this.m_targetList[0];
		}
		return this.AddTarget(PlayerId.Invalid, LocalizationKeys.cht_global.Localized(), NetworkChat.ChannelType.Main);
	}

	/// <summary>
	/// Changes the main entry in place: Room in SyncNetFreerideRaceModeState, otherwise Main, with
	/// other race modes also passing the chatSingleplayer preference to NetworkChat.SetMainState.
	/// RefreshShownValue is needed because the option object changed while the dropdown value did
	/// not.
	/// </summary>
	private void RefreshMainTarget()
	{
		UIChatContext.TargetItem targetItem = this.SafeGetMainTargetItem();
		BaseState baseState = States.mainCurrent;
		bool flag = baseState is BaseRaceModeState;
		if (baseState is SyncNetFreerideRaceModeState)
		{
			targetItem.text = LocalizationKeys.cht_room.Localized().ToUpper();
			targetItem.channel = NetworkChat.ChannelType.Room;
		}
		else
		{
			if (flag)
			{
				NetworkChat.SetMainState(this.m_prefs.globals.chatSingleplayer);
			}
			targetItem.text = LocalizationKeys.cht_global.Localized().ToUpper();
			targetItem.channel = NetworkChat.ChannelType.Main;
		}
		this.m_targetDropdown.RefreshShownValue();
	}

	/// <summary>
	/// The local player's own id is refused with null. Otherwise every dropdown option is rebuilt
	/// from m_targetList and the new entry is selected, which, once the listener is attached, runs
	/// OnSelectedTarget. The dropdown is interactable only with at least two targets, for example
	/// main plus one private chat.
	/// </summary>
	private UIChatContext.TargetItem AddTarget(PlayerId id, string nick, NetworkChat.ChannelType channel)
	{
		if (!id.IsInvalid && id == Overlay.playerId)
		{
			return null;
		}
		UIChatContext.TargetItem targetItem = new UIChatContext.TargetItem(id, UIUtils.ConvertNGUIToTMPTags(nick), channel);
		this.m_targetList.Add(targetItem);
		this.m_targetDropdown.ClearOptions();
		this.m_targetDropdown.AddOptions(new List<TMP_Dropdown.OptionData>(this.m_targetList.ToArray()));
		this.m_targetDropdown.value = this.m_targetList.Count - 1;
		this.m_targetDropdown.RefreshShownValue();
		this.m_targetDropdown.interactable = (this.m_targetList.Count > 1);
		return targetItem;
	}

	/// <summary>
	/// index is read as a MenuAction value, and the menu closes for every action. Ignore stores the
	/// nickname with the overlay, adds the entry locally and saves the id under user data key "i";
	/// Private opens a target only if none with that id exists yet.
	/// </summary>
	public void OnProcUserMenu(int index)
	{
		this.HideUserMenu();
		UIChatContext.MenuAction menuAction = (UIChatContext.MenuAction)index;
		switch (menuAction)
		{
		case UIChatContext.MenuAction.Ignore:
			Overlay.instance.SetUserName(this.m_userMenuId, this.m_userMenuNick);
			this.AddToIgnoreList(this.m_userMenuId, this.m_userMenuNick);
			NetworkChat.AddUserData("i", this.m_userMenuId.ToString());
			return;
		case UIChatContext.MenuAction.OverlayProfile:
			Overlay.instance.ShowProfile(this.m_userMenuId);
			return;
		case UIChatContext.MenuAction.Private:
			if (this.m_targetList.Find((UIChatContext.TargetItem x) => x.id == this.m_userMenuId) == null)
			{
				this.AddTarget(this.m_userMenuId, this.m_userMenuNick, NetworkChat.ChannelType.Private);
				return;
			}
			break;
		case UIChatContext.MenuAction.Unignore:
			this.RemoveFromIgnoreList(this.m_userMenuId);
			return;
		default:
			GameLog.Print(AlertLevel.Error, "System", "Unknown chat user action: " + menuAction, null);
			break;
		}
	}

	/// <summary>
	/// The index matches m_targetList order because the options are rebuilt from that list. Focus
	/// is requested now and again one frame later.
	/// </summary>
	private void OnSelectedTarget(int index)
	{
		this.m_setectedTarget = this.m_targetList[index];
		if (base.isActiveAndEnabled)
		{
			this.SelectInput();
			base.StartCoroutine(this.SetFocusInput());
		}
	}

	/// <summary>
	/// True while any sub-menu or either dropdown list is open; Update uses it for the input lock
	/// and the race-mode fade.
	/// </summary>
	private bool IsActiveAnyMenu()
	{
		return this.m_blackList.activeSelf || this.m_userMenu.activeSelf || this.m_settingsMenu.activeSelf || this.IsOpenedDropdown(this.m_targetDropdown) || this.IsOpenedDropdown(this.m_fontSizeDropdown);
	}

	private void Update()
	{
		// Enter submits when the field was focused as of the previous check. In race mode, when
		// NavSelectBtnA is not registered as a hotkey, Enter instead focuses the field.
		if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
		{
			if (this.m_isFocusedInput)
			{
				this.OnSubmitInputHandle(this.m_inputField.text.Trim());
			}
			else if (this.m_raceMode && !HotkeyManager.IsHokeyRegistered(GameInput.ActionType.NavSelectBtnA))
			{
				this.SelectInput();
			}
		}
		// While a menu is open the panel holds the lock; the focus check below runs afterwards and
		// hands the lock to the input field when it is focused.
		if (this.IsActiveAnyMenu())
		{
			if (GameInput.InputManager.GetLockedInputObject() != this)
			{
				GameInput.InputManager.LockInput(this);
			}
		}
		else if (GameInput.InputManager.GetLockedInputObject() == this)
		{
			GameInput.InputManager.LockInput(null);
		}
		this.m_isFocusedInput = this.m_inputField.isFocused;
		if (this.m_isFocusedInput)
		{
			if (GameInput.InputManager.GetLockedInputObject() != this.m_inputField)
			{
				GameInput.InputManager.LockInput(this.m_inputField);
			}
		}
		else if (GameInput.InputManager.GetLockedInputObject() == this.m_inputField)
		{
			GameInput.InputManager.LockInput(null);
		}
		if (this.m_raceMode && this.m_active)
		{
			bool isPointedOrMenuOpen = this.m_isHover || this.IsActiveAnyMenu();
			float targetAlpha = (this.m_isFocusedInput | isPointedOrMenuOpen) ? 1f : 0f;
			// Alpha moves 5 units per second of unscaled time, so a full fade takes 0.2 s and
			// still runs when the time scale is 0.
			float maxDelta = Time.unscaledDeltaTime * 5f;
			this.m_canvasGroup.alpha = Mathf.MoveTowards(this.m_canvasGroup.alpha, targetAlpha, maxDelta);
		}
	}

	public void OnClickLink(string linkId, string linkText, int btn)
	{
		// Link ids are player ids, and the cached nickname for that id is preferred over the link
		// text. A btn of 1 opens the user menu at the mouse; any other value puts "nick, " in the
		// input and focuses it.
		PlayerId.TryParse(linkId, out this.m_userMenuId);
		if (!this.m_lastIdsNick.TryGetValue(this.m_userMenuId, out this.m_userMenuNick))
		{
			this.m_userMenuNick = linkText;
		}
		if (btn == 1)
		{
			Vector3 zero = Vector3.zero;
			RectTransformUtility.ScreenPointToWorldPointInRectangle(base.transform as RectTransform, Input.mousePosition, this.m_camera, out zero);
			this.ShowUserMenu(zero);
			return;
		}
		this.m_inputField.text = this.m_userMenuNick + ", ";
		this.SelectInput();
		base.StartCoroutine(this.SetFocusInput());
	}

	/// <summary>
	/// Calls SelectInput again one frame after it was first requested.
	/// </summary>
	private IEnumerator SetFocusInput()
	{
		yield return null;
		this.SelectInput();
		yield break;
	}

	public void HideUserMenu()
	{
		this.m_userMenu.SetActive(false);
	}

	/// <summary>
	/// Buttons are matched to MenuAction by child index, so their order under the menu must follow
	/// the enum. With the blacklist open, Ignore and Private are hidden and Unignore shown; without
	/// it, the reverse. OverlayProfile and any extra buttons always show.
	/// </summary>
	private void ShowUserMenu(Vector3 worldPoint)
	{
		this.m_userMenu.SetActive(true);
		this.m_userMenu.transform.position = worldPoint;
		Button[] componentsInChildren = this.m_userMenu.GetComponentsInChildren<Button>(true);
		bool activeSelf = this.m_blackList.activeSelf;
		bool flag = false;
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			switch ((UIChatContext.MenuAction)i)
			{
			case UIChatContext.MenuAction.Ignore:
				flag = !activeSelf;
				break;
			case UIChatContext.MenuAction.Private:
				flag = !activeSelf;
				break;
			case UIChatContext.MenuAction.Unignore:
				flag = activeSelf;
				break;
			default:
				flag = true;
				break;
			}
			componentsInChildren[i].gameObject.SetActive(flag);
		}
	}

	/// <summary>
	/// Stored sizes below 16 are raised to 16, and the dropdown selects the option whose text
	/// equals the size, so 20 selects index 2.
	/// </summary>
	private void ApplyFontSize()
	{
		int fontSize = this.m_prefs.globals.chatFont;
		if (fontSize < 16)
		{
			fontSize = 16;
		}
		string strSize = fontSize.ToString();
		int value = this.m_fontSizeDropdown.options.FindIndex((Dropdown.OptionData x) => x.text == strSize);
		this.m_fontSizeDropdown.value = value;
		this.SetFontSize(fontSize);
	}

	private void OnChangeFontSize(int index)
	{
		// Option texts are the numeric sizes added in Awake, so parsing yields the size, which is
		// saved to prefs and applied.
		int num = int.Parse(this.m_fontSizeDropdown.options[index].text);
		this.m_prefs.globals.chatFont = num;
		this.SetFontSize(num);
	}

	private void SetFontSize(int fontSize)
	{
		this.m_output.SetFontSize(fontSize);
		this.m_inputField.textComponent.fontSize = (float)fontSize;
	}

	public void ToggleVisibleSettingsMenu()
	{
		this.m_settingsMenu.SetActive(!this.m_settingsMenu.activeSelf);
	}

	/// <summary>
	/// Closes one layer per Escape, innermost first: user menu, blacklist, settings menu with its
	/// font dropdown, target dropdown, then input focus. Returns false when inactive or when
	/// nothing was open, leaving the Escape unhandled here.
	/// </summary>
	private bool EscapeHandled()
	{
		if (!base.isActiveAndEnabled)
		{
			return false;
		}
		if (this.m_userMenu.activeSelf)
		{
			this.HideUserMenu();
			return true;
		}
		if (this.m_blackList.activeSelf)
		{
			this.HideBlackList();
			return true;
		}
		if (this.m_settingsMenu.activeSelf)
		{
			if (this.IsOpenedDropdown(this.m_fontSizeDropdown))
			{
				this.m_fontSizeDropdown.Hide();
			}
			this.m_settingsMenu.SetActive(false);
			return true;
		}
		if (this.IsOpenedDropdown(this.m_targetDropdown))
		{
			this.m_targetDropdown.Hide();
			return true;
		}
		if (this.m_isFocusedInput)
		{
			this.DeselectInput();
			return true;
		}
		return false;
	}

	private void AddToIgnoreList(PlayerId id, string nickName)
	{
		// Assigning by key means a repeated ignore of the same id updates its name and does not
		// throw.
		this.m_ignoreIds[id] = nickName;
		this.m_ignoreList.SafeAddItem(this, id, UIUtils.ConvertNGUIToTMPTags(nickName));
	}

	/// <summary>
	/// Removes the id from user data, from the Handler filter and from the widget. Only removal
	/// refreshes the widget at once; additions appear when ShowBlackList applies changes.
	/// </summary>
	public void RemoveFromIgnoreList(PlayerId id)
	{
		NetworkChat.RemoveUserData("i", id.ToString());
		this.m_ignoreIds.Remove(id);
		this.m_ignoreList.SafeRemoveItem(id);
		this.m_ignoreList.ApplyChangeList();
	}

	/// <summary>
	/// Keeps both directions of the cache; a nickname reused by another id replaces the earlier
	/// mapping.
	/// </summary>
	private void CacheNidckId(PlayerId id, string nickName)
	{
		this.m_lastNickIds[nickName] = id;
		this.m_lastIdsNick[id] = nickName;
	}

	/// <summary>
	/// Caches the local player's own nickname, then rebuilds the ignore filter from the ids stored
	/// under user data key "i". Names start empty and are filled in when OnUserNameUpdate_Overplay
	/// gets the requested names; unparsable or invalid ids are skipped.
	/// </summary>
	private void PrivateConnectedHandler(NetworkChatNode node)
	{
		this.CacheNidckId(Overlay.playerId, Overlay.instance.player.nickName);
		this.m_ignoreList.Clear();
		this.m_ignoreIds.Clear();
		foreach (string input in node.client.GetUserData("i"))
		{
			PlayerId playerId;
			if (PlayerId.TryParse(input, out playerId) && !playerId.IsInvalid)
			{
				this.m_ignoreIds[playerId] = "";
				Overlay.instance.RequestUserName(playerId);
			}
		}
	}

	private void PrivateHandler(NetworkChat.Message message)
	{
		this.Handler(message, true);
	}

	private void MainHandler(NetworkChat.Message message)
	{
		this.Handler(message, false);
	}

	private void Handler(NetworkChat.Message msg, bool isPrivate)
	{
		// Ignored authors are dropped before any caching.
		if (this.m_ignoreIds.ContainsKey(msg.authorId))
		{
			return;
		}
		string text = msg.author;
		if (!string.IsNullOrEmpty(text))
		{
			PlayerId right;
			// A nickname already cached for a different id gets the uid modulo 10000 appended: uid
			// 123456 gives "Nick#3456". That suffixed name is what gets cached.
			if (this.m_lastNickIds.TryGetValue(text, out right) && msg.authorId != right)
			{
				text = text + "#" + (msg.authorId.uid % 10000UL).ToString();
			}
			this.CacheNidckId(msg.authorId, text);
			text = UIUtils.ConvertNGUIColorToRich(text);
			// Own messages show bracketed in a fixed color with an optional linked recipient;
			// others become a clickable link, colored when private. An empty author leaves only
			// the message text.
			if (msg.isSelf)
			{
				text = string.Format("[{0}]", text);
				text = ChatTools.WrapColor(text, "E19F35");
				string text2 = msg.target;
				if (!string.IsNullOrEmpty(text2))
				{
					text2 = UIUtils.ConvertNGUIColorToRich(text2);
					text2 = string.Format("[{0}]", ChatTools.WrapLink(text2, msg.targetId));
					text = string.Format("{0}>{1}", text, ChatTools.WrapColor(text2, "F482FE"));
				}
			}
			else
			{
				text = string.Format("[{0}]", ChatTools.WrapLink(text, msg.authorId));
				if (isPrivate)
				{
					text = ChatTools.WrapColor(text, "F482FE");
				}
			}
			text += ": ";
		}
		// A non-clear colorTag puts a colored "||" marker before the line.
		if (msg.colorTag == Color.clear)
		{
			this.RecvMessage(text + msg.message);
			return;
		}
		this.RecvMessage(ChatTools.WrapColor("||", msg.colorTag) + text + msg.message);
	}

	private void RecvMessage(string message)
	{
		this.m_output.AddLine(UIUtils.ConvertNGUIToTMPTags(message));
	}

	private void OnSubmitInputHandle(string text)
	{
		// The field is cleared and unfocused before any early return, so every submit leaves it
		// empty.
		this.m_inputField.text = string.Empty;
		this.DeselectInput();
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		if (this.ProcCommand(text))
		{
			return;
		}
		// Words split on commas and spaces are deduplicated, and each one matching a cached
		// nickname has its occurrences replaced with a link to that id.
		HashSet<string> hashSet = new HashSet<string>(text.Split(new char[]
		{
			',',
			' '
		}));
		foreach (string text2 in hashSet)
		{
			PlayerId id;
			if (this.m_lastNickIds.TryGetValue(text2, out id))
			{
				text = text.Replace(text2, ChatTools.WrapLink(text2, id));
			}
		}
		// An invalid target id sends to the target's channel. Otherwise the text goes as a private
		// message, and a NoMessageReceivers error adds a localized offline notice naming the
		// target.
		if (this.m_setectedTarget.id.IsInvalid)
		{
			NetworkChat.Say(this.m_setectedTarget.channel, text);
		}
		else
		{
			NetworkChat.Say(NetworkChat.ChannelType.Private, text, this.m_setectedTarget.id, this.m_setectedTarget.text, delegate(ChsOutcomingMessageDTO e)
			{
				if (e.Type == ChsOutcomingMessageTypes.Error)
				{
					if (ChsErrorInfoDTO.Parser.ParseFrom(e.Content).ErrorType == ChsErrorTypes.NoMessageReceivers)
					{
						NetworkChat.RecvMessage(NetworkChat.ChannelType.Private, NetworkChat.Message.SystemMessage(LocalizationKeys.cht_user_offline.LocalizedFormat(new object[]
						{
							this.m_setectedTarget.text
						}), NetworkChat.MessageContext.Unknown));
						return;
					}
				}
			});
		}
		this.m_outputScrollbar.value = 0f;
	}

	/// <summary>
	/// Called only with non-empty text, so reading the first character does not throw. Only "/bl"
	/// is recognized; any other text, slash-prefixed or not, is sent as chat.
	/// </summary>
	private bool ProcCommand(string input)
	{
		if (input[0] == '/' && input == "/bl")
		{
			this.ShowBlackList();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sets the focus flag at once instead of waiting for Update to read isFocused, and takes the
	/// input lock for the field.
	/// </summary>
	private void SelectInput()
	{
		this.m_isFocusedInput = true;
		this.m_inputField.ActivateInputField();
		this.m_inputField.MoveTextEnd(false);
		if (GameInput.InputManager.GetLockedInputObject() != this.m_inputField)
		{
			GameInput.InputManager.LockInput(this.m_inputField);
		}
	}

	/// <summary>
	/// Also discards unsent text, which happens on enable, disable, submit and Escape.
	/// </summary>
	private void DeselectInput()
	{
		this.m_isFocusedInput = false;
		this.m_inputField.text = string.Empty;
		this.m_inputField.DeactivateInputField(false);
		if (GameInput.InputManager.GetLockedInputObject() == this.m_inputField)
		{
			GameInput.InputManager.LockInput(null);
		}
	}

	/// <summary>
	/// Unity's dropdown creates a "Blocker" object under the canvas when shown; a click on it then
	/// also toggles the settings menu.
	/// </summary>
	public void ShowTextSizeMenu()
	{
		if (this.m_textSizeSettingRect)
		{
			this.m_fontSizeDropdown.transform.position = this.m_textSizeSettingRect.position;
		}
		this.m_fontSizeDropdown.Show();
		Canvas componentInParent = base.GetComponentInParent<Canvas>();
		if (componentInParent)
		{
			Transform transform = componentInParent.transform.Find("Blocker");
			if (transform)
			{
				Button component = transform.GetComponent<UnityEngine.UI.Button>();
				if (component)
				{
					component.onClick.AddListener(new UnityAction(this.ToggleVisibleSettingsMenu));
				}
			}
		}
	}

	/// <summary>
	/// Applying pending ignore list changes shows entries added by AddToIgnoreList.
	/// </summary>
	public void ShowBlackList()
	{
		this.m_settingsMenu.SetActive(false);
		this.m_blackList.SetActive(true);
		this.m_ignoreList.ApplyChangeList();
	}

	public void HideBlackList()
	{
		this.m_blackList.SetActive(false);
	}

	public void ShowLastPlayed()
	{
		this.m_settingsMenu.SetActive(false);
		Overlay.instance.ShowLastPlayed();
	}

	/// <summary>
	/// A dropdown counts as open while its "Dropdown List" child exists, which Unity creates while
	/// the list is shown; both overloads apply the same test.
	/// </summary>
	private bool IsOpenedDropdown(Dropdown dropdown)
	{
		return dropdown && dropdown.isActiveAndEnabled && dropdown.interactable && dropdown.transform.Find("Dropdown List");
	}

	private bool IsOpenedDropdown(TMP_Dropdown dropdown)
	{
		return dropdown && dropdown.isActiveAndEnabled && dropdown.interactable && dropdown.transform.Find("Dropdown List");
	}

	/// <summary>
	/// Hover keeps the race-mode panel visible in Update.
	/// </summary>
	public void OnPointerEnter(PointerEventData eventData)
	{
		this.m_isHover = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.m_isHover = false;
	}

	[SerializeField]
	private TMPOutput m_output;

	[SerializeField]
	private TMP_InputField m_inputField;

	[SerializeField]
	private Scrollbar m_outputScrollbar;

	[SerializeField]
	private TMP_Dropdown m_targetDropdown;

	[SerializeField]
	private Dropdown m_fontSizeDropdown;

	[SerializeField]
	private GameObject m_userMenu;

	[SerializeField]
	private GameObject m_settingsMenu;

	[SerializeField]
	private GameObject m_blackList;

	[SerializeField]
	private ChatIgnoreList m_ignoreList;

	[Header("Rects"), SerializeField]
	private RectTransform m_chatWndRect;

	[SerializeField]
	private RectTransform m_garageRect;

	[SerializeField]
	private RectTransform m_raceRect;

	[SerializeField]
	private RectTransform m_textSizeSettingRect;

	private string m_userMenuNick = "";

	/// <summary>
	/// Player that the user menu or the last clicked link refers to; OnProcUserMenu acts on it.
	/// </summary>
	private PlayerId m_userMenuId;

	/// <summary>
	/// Target that OnSubmitInputHandle sends to; set in Awake and on dropdown changes.
	/// </summary>
	private UIChatContext.TargetItem m_setectedTarget;

	/// <summary>
	/// Backing list for the target dropdown; index 0 is the main channel.
	/// </summary>
	private List<UIChatContext.TargetItem> m_targetList = new List<UIChatContext.TargetItem>();

	/// <summary>
	/// Ignored ids mapped to nicknames; an entry stays empty until its name arrives.
	/// </summary>
	private Dictionary<PlayerId, string> m_ignoreIds = new Dictionary<PlayerId, string>();

	/// <summary>
	/// Nickname-to-id half of the cache written by CacheNidckId; m_lastIdsNick is the reverse.
	/// </summary>
	private Dictionary<string, PlayerId> m_lastNickIds = new Dictionary<string, PlayerId>();

	private Dictionary<PlayerId, string> m_lastIdsNick = new Dictionary<PlayerId, string>();

	private CanvasGroup m_canvasGroup;

	private Camera m_camera;

	private GamePrefs m_prefs;

	/// <summary>
	/// Set in SetActive; enables the race-mode fade and Enter-to-focus.
	/// </summary>
	private bool m_raceMode;

	private bool m_isFocusedInput;

	private bool m_isHover;

	private bool m_active;

	private bool m_initialized;

	/// <summary>
	/// Dropdown option that also carries the id and channel to send to.
	/// </summary>
	private class TargetItem : TMP_Dropdown.OptionData
	{
		public TargetItem(PlayerId id, string name, NetworkChat.ChannelType channel) : base(name)
		{
			this.id = id;
			this.channel = channel;
		}

		public PlayerId id;

		public NetworkChat.ChannelType channel;
	}

	/// <summary>
	/// Values double as user menu button child indices and as OnProcUserMenu arguments.
	/// </summary>
	public enum MenuAction
	{
		Ignore,
		OverlayProfile,
		Private,
		Unignore
	}
}
