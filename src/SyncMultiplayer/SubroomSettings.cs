/*
 * Sub-room options: mode, player count, point name and flags. SetDefaults gives a two-player
 * Challenge room without flags.
 */
using SimpleJSON;

namespace SyncMultiplayer
{
	public class SubroomSettings
	{
		public SubroomMode subroomMode;
		public int playersCount;
		public string pointName;

		public SubroomFlags xdsFlags;

		public void SetDefaults()
		{
			subroomMode = SubroomMode.Challenge;
			playersCount = 2;
			pointName = "";
			xdsFlags = SubroomFlags.None;
		}
	}
}
