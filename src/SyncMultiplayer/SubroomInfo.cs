/*
 * Local state of one sub-room race, which has a countdown, a race window and results, with extra
 * handling for the two-leg tandem modes. The JsonIgnore fields are runtime-only. PrepareStartRace
 * orders starting positions and may swap a solo tandem room to ghost play or recording.
 * CalcRaceResult builds the local result for the mode. TryFinalizeRace decides whether a second
 * tandem leg follows or the race is final, and UpdateValidatedResults ranks the finished results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArrayExtension;
using PelvaLix;
using SimpleJSON;
using UnityEngine;
using PlayerId = GameOverlay.PlayerId;

namespace SyncMultiplayer
{
	public class SubroomInfo
	{
		public const float ROOM_LIVE_TIME = 60f;
		public const float ROOM_RACE_IGNITION_TIME = 5f;
		public const float ROOM_TANDEM_IGNITION_TIME = 7f;
		public string id;
		public PlayerId creatorId;
		public float createTime;
		public float launchTime;
		[JsonIgnore] public float raceTime = ROOM_LIVE_TIME;
		public SubroomState state;
		public Dictionary<PlayerId, string> players = new Dictionary<PlayerId, string> ();
		public SubroomSettings settings;
		[JsonIgnore] public Dictionary<PlayerId, SubroomInfoRaceResult> roomResults = new Dictionary<PlayerId, SubroomInfoRaceResult> ();
		[JsonIgnore] public List<ValidatedRoomResult> validatedResults = new List<ValidatedRoomResult> ();
		[JsonIgnore] public int validatedTimedOut = 0;
		[JsonIgnore] public HashSet<NetworkPlayer> runtimePlayers = new HashSet<NetworkPlayer> ();
		[JsonIgnore] public List<PlayerId> positions = new List<PlayerId> ();
		public DisqualifyReason disqualifyReason;

		public TandemState tandemState = TandemState.None;
		[JsonIgnore] public PlayerId tandemLeadId;

		public SubroomInfo () 
		{
			createTime = Time.unscaledTime;
		}

		/// <summary>
		/// Uses the global game's local player as creator and first member, with a fresh GUID as
		/// id. Both tandem modes start in FirstRace.
		/// </summary>
		public SubroomInfo (SubroomSettings settings) 
		{
			NetworkPlayer localPlayer = NetworkController.InstanceGame.LocalPlayer;

			createTime = Time.unscaledTime;
			this.settings = settings;
			id = Guid.NewGuid().ToString();
			creatorId = localPlayer.PlayerId;
			players.Add(localPlayer.PlayerId, localPlayer.FilteredNickName);

			if ((settings.subroomMode == SubroomMode.Tandem) || (settings.subroomMode == SubroomMode.TandemXDS))
			{
				tandemState = TandemState.FirstRace;
			}
		}

		public string GetFilteredNickName(PlayerId playerId)
		{
			string value = string.Empty;
			this.players.TryGetValue(playerId, out value);
			return value;
		}

		/// <summary>
		/// Total length of the current phase. Before launchTime is set it is 60, the lobby life.
		/// During the countdown it is 5, or 7 for the second tandem leg. After launch it is
		/// raceTime.
		/// </summary>
		public float GetLiveTimeBound()
		{
			if (launchTime > 0)
			{
				if (launchTime - Time.unscaledTime < 0)
				{
					return raceTime;
				}
				if (tandemState != TandemState.SecondRace)
					return ROOM_RACE_IGNITION_TIME;
				return ROOM_TANDEM_IGNITION_TIME;
			}
			return ROOM_LIVE_TIME;
		}

		/// <summary>
		/// Seconds left in the current phase, never negative. For example, with launchTime 100,
		/// raceTime 60 and now 130, the countdown value -30 switches to 100 + 60 - 130 = 30.
		/// </summary>
		public float GetLiveTime()
		{
			float num = 0;
			if (launchTime > 0)
			{
				num = launchTime - Time.unscaledTime;
				if (num < 0)
				{
					num = launchTime + raceTime - Time.unscaledTime;
				}
			}
			else
			{
				num = createTime + ROOM_LIVE_TIME - Time.unscaledTime;
			}

			if (num > 0)
			{
				return num;
			}

			return 0;
		}

		public void UpdateValidatedResults()
		{		
			NetworkPlayer localPlayer = NetworkController.InstanceGame.LocalPlayer;

			validatedTimedOut = 0;
			validatedResults.Clear();

			// In tandem modes, if the lead has no result or an unfinished one, every other
			// player's result is marked finished so they are ranked rather than timed out.
			if (tandemState != TandemState.None)
			{
				bool isLeadFinished = false;
				if (roomResults.TryGetValue(tandemLeadId, out SubroomInfoRaceResult leadResult))
				{
					isLeadFinished = !leadResult.isFinished;
				}
				else
				{
					isLeadFinished = true;
				}
				if (isLeadFinished)
				{
					foreach(var kvp in roomResults)
					{
						if (kvp.Key != tandemLeadId)
						{
							kvp.Value.isFinished = true;
						}
					}
				}
			}

			// Unfinished results only add to validatedTimedOut. Finished ones are kept only while
			// the player is still in the game.
			foreach(var kvp in roomResults)
			{
				if (!kvp.Value.isFinished)
				{
					validatedTimedOut++;
					continue;
				}
				if (NetworkController.InstanceGame.FindPlayer(kvp.Key) != null)
				{
					validatedResults.Add(new ValidatedRoomResult(kvp.Key, kvp.Value));
				}
			}

			// Descending by sortOrder. This puts the most points first, and for time results,
			// which store negated times, the shortest time first.
			validatedResults.Sort((lhs, rhs) => {
				return -lhs.result.sortOrder.CompareTo(rhs.result.sortOrder);
			});
		}

		public bool PrepareStartRace(GhostPlayer player, GhostRecorder recorder)
		{
			NetworkGame game = NetworkController.InstanceGame;
			// The second tandem leg reuses the first leg's order reversed, so the two drivers swap
			// places.
			if (tandemState == TandemState.SecondRace)
			{
				positions.Reverse();
			}
			else
			{
				positions.Clear();
				if ((settings.subroomMode == SubroomMode.TandemXDS) || (settings.subroomMode == SubroomMode.Tandem))
				{
					if (settings.xdsFlags.HasFlag(SubroomFlags.LeaderRandom))
					{
						positions.AddRange(this.players.Keys);
						positions.Shuffle();
					}
					else
					{
						positions.Add(this.creatorId);
						foreach(var kvp in this.players)
						{
							if (kvp.Key == this.creatorId)
								continue;

							positions.Add(kvp.Key);
						}

						if (settings.xdsFlags.HasFlag(SubroomFlags.LeaderCreator))
						{
							positions.Reverse();
						}
					}
				}
				else
				{
					positions.AddRange(this.players.Keys);
					positions.Shuffle();
				}
			}

			// A solo TandemXDS room becomes XDS. With XDSRecord it records the local car from the
			// time elapsed since launch, and its positions are Invalid then local player.
			if ((this.players.Count == 1) && (settings.subroomMode == SubroomMode.TandemXDS))
			{
				settings.subroomMode = SubroomMode.XDS;
				if ((settings.xdsFlags & SubroomFlags.XDSRecord) > 0)
				{
					tandemState = TandemState.None;
					tandemLeadId = PlayerId.Invalid;
					player.ClearPlayers();
					recorder.ClearRecorderSource();
					recorder.Stop();
					recorder.SetRecordSource(game.LocalPlayer.userCar);
					recorder.Record(Time.unscaledTime - launchTime);
					positions.Clear();
					positions.AddRange(new PlayerId[]{PlayerId.Invalid, game.LocalPlayer.PlayerId});
				}
				else
				{
					player.ClearPlayers();
					recorder.ClearRecorderSource();
					recorder.Stop();
					GhostData data = new GhostData();

					// Without XDSRecord it loads a saved ghost for the last track and pointName
					// and races against it, with positions local player then Invalid. The ghost
					// car is wrapped in a NetworkPlayer that shares the local player's properties.
					if (data.Load(game.prefs.globals.lastTrackId, SubroomMode.Tandem, settings.pointName))
					{
						player.AddPlayer(new GhostPlayer.StartArgs{ data = data, needCollisions = true });
						player.CurTimeOverride(Time.unscaledTime - launchTime);
						player.Play();
						if (player.ghostCar)
						{
							NetworkPlayer nGhostPlayer = new NetworkPlayer(game, false, game.LocalPlayer.PlayerProperties);
							nGhostPlayer.userCar = player.ghostCar;
							player.ghostCar.networkPlayer = nGhostPlayer;
						}
					}
					else
					{
						// If no ghost could be loaded, the flags are set so the next call takes
						// the recording branch. false tells the caller the race was not prepared.
						settings.xdsFlags |= SubroomFlags.XDSRecord;
						settings.subroomMode = SubroomMode.TandemXDS;
						return false;
					}
					positions.Clear();
					positions.AddRange(new PlayerId[]{game.LocalPlayer.PlayerId, PlayerId.Invalid});
				}
			}
			return true;
		}

		public void OnStartRace()
		{
			if (this.settings.subroomMode == SubroomMode.TandemXDS)
			{
				this.settings.subroomMode = SubroomMode.XDS;
			}
		}

		/// <summary>
		/// Marks the room Finished and ranks results first. The second leg is then chosen only in
		/// FirstRace, with no ghost car, when every player has a finished result (counting those
		/// marked by UpdateValidatedResults). The creator then sets a 5-second delay. Returns false
		/// when a second leg follows, after clearing results and the runtime players' finished
		/// flags, and true when the race is over.
		/// </summary>
		public bool TryFinalizeRace(GhostPlayer ghostPlayer, ref float newRaceDelay)
		{
			NetworkGame game = NetworkController.InstanceGame;
			this.state = SubroomState.Finished;
			this.UpdateValidatedResults();
			bool tandemSecondRace = false;
			if ((tandemState != TandemState.None)
				&& !ghostPlayer.ghostCar
			)
			{
				if (!((this.roomResults.Count != this.players.Count)
						|| this.roomResults.Values.Any((lhs) => {
							return !lhs.isFinished;
						}))
					&& (tandemState == TandemState.FirstRace)
				)
				{
					tandemSecondRace = true;
					tandemState = TandemState.SecondRace;
					if (this.creatorId == game.LocalPlayer.PlayerId)
					{
						newRaceDelay = SubroomInfo.ROOM_RACE_IGNITION_TIME;
					}
					state = (this == game.LocalPlayer.attachedRoom
						? SubroomState.WaitingStart
						: SubroomState.WaitingResults);
				}
			}
			
			if (tandemSecondRace)
			{
				roomResults.Clear();
				foreach (var p in runtimePlayers)
				{
					p.isFinished = false;
				}
			}
			return !tandemSecondRace;
		}

		public SubroomInfoRaceResult CalcRaceResult(SubroomInfoRaceResult prevResult)
		{
			SubroomInfoRaceResult result;
			// A result counts as finished only when no disqualification reason is set.
			bool isFinished =  disqualifyReason == DisqualifyReason.Unknown;
			switch (this.settings.subroomMode)
			{
				case SubroomMode.TimeAttack:
				{
					var stream = States.mainCurrent as SyncNetFreerideRaceModeState;
					float time = 0;
					if (stream)
					{
						// Time is penalty plus lap time from the current freeride state, or 0 when
						// that state is not active.
						time = (stream.currentPenaltyTime.HasValue ? stream.currentPenaltyTime.Value : 0);
						time += (stream.currentLapTime.HasValue ? stream.currentLapTime.Value : 0);
					}
					result = new SubroomInfoRaceResult(time, isFinished, disqualifyReason);
					break;
				}
				case SubroomMode.XDS:
				case SubroomMode.TandemXDS:
				{
					// The second tandem leg merges this leg's XDS scores into the first leg's
					// result, so prevResult must be the first leg's result.
					if (tandemState == TandemState.SecondRace)
					{
						result = prevResult.CombineWithSecondTandemRace(
							UIXDSInfoContext.instance.controller,
							isFinished, disqualifyReason,
							GameOverlay.Overlay.playerId == tandemLeadId);
					}
					else
					{
						result = new SubroomInfoRaceResult(
							UIXDSInfoContext.instance.controller,
							isFinished, disqualifyReason,
							GameOverlay.Overlay.playerId == tandemLeadId);
					}
					break;
				}
				default:
				{
					NetworkPlayer localPlayer = NetworkController.InstanceGame.LocalPlayer;
					
					result = new SubroomInfoRaceResult(localPlayer.points.driftPoints, isFinished, disqualifyReason);

					if (tandemState == TandemState.SecondRace)
					{
						// The second tandem leg keeps the first leg's points, truncated to int,
						// next to this leg's drift points.
						result = new SubroomInfoRaceResult((int) prevResult.points, localPlayer.points.driftPoints, isFinished, disqualifyReason);
					}

					break;
				}
			}

			return result;
		}
	}
}
