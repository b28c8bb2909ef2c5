/*
 * Sends a kick vote request to the server and interprets the server's vote start and vote end for
 * one target player. StartVote packs the caller's parameters into an SFSObject under short keys
 * and sends it as the "sv" server command. VoteStarted builds the vote from the server's reply,
 * and OnVoteFinished and GetTarget then rely on the target id and nick it stored.
 */
using System.Collections.Generic;
using DI = DI.DependencyInjector;
using Sfs2X.Entities.Data;

namespace SyncMultiplayer
{
	public class ServerVoteKick : IServerVotePlayer, IServerVote
	{
		private NetworkGame m_game;
		private GameOverlay.PlayerId m_banId;
		private string m_banNick;
		public VoteType voteType
		{
			get { return VoteType.Kick; }
		}
		public GameOverlay.PlayerId targetId
		{
			get
			{
				return m_banId;
			}
		}

		/// <summary>
		/// Each of the keys voteType, id, name and h must be present, because the dictionary
		/// indexer throws for a missing key.
		/// </summary>
		public static void StartVote(NetworkGame game, Dictionary<string, string> parameters)
		{
			var sfsObj = new SFSObject();
			sfsObj.PutUtfString("vt", "KICK");
			sfsObj.PutUtfString("vc", parameters["voteType"]);
			sfsObj.PutUtfString("c", parameters["id"]);
			sfsObj.PutUtfString("n", parameters["name"]);
			sfsObj.PutUtfString("h",  parameters["h"]);
			game.SendServerCommand("sv", sfsObj);
		}

		/// <summary>
		/// Returns null and logs an error when "c" is missing or is not a valid player id, so
		/// callers must handle null; the nick in "n" is optional.
		/// </summary>
		public static ServerVoteKick VoteStarted(NetworkGame game, ISFSObject parameters)
		{
			var vote = new ServerVoteKick();
			vote.m_game = game;

			if (!parameters.ContainsKey("c"))
			{
				GameLog.Print(AlertLevel.Error, "Vote", "ServerVoteKick: target is not specified");
				return null;
			}

			var strId = parameters.GetUtfString("c");
			if (!GameOverlay.PlayerId.TryParse(strId,out vote.m_banId))
			{
				GameLog.Print(AlertLevel.Error, "Vote", "ServerVoteKick: target parse failed " + strId);
				return null;
			}

			if (parameters.ContainsKey("n"))
			{
				vote.m_banNick = parameters.GetUtfString("n");
			}

			return vote;
		}

		/// <summary>
		/// The nick is empty when the target is no longer in the game. On Yes, other players see
		/// the kick message, while the kicked local player sees the self message and returns to the
		/// garage if a race mode state is current.
		/// </summary>
		public void OnVoteFinished(VoteResult result)
		{
			var player = m_game.FindPlayer(m_banId);
			var nick = player != null ? player.FilteredNickNameWithPlatformIcon : string.Empty;

			if (result == VoteResult.Yes)
			{
				if (m_game.LocalPlayer.PlayerId != m_banId)
				{
					GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_kick_yes.LocalizedFormat(nick));
				}
			}
			else
			{
				GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_ban_no.LocalizedFormat(nick));
			}

			if (result == VoteResult.Yes)
			{
				if (m_game.LocalPlayer.PlayerId == m_banId)
				{
					GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_kick_self.Localized());
					if (States.mainCurrent as BaseRaceModeState)
					{
						GarageGUIState.ExitToGarage();
					}
				}
			}
		}

		public string GetTitle()
		{
			return LocalizationKeys.game_wnd_votekick.Localized();
		}

		/// <summary>
		/// Uses the nick from the start message first, and otherwise looks the player up and caches
		/// the name. An invalid id gives an empty string, and a player who is not found gives null.
		/// </summary>
		public string GetTarget()
		{
			if (!string.IsNullOrEmpty(m_banNick))
			{
				return m_banNick;
			}
			if (m_banId.IsInvalid)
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
