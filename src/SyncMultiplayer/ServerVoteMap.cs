/*
 * Sends a map vote to the server and applies a passed vote by switching the room's track.
 * StartVote sends a "GENERAL" vote carrying the track id, and VoteStarted parses that id back into
 * an instance. When the vote passes, the master client sets the car's tire setting from the new
 * track and sends the changed room options. GetTarget resolves the track name from the model and
 * caches it.
 */
using System.Collections.Generic;
using System;
using DI = DI.DependencyInjector;
using Sfs2X.Entities.Data;
using DB;
using DB.Meta;

namespace SyncMultiplayer
{
	public class ServerVoteMap : IServerVote
	{
		private NetworkGame m_game;
		private int m_trackID;
		private string m_trackName;
		public VoteType voteType
		{
			get { return VoteType.Map; }
		}

		/// <summary>
		/// The keys voteType, id and h must be present, because the indexer throws otherwise.
		/// </summary>
		public static void StartVote(NetworkGame game, Dictionary<string, string> parameters)
		{
			var sfsObj = new SFSObject();
			sfsObj.PutUtfString("vt", "GENERAL");
			sfsObj.PutUtfString("vc", parameters["voteType"]);
			sfsObj.PutUtfString("id", parameters["id"]);
			sfsObj.PutUtfString("h", parameters["h"]);
			game.SendServerCommand("sv", sfsObj);
		}

		/// <summary>
		/// Returns null with a logged error when "id" is missing or not an integer. For example,
		/// "12" gives track 12, and "abc" gives null.
		/// </summary>
		public static ServerVoteMap VoteStarted(NetworkGame game, ISFSObject parameters)
		{
			var vote = new ServerVoteMap();
			vote.m_game = game;

			if (!parameters.ContainsKey("id"))
			{
				GameLog.Print(AlertLevel.Error, "Vote", "ServerVoteMap: target is not specified");
				return null;
			}

			var strId = parameters.GetUtfString("id");
			if (!Int32.TryParse(parameters.GetUtfString("id"), out vote.m_trackID))
			{
				GameLog.Print(AlertLevel.Error, "Vote", "ServerVoteMap: target parse failed " + strId);
				return null;
			}

			return vote;
		}

		public void OnVoteFinished(VoteResult result)
		{
			if (result != VoteResult.Yes)
			{
				GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_map_no.Localized());
			}

			// This change runs only on the master client. The room options are cloned, so the
			// current options object is not edited directly.
			if (result == VoteResult.Yes && m_game.LocalPlayer.IsMasterClient)
			{
				var options = m_game.CurrentRoomOptions.Clone();
				options.TrackID = m_trackID;

				var gprefs = global::DI.DependencyInjector.Resolve<GamePrefs>();
				var visual = gprefs.carSettings.GetVisualForCar(gprefs.globals.lastCarId);
				// Becomes true only for track ids 37 or 38 and false for all others, so leaving
				// such a track turns winter tires off again.
				visual.winterTires = new bool?(ArrayExtension.ImmutableExtensions.Contains<int>(new[] { 37, 38 }, m_trackID));
				if (visual.winterTires.Value) { GUICommonGodVoice.ShowText(LocalizationKeys.tires_changed_to_winter_type.Localized()); }
				gprefs.carSettings.SetVisualForCar(gprefs.globals.lastCarId, visual);

				m_game.SendChangedRoomOptions(options);
			}
		}

		public string GetTitle()
		{
			return LocalizationKeys.game_wnd_votemap.Localized();
		}

		public string GetTarget()
		{
			if (!string.IsNullOrEmpty(m_trackName))
			{
				return m_trackName;
			}
			// Track id 0 counts as no target. If the track is not found in the model, the method
			// returns null.
			if (m_trackID == 0)
			{
				return "";
			}
			var model = global::DI.DependencyInjector.Resolve<BaseModel>();
			var track = model.GetById<Track>(m_trackID);
			if (track != null)
			{
				m_trackName = track.name;
			}
			return m_trackName;
		}
	}
}
