/*
 * Runs in-room votes (ban, kick, map) on top of server commands. StartVote sends the request to
 * the server through the per-type class. The server's start and finish commands come back to
 * OnVoteStart and OnVoteFinished, which create and later resolve currentVote. Each player's ballot
 * is a public user variable "v", and OnUserPropsChanged turns it into voteText. A separate timed
 * lock is kept on the room's VoteMapLocked option: it is raised after a map change and later
 * lowered by the master client in Update.
 */
using System;
using System.Collections.Generic;
using PelvaLix;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using UnityEngine;

namespace SyncMultiplayer
{
	public class NetGameServerVoteSystem : BaseNetGameSystem
	{
		public const float DEFAULT_VOTE_TIME = 60f;
		public const string START_VOTE_CMD = "sv";
		public const string VOTE_FINISHED_CMD = "vf";
		public const string VOTE_SERVER_TYPE = "vt";
		public const string VOTE_CLIENT_TYPE = "vc";
		public const string VOTE_RESULT = "vr";
		public float voteStarted;
		public IServerVote currentVote;
		public string voteText = "";
		/// <summary>
		/// Set by UpdateCurrentMap when the room name does not start with "@". OnReconnect consumes
		/// it on the master client to raise VoteMapLocked.
		/// </summary>
		bool m_placeLock;
		/// <summary>
		/// Unscaled time after which the master client clears VoteMapLocked. Zero means no check is
		/// pending, and Update resets it to zero once it fires.
		/// </summary>
		float m_checkLockTime;
		NetworkGame m_game;

		public event Action onVoteFinished;
		public event Action<VoteType, string> onVoteStart;

		/// <summary>
		/// The two command subscriptions are made here, so OnVoteStart and OnVoteFinished only
		/// receive commands after Attach has run.
		/// </summary>
		public override void Attach(NetGameSystemsManager owner)
		{
			base.Attach(owner);
			m_game = owner.host;
			m_game.SubscribeOnServerCommand(START_VOTE_CMD, OnVoteStart);
			m_game.SubscribeOnServerCommand(VOTE_FINISHED_CMD, OnVoteFinished);
		}
		
		/// <summary>
		/// Drops any vote from an earlier session before the lock handling and the ballot reset, so
		/// a new connection starts with "(0 : 0)" and no currentVote.
		/// </summary>
		public override void OnGameConnect()
		{
			currentVote = null;
			OnReconnect();
			ClearVoteState();
		}

		public override void OnReconnect()
		{
			// Only the master client acts, and only once per map change, because m_placeLock is
			// cleared here. The lock is released 10 seconds later by Update.
			if (m_game.LocalPlayer.IsMasterClient && m_placeLock)
			{
				m_placeLock = false;
				var props = m_game.CurrentRoomOptions.Clone();
				props.VoteMapLocked = true;
				m_game.SendChangedRoomOptions(props);
				m_checkLockTime = Time.unscaledTime + 10f;
			}
		}

		public override void DoPlayerLeave(NetworkPlayer player)
		{
			UpdateVoteText();
		}

		/// <summary>
		/// A newly promoted master that finds the room already locked, with no release scheduled,
		/// schedules one 2 seconds ahead. A lock left by a former master is therefore still
		/// released.
		/// </summary>
		public override void ChangeMasterState(bool isMaster)
		{
			if (!isMaster)
			{
				return;
			}
			// Checking m_checkLockTime == 0 keeps an already pending release time, such as the
			// 10-second one from OnReconnect, from being moved.
			if (m_checkLockTime == 0 && m_game.CurrentRoomOptions.VoteMapLocked)
			{
				m_checkLockTime = Time.unscaledTime + 2f;
			}
		}

		void CancelVoteLock()
		{
			if (m_game.CurrentRoomOptions.VoteMapLocked)
			{
				var props = m_game.CurrentRoomOptions.Clone();
				props.VoteMapLocked = false;
				m_game.SendChangedRoomOptions(props);
			}
		}

		public override void Update()
		{
			// Nothing is checked while outside a room, so a pending release waits until a room
			// exists again.
			if (m_game.CurrentRoom == null)
			{
				return;
			}
			if (m_game.LocalPlayer.IsMasterClient && m_checkLockTime != 0 && Time.unscaledTime > m_checkLockTime)
			{
				m_checkLockTime = 0;
				CancelVoteLock();
			}
		}
		
		/// <summary>
		/// Writes "voteType" (the enum as an integer string) and "h" (the local player's nickname)
		/// into the caller's dictionary, then hands it to the per-type sender. The ban sender also
		/// reads "id" and "name", so the caller must supply those. Any other VoteType sends
		/// nothing.
		/// </summary>
		public void StartVote(VoteType voteType, Dictionary<string, string> parameters)
		{
			parameters["voteType"] = ((int)voteType).ToString();
			parameters["h"] = m_game.LocalPlayer.OriginaNickName;
			switch(voteType)
			{
				case VoteType.Ban:
				{
					ServerVoteBan.StartVote(m_game, parameters);
					break;
				}
				case VoteType.Kick:
				{
					ServerVoteKick.StartVote(m_game, parameters);
					break;
				}
				case VoteType.Map:
				{
					ServerVoteMap.StartVote(m_game, parameters);
					break;
				}
			}
		}
		
		/// <summary>
		/// voteStarted is stamped before validation, so it changes even when the command is
		/// rejected.
		/// </summary>
		public void OnVoteStart(ISFSObject parameters)
		{
			voteStarted = Time.unscaledTime;
			if (parameters == null)
			{
				GameLog.Print(AlertLevel.Error, "Vote", "OnVoteStart: void params");
				return;
			}
			if (!parameters.ContainsKey(VOTE_CLIENT_TYPE))
			{
				GameLog.Print(AlertLevel.Error, "Vote", "OnVoteStart: unknown vote type");
				return;
			}

			string sVoteType = "";
			if (parameters.ContainsKey(VOTE_CLIENT_TYPE))
			{
				sVoteType = parameters.GetUtfString(VOTE_CLIENT_TYPE);
			}

			// The type arrives as text and must parse as a byte. For example "2" passes, while
			// "300" or "" are logged and ignored.
			byte iVoteType;
			if (!byte.TryParse(sVoteType, out iVoteType))
			{
				GameLog.Print(AlertLevel.Error, "Vote", "OnVoteStart: error vote type");
				return;
			}

			string host = parameters.ContainsKey("h") ? parameters.GetUtfString("h") : string.Empty;
			VoteType voteType = (VoteType) iVoteType;

			// An unlisted type leaves currentVote as it was, and the ban handler can return null
			// on a bad target. The finally block clears all ballots even if a handler throws.
			// onVoteStart is raised only when no exception escapes.
			try
			{
				switch(voteType)
				{
				case VoteType.Ban:
					currentVote = ServerVoteBan.VoteStarted(m_game, parameters);
					break;
				case VoteType.Map:
					currentVote = ServerVoteMap.VoteStarted(m_game, parameters);
					break;
				case VoteType.Kick:
					currentVote = ServerVoteKick.VoteStarted(m_game, parameters);
					break;
				}

				if (!string.IsNullOrEmpty(host))
				{
					var player = m_game.FindPlayer(host);
					if (player != null)
					{
						GUICommonGodVoice.ShowText(LocalizationKeys.vote_started.LocalizedFormat(player.FilteredNickNameWithPlatformIcon), 10f, null, false);
						// The player who started the vote automatically casts a yes ballot once
						// the start is confirmed.
						if (m_game.LocalPlayer == player)
						{
							SetVote(true);
						}
					}
				}
			}
			finally
			{
				ClearVoteState();
			}
			onVoteStart.Call(voteType, host);
		}

		public void OnVoteFinished(ISFSObject parameters)
		{
			try
			{
				string sResult = parameters.GetUtfString(VOTE_RESULT);

				VoteResult result = VoteResult.No;
				// Only "yes" counts as passed. "expired" shows a notice and returns early. Any
				// other text leaves the result as No.
				switch (sResult)
				{
				case "yes":
					result = VoteResult.Yes;
					break;
				case "expired":
					GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_expired.Localized(), 10f, null, false);
					return;
				}
				// A vote that failed to start leaves currentVote null, so no per-type result is
				// applied.
				if (currentVote != null)
				{
					currentVote.OnVoteFinished(result);
				}
			}
			finally
			{
				onVoteFinished.Call();
				currentVote = null;
				ClearVoteState();
			}
		}

		/// <summary>
		/// Sent as a public user variable so every client receives it through OnUserPropsChanged
		/// and recounts.
		/// </summary>
		public void SetVote(bool value)
		{
			var user = new SFSUserVariable("v", value);
			user.IsPrivate = false;
			m_game.SendRAW(new SetUserVariablesRequest(new List<UserVariable>{user}));
		}

		/// <summary>
		/// Resets the local view only: the text goes to zero counts and each player's Vote becomes
		/// null. Nothing is sent to the server.
		/// </summary>
		public void ClearVoteState()
		{
			voteText = "(0 : 0)";
			foreach (var p in m_game.Players)
			{
				p.PlayerProperties.Vote = null;
			}
		}

		public void OnRoomPropsChanged(SmartfoxRoomOptions props, HashSet<string> changed)
		{
			if (props == null)
			{
				return;
			}
			// A change under room option key "2" triggers a map reload. Other changed keys are
			// ignored here.
			if (changed.Contains("2"))
			{
				UpdateCurrentMap();
			}
		}

		void UpdateCurrentMap()
		{
			// raceState is null when the current main state is not a race. In that case the finish
			// and points reset are skipped.
			BaseRaceState raceState = States.mainCurrent as BaseRaceState;
			var player = m_game.LocalPlayer;

			// The console flag sv_crazyNetworkTracks forces track 999 instead of the room's
			// TrackID.
			int trackId = GameConsole.Bool["sv_crazyNetworkTracks"] ? 999 : m_game.CurrentRoomOptions.TrackID;
			// A disallowed track ends any running race and sends the player back through the
			// multiplayer entry flow instead of loading it.
			if (!NetworkGame.IsTrackIDAllowed(trackId))
			{
				if (raceState)
				{
					raceState.ForceFinishRace();
					player.points.Clear(true);
				}
				NetworkController.TryEnterToMultiplayer(raceState ? raceState.contextOwner : null, true);
				return;
			}

			m_game.lastRoomOptions.TrackID = trackId;
			// Arms the lock that OnReconnect raises after the reload, except in rooms whose name
			// starts with "@".
			m_placeLock = !m_game.CurrentRoom.Name.StartsWith("@");
			NetworkController.IsMapChanging = true;

			if(raceState)
			{
				raceState.ForceFinishRace();
				player.points.Clear(true);
			}
			
			m_game.LoadRace();
		}

		public void OnUserPropsChanged(SmartfoxPlayerProperties options, HashSet<string> changed)
		{
			if (!changed.Contains("v"))
			{
				return;
			}
			UpdateVoteText();
		}

		/// <summary>
		/// Players with no ballot count as empty. For example, ballots true, false and null give
		/// pos 1, neg 1, empty 1. self is the local player's own ballot, or null if none.
		/// </summary>
		public void GetVoteStats(out int pos, out int neg, out int empty, out bool? self)
		{
			const bool posVal = true;
			pos = neg = empty = 0;
			foreach (var player in m_game.Players)
			{
				var vote = player.PlayerProperties.Vote;
				if (vote != null)
				{
					if (vote == false)
					{
						neg++;
					}
					else if (vote == posVal)
					{
						pos++;
					}
				}
				else
				{
					empty++;
				}
			}
			self = m_game.LocalPlayer.PlayerProperties.Vote;
		}

		void UpdateVoteText()
		{
			int pos, neg, empty;
			bool? self;
			GetVoteStats(out pos, out neg, out empty, out self);
			// Only the side the local player voted for is wrapped in colour markup. With self
			// true, pos 2 and neg 1, the 2 is coloured and the 1 stays plain.
			string posCol = (self ?? false) ? "[00FF00]" + pos + "[-]" : pos.ToString();
			string negCol = (self == false) ? "[FF0000]" + neg + "[-]" : neg.ToString();
			voteText = "(" + posCol + " : " + negCol + ")";
		}
	}
}
