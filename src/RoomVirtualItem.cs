/*
 * Wraps a multiplayer room's options as a list entry and caches its caption, ID, lock state and
 * player-count text. Link stores the room and track name and refreshes all of these. Update
 * refreshes only the count and reports whether it changed.
 */
using Org.BouncyCastle.Math;
using SyncMultiplayer;

public class RoomVirtualItem
{
		[System.Flags]
		public enum RoomSettingFlags : byte
		{
				NONE = 0,
				DRIFT_ALLOWED = 1,
				TIME_ALLOWED = 2,
				VOTE_ALLOWED = 4,
				CLIPPING_DUEL_ALLOWED = 8,
				COLLISIONS_ACTIVE = 16,
				CHAMPIONSHIP_MODE = 32,
				/// <summary>
				/// ALL covers only the first four flags (1+2+4+8), not COLLISIONS_ACTIVE or
				/// CHAMPIONSHIP_MODE.
				/// </summary>
				ALL = 15,
		}

		public bool isLocked;

		public string roomCaption;

		public string roomName;

		public string countText;

		public RoomSettingFlags flags;

		public int flagsCount;

		public int userCount;

		public string roomID;

		public SmartfoxRoomOptions roomInfo;

		public string name => roomInfo.Name;

		public RoomVirtualItem(SmartfoxRoomOptions roomInfo, string trackName)
		{
				Link(roomInfo, trackName);
		}

		public void UpdateDynamicProps()
		{
				if (roomInfo != null)
				{
						bool flag = roomInfo.VoteMapLocked;
						// A room counts as locked when its name starts with '@' or its map vote is
						// locked.
						isLocked = (!string.IsNullOrEmpty(roomInfo.Name) && roomInfo.Name[0] == '@') || flag;
						roomID = roomInfo.Name;
						roomCaption = roomInfo.Caption;
						if (!string.IsNullOrEmpty(roomInfo.ModName))
						{
								roomCaption = roomCaption + " [FF0000](" + roomInfo.ModName + ")[-]";
						}
						userCount = roomInfo.PlayerCount;
						countText = $"{roomInfo.PlayerCount}/{roomInfo.MaxPlayers}";
				}
				else
				{
						flags = RoomSettingFlags.NONE;
						roomID = "";
						countText = "";
						roomCaption = "";
						isLocked = false;
				}
				// Counts the set bits of flags; e.g. DRIFT_ALLOWED|VOTE_ALLOWED (5) gives 2.
				flagsCount = BigInteger.BitCnt((byte)flags);
		}

		public bool Update()
		{
				if (roomInfo != null && userCount != roomInfo.PlayerCount)
				{
						userCount = roomInfo.PlayerCount;
						countText = $"{roomInfo.PlayerCount}/{roomInfo.MaxPlayers}";
						return true;
				}
				return false;
		}

		public void Link(SmartfoxRoomOptions roomInfo, string trackName)
		{
				this.roomInfo = roomInfo;
				roomName = trackName;
				UpdateDynamicProps();
		}
}
