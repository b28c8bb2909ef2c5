/*
 * Ban vote. The static StartVote packs the target into a server command, and VoteStarted rebuilds
 * a ServerVoteBan from the server's echo of the same keys. OnVoteFinished shows the outcome.
 * GetTarget supplies the target's name, falling back to a live room lookup.
 */
using System.Collections.Generic;
using PelvaLix;
using Sfs2X.Entities.Data;
using PlayerId = GameOverlay.PlayerId;

namespace SyncMultiplayer
{
	public class ServerVoteBan : IServerVotePlayer
	{
		NetworkGame m_game;
		PlayerId m_banId;
		string m_banNick;

		public VoteType voteType
		{
			get { return VoteType.Ban; }
		}

		public PlayerId targetId
		{
			get { return m_banId; }
		}

		/// <summary>
		/// Reads "voteType", "id", "name" and "h" with the dictionary indexer, so a missing key
		/// throws KeyNotFoundException before anything is sent.
		/// </summary>
		public static void StartVote(NetworkGame game, Dictionary<string, string> parameters)
		{
			SFSObject sfsObj = new SFSObject();
			sfsObj.PutUtfString(NetGameServerVoteSystem.VOTE_SERVER_TYPE, "BAN");
			sfsObj.PutUtfString(NetGameServerVoteSystem.VOTE_CLIENT_TYPE, parameters["voteType"]);
			sfsObj.PutUtfString("c", parameters["id"]);
			sfsObj.PutUtfString("n", parameters["name"]);
			sfsObj.PutUtfString("h", parameters["h"]);
			game.SendServerCommand(NetGameServerVoteSystem.START_VOTE_CMD, sfsObj);
		}

		/// <summary>
		/// Returns null when "c" is missing or does not parse as a PlayerId. The caller stores that
		/// null as currentVote. "n" is optional.
		/// </summary>
		public static ServerVoteBan VoteStarted(NetworkGame game, ISFSObject parameters)
		{
			var task = new ServerVoteBan();
			task.m_game = game;

			if(!parameters.ContainsKey("c"))
			{
				GameLog.Print(AlertLevel.Error, "Vote", "ServerVoteBan: target is not specified");
				return null;
			}
			string sBan = parameters.GetUtfString("c");
			if(!PlayerId.TryParse(sBan, out task.m_banId))
			{
				GameLog.Print(AlertLevel.Error, "Vote", "ServerVoteBan: target parse failed " + sBan);
				return null;
			}

			if (parameters.ContainsKey("n"))
			{
				task.m_banNick = parameters.GetUtfString("n");
			}

			return task;
		}

		public void OnVoteFinished(VoteResult result)
		{
			// The nick is looked up at finish time. If the target has already left, the messages
			// use an empty name.
			NetworkPlayer player = m_game.FindPlayer(m_banId);
			string nick = player != null ? player.FilteredNickNameWithPlatformIcon : string.Empty;
			if (result == VoteResult.Yes)
			{
				if (m_game.LocalPlayer.PlayerId != m_banId)
				{
					GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_ban_yes.LocalizedFormat(nick), 10f, null, false);
				}
			}
			else
			{
				GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_ban_no.LocalizedFormat(nick), 10f, null, false);
			}
			// The banned player sees a personal notice instead of the public one, and leaves to
			// the garage only while a race mode state is active.
			if (result == VoteResult.Yes && m_game.LocalPlayer.PlayerId == m_banId)
			{
				GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_ban_self.Localized(), 10f, null, false);
				if (States.mainCurrent as BaseRaceModeState)
				{
					GarageGUIState.ExitToGarage();
				}
			}
		}

		public string GetTitle()
		{
			return LocalizationKeys.game_wnd_voteban.Localized();
		}
		
		/// <summary>
		/// Prefers the nick sent with the vote and caches a looked-up nick for later calls. If the
		/// player is not found, the stored value is returned unchanged, which may be null.
		/// </summary>
		public string GetTarget()
		{
			if (!string.IsNullOrEmpty(m_banNick))
			{
				return m_banNick;
			}

			if(m_banId.IsInvalid)
			{
				return "";
			}

			var player = m_game.FindPlayer(m_banId);
			if (player != null)
			{
				m_banNick = player.OriginaNickName;
			}
			return m_banNick;
		}
	}
}
