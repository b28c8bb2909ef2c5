/*
 * Pairs a server room with options parsed from it once, at construction.
 */
using Sfs2X.Entities;

namespace SyncMultiplayer
{
	public class SmartfoxRoom {
		public Room Room { get; private set; } 

		public SmartfoxRoomOptions RoomOptions { get; private set; }

		public SmartfoxRoom(Room room) {
			Room = room;
			RoomOptions = new SmartfoxRoomOptions(room);
		}
	}
}
