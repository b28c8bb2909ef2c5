/*
 * Holds one multiplayer room's settings and converts them between a lobby listing's string
 * properties, live Sfs2X room variables and outgoing payloads. An instance is built from a
 * RoomSingleInfo's property dictionary or from an Sfs2X Room, where missing variables are read
 * through a placeholder that yields empty or -1 defaults. Several setters record the field's short
 * key in m_changedProps, so ToChangedSfsVariables sends only those fields and then clears the set.
 * The full-dump methods ToRoomSettings, ToSfsVariables and ToMasterServerRoomSettings clear the
 * set instead of reading it. The caption is run through the overlay's room-name filter, whose
 * result can be replaced later through a callback.
 */
using System;
using GameOverlay;
using static SyncMultiplayer.SmartfoxLobby;
using UnityEngine;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Serialization;

namespace SyncMultiplayer
{
	public class SmartfoxRoomOptions
	{
		public Sfs2X.Entities.Room Room { get; private set; }

		public string Version
		{
			set { m_Version = value; }
			get { return m_Version; }
		}

		/// <summary>
		/// Packs two masks into one int, with the initial mask in the high 16 bits and the current
		/// mask in the low 16 bits; only a differing value marks CROSS_PLAY_MASK as changed.
		/// </summary>
		int CrossPlayMask
		{
			set
			{
				if (m_crossPlayMask != value)
				{
					m_changedProps.Add(CROSS_PLAY_MASK);
					m_crossPlayMask = value;
				}
			}
			get { return m_crossPlayMask; }
		}

		/// <summary>
		/// The setter clips to AllMask and writes the value into both halves, so 0x5 becomes
		/// 0x00050005 and also resets the current mask; the getter returns the high half.
		/// </summary>
		public int InitialCrossPlayMask
		{
			set
			{
				value = value & GameOverlay.UserPlatform.AllMask;
				CrossPlayMask = value | value << 16;
			}
			get { return m_crossPlayMask >> 16; }
		}

		/// <summary>
		/// Keeps the high half, masked with 0x7fff0000 so bit 31 is dropped, and replaces the low
		/// half: 0x00050005 with a new value 0x1 gives 0x00050001.
		/// </summary>
		public int CurrentCrossPlayMask
		{
			set
			{
				value = value & GameOverlay.UserPlatform.AllMask;
				CrossPlayMask = (m_crossPlayMask & 0x7fff0000) | value;
			}
			get { return m_crossPlayMask & 0x0000ffff; }
		}

		/// <summary>
		/// Null is returned as "", so the serializers never write a null mod name.
		/// </summary>
		public string ModName
		{
			set { m_ModName = value; }
			get
			{
				if (!string.IsNullOrEmpty(m_ModName))
				{
					return m_ModName;
				}
				return "";
			}
		}

		/// <summary>
		/// Uses the attached room's live user count, or the listing's count when built from
		/// RoomSingleInfo; the result is never below 1.
		/// </summary>
		public int PlayerCount
		{
			get { return Mathf.Max(1, Room == null ? m_PlayerCount : Room.UserCount); }
		}

		/// <summary>
		/// Unlike MaxPlayers and the other compare-first setters, every assignment marks the key,
		/// even an unchanged value.
		/// </summary>
		public string Name
		{
			set
			{
				m_Name = value;
				m_changedProps.Add(NAME_KEY);
			}
			get { return m_Name; }
		}
		
		/// <summary>
		/// The setter stores the raw caption and refilters it; the getter returns the filtered
		/// text, while every serializer sends the raw m_Caption.
		/// </summary>
		public string Caption
		{
			set
			{
				m_Caption = value;
				FilterCaption();
				m_changedProps.Add(ROOM_CAPTION);
			}

			get { return m_filteredCaption; }
		}

		public string RoomPlayersList
		{
			set
			{
				m_roomPlayersList = value;
				m_changedProps.Add(ROOM_PLAYERS_LIST);
			}

			get { return m_roomPlayersList; }
		}

		/// <summary>
		/// Only a differing value marks MAX_USERS_KEY, but the new value is stored either way.
		/// </summary>
		public int MaxPlayers
		{
			set
			{
				if (m_MaxPlayers != value)
				{
					m_changedProps.Add(MAX_USERS_KEY);				
				}
				m_MaxPlayers = value;
			}
			get { return m_MaxPlayers; }
		}
		
		public int TrackID
		{
			set
			{
				if (m_TrackID != value)
				{
					m_changedProps.Add(TRACK_ID_KEY);
				}
				m_TrackID = value;
			}
			get { return m_TrackID; }
		}

		public NetworkRoomListItem.RoomSettingFlags RoomSettings
		{
			set
			{
				if (m_RoomSettings != value)
				{
					m_changedProps.Add(ROOM_SETTINGS);
				}

				m_RoomSettings = value;
			}
			get { return m_RoomSettings; }
		}

		public bool VoteMapLocked
		{
			set
			{
				if (m_VoteMapLocked != value)
				{
					m_changedProps.Add(VOTEMAP_LOCKROOM);
				}
				m_VoteMapLocked = value;
			}
			get { return m_VoteMapLocked; }
		}

		/// <summary>
		/// Single shared fallback that GetVar returns for any variable the room lacks.
		/// </summary>
		private static Sfs2X.Entities.Variables.RoomVariable m_zeroSettings = new NullRoomVariable();

		/// <summary>
		/// Keys assigned since the last serialization; ToChangedSfsVariables reads this set.
		/// </summary>
		private HashSet<string> m_changedProps = new HashSet<string>();
		/// <summary>
		/// Reused by every ToRoomSettings call, so each call rewrites the same object handed to
		/// earlier callers, including clones.
		/// </summary>
		private SFSObject m_settingsSFSObject = new SFSObject();
		
		public class NullRoomVariable : Sfs2X.Entities.Variables.RoomVariable
		{
			public bool IsPrivate { get; set; }
			public bool IsPersistent { get; set; }
			public string Name { get; set; }
			public VariableType Type { get; set; }
			public object Value { get; set; }
			public bool GetBoolValue()
			{
				return false;
			}

			public double GetDoubleValue()
			{
				return 0.0;
			}

			public int GetIntValue()
			{
				return -1;
			}

			public ISFSArray GetSFSArrayValue()
			{
				return null;
			}

			public Sfs2X.Entities.Data.ISFSObject GetSFSObjectValue()
			{
				return null;
			}

			public string GetStringValue()
			{
				return "";
			}

			public bool IsNull()
			{
				return true;
			}

			public Sfs2X.Entities.Data.ISFSArray ToSFSArray()
			{
				return null;
			}
		}
		
		public const string NAME_KEY = "n";
		public const string ROOM_CAPTION = "c";
		public const string ROOM_VERSION = "k";
		public const string CROSS_PLAY_MASK = "x";
		public const string ROOM_MODNAME = "j";
		public const string MAX_USERS_KEY = "m";
		public const string TRACK_ID_KEY = "2";
		public const string ROOM_SETTINGS = "s";
		public const string VOTEMAP_LOCKROOM = "l";
		public const string ROOM_PLAYERS_LIST = "o";

		string m_Version;
		int m_crossPlayMask;
		string m_ModName;
		int m_PlayerCount;
		string m_Name;
		string m_Caption;
		string m_filteredCaption;
		string m_roomPlayersList;
		int m_MaxPlayers;
		int m_TrackID;
		NetworkRoomListItem.RoomSettingFlags m_RoomSettings;		
		bool m_VoteMapLocked;

		public SmartfoxRoomOptions ()
		{
		}

		/// <summary>
		/// Room stays null here, so PlayerCount falls back to usersNumber. int.TryParse writes 0 on
		/// a missing or non-numeric value, and the settings are truncated to a byte, so "300"
		/// becomes 44.
		/// </summary>
		public SmartfoxRoomOptions ( SmartfoxLobby.RoomSingleInfo room )
		{
			string iStr = "";

			m_changedProps.Clear();

			m_Name = room.name;
			m_PlayerCount = room.usersNumber;

			room.properties.TryGetValue(ROOM_CAPTION, out m_Caption);
			room.properties.TryGetValue(ROOM_VERSION, out m_Version);
			room.properties.TryGetValue(ROOM_PLAYERS_LIST, out m_roomPlayersList);

			// iStr is reused; a missing key sets it to null, and int.TryParse(null) leaves 0.
			room.properties.TryGetValue(CROSS_PLAY_MASK, out iStr);
			int.TryParse(iStr, out m_crossPlayMask);
			if (m_crossPlayMask < 0)
			{
				m_crossPlayMask = 0;
			}

			room.properties.TryGetValue(ROOM_MODNAME, out m_ModName);

			room.properties.TryGetValue(MAX_USERS_KEY, out iStr);
			int.TryParse(iStr, out m_MaxPlayers);

			room.properties.TryGetValue(TRACK_ID_KEY, out iStr);
			int.TryParse(iStr,out m_TrackID);

			room.properties.TryGetValue(ROOM_SETTINGS, out iStr);
			int iSettings;
			int.TryParse(iStr, out iSettings);
			m_RoomSettings = (NetworkRoomListItem.RoomSettingFlags)(byte)iSettings;

			room.properties.TryGetValue(VOTEMAP_LOCKROOM, out iStr);
			int iVoteLocked;
			if (!int.TryParse(iStr, out iVoteLocked))
				iVoteLocked = 0;

			m_VoteMapLocked = iVoteLocked > 0;
			FilterCaption();
		}

		/// <summary>
		/// A missing cross-play variable gives -1, which differs from the initial 0, so
		/// CROSS_PLAY_MASK becomes pending. A missing track id stays -1, and missing settings
		/// become (byte)-1, that is 255.
		/// </summary>
		public SmartfoxRoomOptions (Sfs2X.Entities.Room room)
		{
			m_changedProps.Clear();
			Room = room;

			m_MaxPlayers = Room.MaxUsers;
			m_Name = Room.Name;
			m_Caption = GetVar(ROOM_CAPTION).GetStringValue();
			Version = GetVar(ROOM_VERSION).GetStringValue();
			CrossPlayMask = GetVar(CROSS_PLAY_MASK).GetIntValue();
			ModName = GetVar(ROOM_MODNAME).GetStringValue();
			m_TrackID = GetVar(TRACK_ID_KEY).GetIntValue();

			m_RoomSettings = (NetworkRoomListItem.RoomSettingFlags)(byte)GetVar(ROOM_SETTINGS).GetIntValue();

			int iVoteLocked;
			// Parses the value's string form, so an int or a numeric string both work; the
			// placeholder's null Value becomes "" and so 0.
			if (!int.TryParse(GetVar(VOTEMAP_LOCKROOM).Value?.ToString() ?? "", out iVoteLocked))
				iVoteLocked = 0;

			m_VoteMapLocked = iVoteLocked > 0;

			FilterCaption();
		}

		/// <summary>
		/// The returned cached text is used at once; the callback can overwrite m_filteredCaption
		/// later, so Caption may change after construction.
		/// </summary>
		private void FilterCaption()
		{
			m_filteredCaption = Overlay.instance.GetFilteredCachedText(TextFilterType.Roomname, GameOverlay.UserPlatform.Id.Unknown, m_Caption, (string filtered) =>
			{
				m_filteredCaption = filtered;
			});
		}

		/// <summary>
		/// The shallow copy shares Room and m_settingsSFSObject with the original but gets its own
		/// empty change set.
		/// </summary>
		public SmartfoxRoomOptions Clone()
		{
			SmartfoxRoomOptions option = MemberwiseClone() as SmartfoxRoomOptions;
			option.m_changedProps = new HashSet<string>();

			return option;
		}

		/// <summary>
		/// Needs an attached Room; instances built from RoomSingleInfo have Room null.
		/// </summary>
		public RoomVariable GetVar(string name)
		{
			if (Room.ContainsVariable(name))
			{
				return Room.GetVariable(name);

			}

			return m_zeroSettings;
		}
		
		/// <summary>
		/// Writes all ten keys into the shared object, with MaxPlayers as a short, the settings as
		/// a byte and the vote lock as 0 or 1.
		/// </summary>
		public ISFSObject ToRoomSettings()
		{
			m_changedProps.Clear();
			m_settingsSFSObject.PutUtfString(NAME_KEY, Name);
			m_settingsSFSObject.PutUtfString(ROOM_CAPTION, m_Caption);
			m_settingsSFSObject.PutUtfString(ROOM_VERSION, Version);
			m_settingsSFSObject.PutInt(CROSS_PLAY_MASK, CrossPlayMask);
			m_settingsSFSObject.PutUtfString(ROOM_MODNAME, ModName);
			m_settingsSFSObject.PutShort(MAX_USERS_KEY, (short)MaxPlayers);
			m_settingsSFSObject.PutInt(TRACK_ID_KEY, TrackID);
			m_settingsSFSObject.PutByte(ROOM_SETTINGS, (byte)RoomSettings);
			m_settingsSFSObject.PutInt(VOTEMAP_LOCKROOM, VoteMapLocked ? 1 : 0 );
			m_settingsSFSObject.PutUtfString(ROOM_PLAYERS_LIST, RoomPlayersList);

			return m_settingsSFSObject;
		}

		/// <summary>
		/// Each pending key becomes one variable; Version and ModName are never tracked, so they
		/// are never included here. Clearing the set at the end means a second call returns an
		/// empty list.
		/// </summary>
		public ICollection<Sfs2X.Entities.Variables.RoomVariable> ToChangedSfsVariables()
		{
			List<Sfs2X.Entities.Variables.RoomVariable> vars = new List<RoomVariable>();

			if(m_changedProps.Contains(NAME_KEY))
			{
				vars.Add(new SFSRoomVariable(NAME_KEY, Name));
			}
			
			if(m_changedProps.Contains(CROSS_PLAY_MASK))
			{
				vars.Add(new SFSRoomVariable(CROSS_PLAY_MASK, CrossPlayMask));
			}
			
			if(m_changedProps.Contains(ROOM_PLAYERS_LIST))
			{
				vars.Add(new SFSRoomVariable(ROOM_PLAYERS_LIST, RoomPlayersList));
			}

			if(m_changedProps.Contains(ROOM_CAPTION))
			{
				vars.Add(new SFSRoomVariable(ROOM_CAPTION, m_Caption));
			}
			
			if(m_changedProps.Contains(MAX_USERS_KEY))
			{
				vars.Add(new SFSRoomVariable(MAX_USERS_KEY, (short)MaxPlayers));
			}
			
			if(m_changedProps.Contains(TRACK_ID_KEY))
			{
				vars.Add(new SFSRoomVariable(TRACK_ID_KEY, TrackID));
			}
			
			if(m_changedProps.Contains(ROOM_SETTINGS))
			{
				vars.Add(new SFSRoomVariable(ROOM_SETTINGS, (byte)RoomSettings));
			}
			
			if(m_changedProps.Contains(VOTEMAP_LOCKROOM))
			{
				vars.Add(new SFSRoomVariable(VOTEMAP_LOCKROOM, VoteMapLocked ? 1 : 0));
			}

			m_changedProps.Clear();
			return vars;
		}

		public ICollection<Sfs2X.Entities.Variables.RoomVariable> ToSfsVariables ()
		{
			m_changedProps.Clear();
			var dict = ToRoomSettings();
			// Wraps the whole settings object in one non-private object variable.
			var roomOptionsVar = new SFSRoomVariable("", dict, (int)VariableType.OBJECT);
			roomOptionsVar.IsPrivate = false;
			return new List<RoomVariable>() { roomOptionsVar };
		}

		/// <summary>
		/// Uses the same ten keys and numeric narrowing as ToRoomSettings, but as strings, which
		/// the RoomSingleInfo constructor parses back with int.TryParse.
		/// </summary>
		public Dictionary<string, string> ToMasterServerRoomSettings() {
			m_changedProps.Clear();
			var roomSettings = new Dictionary<string, string>();
			
			roomSettings.Add(NAME_KEY, Name);
			roomSettings.Add(ROOM_CAPTION, m_Caption);
			roomSettings.Add(ROOM_VERSION, Version);
			roomSettings.Add(CROSS_PLAY_MASK, CrossPlayMask.ToString());
			roomSettings.Add(ROOM_MODNAME, ModName);
			roomSettings.Add(MAX_USERS_KEY, ((short)MaxPlayers).ToString());
			roomSettings.Add(TRACK_ID_KEY, TrackID.ToString());
			roomSettings.Add(ROOM_SETTINGS, ((byte)RoomSettings).ToString());
			roomSettings.Add(VOTEMAP_LOCKROOM, (VoteMapLocked ? 1 : 0).ToString());
			roomSettings.Add(ROOM_PLAYERS_LIST, RoomPlayersList);

			return roomSettings;
		}
	}
}
