/*
 * Builds the post-race network results screen. Fill merges a subroom's validated results with its
 * raw room results, sets the mode and point labels, and turns each player into a bound list row
 * numbered by position. Each row fills in its nickname and avatar, and callbacks may overwrite
 * those bound values later. While the screen is active the player's car controls are blocked, and
 * a single exit hint closes it.
 */
using System;
using Binding;
using Binding.Base;
using DI;
using GameOverlay;
using SyncMultiplayer;
using System.Collections.Generic;
using UnityEngine;

namespace HUD
{
	[GameHotkeyBlocker]
	public class UIPostCombatNetworkContext : BaseBindingBehaviourTarget
	{
		/// <summary>
		/// One bound row of the results list. All values are set in the constructor, and the avatar
		/// stays the default sprite until the overlay's avatar request calls back.
		/// </summary>
		public class PlayerInRoomResultItem : BaseListElementData
		{
			private PlayerId m_id;
			private readonly StringProperty m_name = new StringProperty();
			private readonly IntProperty m_number = new IntProperty();
			private readonly BoolProperty m_self = new BoolProperty();
			private readonly StringProperty m_result = new StringProperty();
			private readonly BoolProperty m_disqualified = new BoolProperty();
			private readonly BoolProperty m_showPlatformIcon = new BoolProperty();
			private readonly IntProperty m_platform = new IntProperty();
			private readonly SpriteProperty m_avatar = new SpriteProperty();
			private readonly BoolProperty m_winer = new BoolProperty();

			public PlayerInRoomResultItem(int number, PlayerId playerId, string nickName, string result, bool isLocal, bool disqualified)
			{
				m_number.value = number;
				// Only row number 1 can be the winner, and only if it finished. A first row with
				// an unfinished result is marked disqualified and not a winner.
				m_winer.value = !disqualified && number == 1;
				if (m_id != playerId)
				{
					m_id = playerId;
					var p = NetworkController.InstanceGame.FindPlayer(playerId);
					// A player still present in the network game supplies an already filtered
					// nickname. Otherwise the cached filtered text is used now, and the callback
					// can replace it later.
					if (p != null)
					{
						m_name.value = p.FilteredNickName;
					}
					else
					{
						m_name.value = Overlay.instance.GetFilteredCachedText(TextFilterType.Nickname, playerId.platform,
							nickName, _ => { m_name.value = _; });
					}
				}

				m_result.value = result;
				m_self.value = isLocal;
				m_disqualified.value = disqualified;

				var platform = playerId.platform;
				// The platform icon needs both cross-platform play enabled globally and
				// UserPlatform to report that this player's platform shows an icon.
				m_showPlatformIcon.value = NetworkController.InstanceGame.IsCrossPlatformGloballyEnabled() &&
				                            UserPlatform.IsNeedShowLocalPlatformIcon(platform);
				m_platform.value = (int) platform;

				// The default avatar is set first so the row has a sprite while the avatar request
				// is pending.
				SetSprite(m_avatar, GameManager.instance.defaultAvatar);
				Overlay.instance.RequestUserAvatarAndName(playerId, OnLoadedAvatar, AvatarSize.Small);
			}

			private void OnLoadedAvatar(PlayerId id, string name, Texture2D texture)
			{
				SetSprite(m_avatar, texture);
			}

			private void SetSprite(SpriteProperty property, Texture2D texture)
			{
				// A null texture falls back to the default avatar. The new sprite covers the whole
				// texture with its pivot at the centre.
				var t = texture ?? GameManager.instance.defaultAvatar;
				property.value = Sprite.Create(t, new Rect(0f, 0f, t.width, t.height), Vector2.one * 0.5f);
			}
		}

		private readonly ListProperty m_playersList = new ListProperty();
		private readonly StringProperty m_subroomMode = new StringProperty();
		private readonly StringProperty m_config = new StringProperty();

		[SerializeField]
		private UIRaceHintsContext m_hints;

		private void Awake()
		{
			// Uses the inspector-assigned hints context, or else the first one found in children.
			// It can still be missing, which Start checks.
			if(m_hints == null)
			{
				m_hints = this.GetComponentInChildren<UIRaceHintsContext>();
			}
		}

		private void Start()
		{
			if (m_hints)
			{
				// Replaces any existing hints with one exit hint on the cancel action that calls
				// Close.
				m_hints.Clear();
				m_hints.AddElement(LocalizationKeys.nav_hint_exit.Localized(), GameInput.ActionType.NavCancelBtnB, Close);
			}
		}

		protected override void OnActivate()
		{
			base.OnActivate();
			BringForwardByDepth();
			// While the screen is active the car ignores player input. OnDeactivate lifts the
			// block before the base deactivation runs.
			if (PlayerCarControl.instance)
			{
				PlayerCarControl.instance.SetBlockControl(true);
			}
		}

		protected override void OnDeactivate()
		{
			if (PlayerCarControl.instance)
			{
				PlayerCarControl.instance.SetBlockControl(false);
			}
			base.OnDeactivate();
		}

		protected override bool OnEscape()
		{
			// Reports escape as handled without hiding, so leaving goes through Close from the
			// exit hint.
			return true;
		}

		public void Close()
		{
			Hide();
		}

		public void Fill(SubroomInfo info)
		{
			// Validated results come first in their given order. Room results are appended only
			// for players not already present. Example: validated [A, B] and room results {B, C}
			// give rows A=1, B=2, C=3.
			var players = new List<ValidatedRoomResult>(info.validatedResults);
			foreach (var subroomInfoRaceResult in info.roomResults)
			{
				bool findPlayer = false;
				foreach (var validatedRoomResult in players)
				{
					if (validatedRoomResult.playerId == subroomInfoRaceResult.Key)
					{
						findPlayer = true;
						break;
					}
				}

				if (!findPlayer)
				{
					players.Add(new ValidatedRoomResult(subroomInfoRaceResult.Key, subroomInfoRaceResult.Value));
				}
			}

			m_subroomMode.value =
				LocalizationKeys.network_room_mode_.AddLocalized(info.settings.subroomMode.ToString().ToLower());
			m_config.value = info.settings.pointName;
			// Clearing before refilling makes a second Fill replace the rows rather than add to
			// them.
			m_playersList.Clear();
			for (var i = 0; i < players.Count; ++i)
			{
				var roomResult = players[i];

				var nickName = info.GetFilteredNickName(roomResult.playerId);

				var isLocal = NetworkController.InstanceGame.LocalPlayer.PlayerId == roomResult.playerId;
				// A row counts as disqualified when its result is not finished.
				var item = new PlayerInRoomResultItem(i + 1, roomResult.playerId, nickName,
					roomResult.result.asString,
					isLocal, !roomResult.result.isFinished);
				m_playersList.Add(item);
			}
		}
	}
}
