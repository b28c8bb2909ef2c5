/*
 * Converts a player's id, car, profile, name, visual setup, cross-play mask and subscription flag
 * to and from one object-typed user variable that other room members can read. ToSfsVariables
 * writes all these fields into a single reused object under one key, and the User constructor
 * reads them back. Vote lives in its own user variable and is only read here.
 */
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Util;

using GameOverlay;

namespace SyncMultiplayer {
	public class SmartfoxPlayerProperties {
		private const string PLAYER_SETTINGS_KEY = "9";

		private const string PARAM_PLAYER_ID = "1";
		private const string PARAM_CARD_ID = "2";
		private const string PARAM_PROFILE_ID = "3";
		private const string PARAM_VISUAL_SETTINGS = "4";
		private const string PARAM_PROFILE_SETTINGS = "5";
		private const string PARAM_PLAYER_NAME = "6";

		private const string PARAM_VOTE_VALUE = "v";
		public const string CROSS_PLAY_MASK = "x";
		public const string PARAM_SUBSCRIPTION = "s";

		private int m_crossPlayMask = 0;

		public PlayerId PlayerID { get; set; }
		public int CarId { get; set; }
		public int ProfileId { get; set; }
		public string Name { get; set; }
		public CarVisualManager.VisualSettings VisualSettings { get; set; }
		public ProfilesInfo.Profile Profile { get; set; }
		public bool? Vote { get; set; }
		public int CrossPlayMask {
			get { return m_crossPlayMask; }
			set { m_crossPlayMask = value; }
		}
		public bool Premium { get; set; }

		private SFSObject m_userSettingsSFSObject = new SFSObject();

		public SmartfoxPlayerProperties() {
		}
		
		/// <summary>
		/// Expects the settings variable to exist on the user; a player id that fails to parse
		/// leaves PlayerID at its default.
		/// </summary>
		public SmartfoxPlayerProperties(Sfs2X.Entities.User user) {
			var playerSettings = (SFSObject)user.GetVariable(PLAYER_SETTINGS_KEY).Value;
                        
			if (GameOverlay.PlayerId.TryParse(playerSettings.GetUtfString(PARAM_PLAYER_ID), out PlayerId playerId)) {
				PlayerID = playerId;
			}

			CarId = playerSettings.GetInt(PARAM_CARD_ID);
			ProfileId = playerSettings.GetInt(PARAM_PROFILE_ID);
			Name = playerSettings.GetUtfString(PARAM_PLAYER_NAME);
			VisualSettings = CustomTypes.DeserializeCarVS(playerSettings.GetByteArray(PARAM_VISUAL_SETTINGS).Bytes).MutateToLocalParts();
			Profile = CustomTypes.DeserializeCarProfile(playerSettings.GetByteArray(PARAM_PROFILE_SETTINGS).Bytes);
			// Vote is null when the user carries no vote variable.
			if (user.ContainsVariable(PARAM_VOTE_VALUE)) {
				Vote = user.GetVariable(PARAM_VOTE_VALUE).GetBoolValue();
			}
			else {
				Vote = null;
			}

			CrossPlayMask = playerSettings.GetInt(CROSS_PLAY_MASK);
			// A stored mask of zero or less falls back to the player id's platform mask, so 0
			// becomes PlayerID.platformMask.
			if (CrossPlayMask <= 0) {
				CrossPlayMask = PlayerID.platformMask;
			}

			Premium = playerSettings.GetBool(PARAM_SUBSCRIPTION);
		}

		public System.Collections.Generic.ICollection<UserVariable> ToSfsVariables() {
			// The same SFSObject is overwritten on each call, so every returned variable wraps
			// that one shared object.
			m_userSettingsSFSObject.PutUtfString(PARAM_PLAYER_ID, PlayerID.ToString());
			m_userSettingsSFSObject.PutInt(PARAM_CARD_ID, CarId);
			m_userSettingsSFSObject.PutInt(PARAM_PROFILE_ID, ProfileId);
			m_userSettingsSFSObject.PutInt(CROSS_PLAY_MASK, CrossPlayMask);
			m_userSettingsSFSObject.PutUtfString(PARAM_PLAYER_NAME, Name);
			m_userSettingsSFSObject.PutByteArray(PARAM_VISUAL_SETTINGS, new ByteArray(CustomTypes.SerializeCarVS(VisualSettings)));
			m_userSettingsSFSObject.PutByteArray(PARAM_PROFILE_SETTINGS, new ByteArray(CustomTypes.SerializeCarProfile(Profile)));
			m_userSettingsSFSObject.PutBool(PARAM_SUBSCRIPTION, Premium);


			var userSettings = new SFSUserVariable(PLAYER_SETTINGS_KEY, m_userSettingsSFSObject, (int)VariableType.OBJECT);
			// Public, so other users in the room can read the settings.
			userSettings.IsPrivate = false;

			return new System.Collections.Generic.List<UserVariable>() { userSettings };
		}
	}
}
