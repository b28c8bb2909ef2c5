/*
 * Runs the rating-match search screen: on activation it fills the local player's card, starts the
 * matchmaking search and shows a leave-queue hint. Search callbacks either refresh the queue
 * statistics or, in GoToRace, fill the opponent card and start a short countdown. The countdown
 * ends in a coroutine that joins the found server. m_startTime is shared state: it holds the
 * search start before a match and the remaining countdown seconds after it, and searchDone tells
 * Update, GoToRace and Cancel which phase is current.
 */
using System;
using System.Collections;
using PelvaLix.Gameplay.RatingSystem;
using UnityEngine;
using UnityEngine.UI;
using Binding;
using Binding.Base;
using DB.Meta;
using GameOverlay;
using SyncMultiplayer;
using static SyncMultiplayer.SmartfoxLobby;

public class UIMatchmakingScreenContext : BaseBindingBehaviourTarget
{
	/// <summary>
	/// Same length as the wait in StartLoading and the countdown start set in GoToRace.
	/// </summary>
	private const float WAIT_BEFORE_LOADING = 3f;

	public StringProperty timer = new StringProperty("Время ожидания: 00:00");

	[DI.Dependency]
	private GamePrefs m_prefs;

	public StringProperty playerName = new StringProperty();

	public StringProperty opponentName = new StringProperty();

	public IntProperty playerRating = new IntProperty();

	public IntProperty opponentRating = new IntProperty();

	public SpriteProperty playerRank = new SpriteProperty();

	public SpriteProperty opponentRank = new SpriteProperty();

	public TextureProperty playerAvatar = new TextureProperty();

	public TextureProperty opponentAvatar = new TextureProperty();

	public BoolProperty searchDone = new BoolProperty(false);

	public StringProperty exitText = new StringProperty("-5");

	public StringProperty usersInQueue = new StringProperty();

	public StringProperty avgSearchTime = new StringProperty();

	/// <summary>
	/// Holds the unscaled time when the search started until a match is found, then the countdown
	/// seconds left before loading.
	/// </summary>
	private float m_startTime;

	private Matchmaking m_matchmaking;

	private GlobalRating m_globalRating;

	protected override void OnActivate()
	{
		base.OnActivate();
		// Adds the background only when it is not already active, so re-opening this screen does
		// not stack a second one.
		if (!owner.IsActive<UIBackgroundContext>())
		{
			owner.Add<UIBackgroundContext>();
		}
		ShowTopPanel(ETopPanelState.Title, LocalizationKeys.track_mode_matchmaking_title.Localized());
		// Queue statistics read "N/A" until the first UpdateInfo callback arrives.
		usersInQueue.value = LocalizationKeys.matchmaking_players_in_queue_title.LocalizedFormat("N/A");
		avgSearchTime.value = LocalizationKeys.matchmaking_avg_search_time_title.LocalizedFormat("N/A");
		m_matchmaking = Matchmaking.instance;
		m_globalRating = GlobalRating.Instance;
		FillPlayerInfo();
		// Must be set before FindRatingGame so the elapsed-time display in Update starts at zero.
		m_startTime = UnityEngine.Time.unscaledTime;
		FindRatingGame();
		BringForwardByDepth();
	}

	protected override void OnDeactivate()
	{
		HideTopPanel();
		HideBottomPanel();
		// Unity can only stop coroutines on an active object, so the call is skipped when the
		// object is already disabled.
		if (base.gameObject.activeSelf)
		{
			StopAllCoroutines();
		}
		base.OnDeactivate();
	}

	private void FindRatingGame()
	{
		// GoToRace gets the match result; UpdateInfo gets periodic queue statistics while
		// searching.
		m_matchmaking.FindRatingGame(GoToRace, UpdateInfo);
		ShowBottomPanel(new ActionHintData
		{
			hint = LocalizationKeys.matchmaking_leave_queue.Localized(),
			type = GameInput.ActionType.NavCancelBtnB,
			action = Cancel
		});
	}

	private void Update()
	{
		if (!searchDone.value)
		{
			// Counts up while searching: t = 125.4 gives minutes 2 and seconds Round(5.4) = 5,
			// shown as "02:05".
			float t = UnityEngine.Time.unscaledTime - m_startTime;
			float a = UnityEngine.Mathf.FloorToInt(t / 60f);
			float a2 = UnityEngine.Mathf.Round(t % 60f);
			timer.value = LocalizationKeys.matchmaking_waiting_time.LocalizedFormat(a.ToString("00") + ":" + a2.ToString("00"));
			return;
		}
		// After a match, m_startTime is the countdown and drops by real frame time, clamped at
		// zero for display.
		m_startTime -= UnityEngine.Time.unscaledDeltaTime;
		float a3 = m_startTime;
		if (m_startTime < 0f)
		{
			a3 = 0f;
		}
		float num = UnityEngine.Mathf.FloorToInt(a3 / 60f);
		float a4 = UnityEngine.Mathf.Round(a3 % 60f);
		timer.value = LocalizationKeys.matchmaking_race_time.LocalizedFormat(num.ToString("00") + ":" + a4.ToString("00"));
	}

	private void FillPlayerInfo()
	{
		playerAvatar.value = GameManager.GetMainPlayerAvatarNotNull();
		playerName.value = m_prefs.playerProfile.name;
		// Uses the cached rating when present; otherwise it asks for season info asynchronously
		// and fills rating and rank only from the Simple season entry.
		if (m_globalRating.playerResult != null)
		{
			playerRating.value = m_globalRating.playerResult.rating;
			playerRank.value = m_globalRating.GetSpriteRank((ulong)m_globalRating.playerResult.rating);
			return;
		}
		GlobalRating.Instance.GetShortSeasonInfo(delegate(RestRatingSeasonInfo seasonInfo)
		{
			RestRatingSeasonShortInfo restRatingSeasonShortInfo = seasonInfo.infosPerType[RatingSeasonType.Simple.ToFriendlyString()];
			if (restRatingSeasonShortInfo.playerResult != null)
			{
				playerRating.value = restRatingSeasonShortInfo.playerResult.rating;
				playerRank.value = m_globalRating.GetSpriteRank((ulong)restRatingSeasonShortInfo.playerResult.rating);
			}
		});
	}

	private IEnumerator DelayFillPlayer()
	{
		yield return new WaitForSeconds(1f);
		FillPlayerInfo();
	}

	private IEnumerator StartLoading(Matchmaking.RestGameSearchResult info)
	{
		// Waits out the countdown shown by Update before connecting to the server in the match
		// result.
		yield return new WaitForSeconds(3f);
		Matchmaking.RestGameFoundInfo foundGame = info.foundGame;
		NetworkController.JointByMeta(foundGame.name, foundGame.publicIp, foundGame.clientPort, true);
	}

	private void UpdateInfo(Matchmaking.RestGameSearchResult result)
	{
		usersInQueue.value = LocalizationKeys.matchmaking_players_in_queue_title.LocalizedFormat(result.totalUsersInQueue);
		// Converts milliseconds to the same mm:ss form as the timer: 95000 ms becomes 95 s, shown
		// as "01:35".
		float num = (float)result.avgSearchTimeMills / 1000f;
		float a = UnityEngine.Mathf.FloorToInt(num / 60f);
		float a2 = UnityEngine.Mathf.Round(num % 60f);
		avgSearchTime.value = LocalizationKeys.matchmaking_avg_search_time_title.LocalizedFormat(a.ToString("00") + ":" + a2.ToString("00"));
	}

	private void GoToRace(Matchmaking.RestGameSearchResult result)
	{
		// Ignores repeat results once a match has been accepted.
		if (!searchDone.value)
		{
			m_matchmaking.StopSearch();
			// A valid match lists at least two players; otherwise the result is logged and the
			// search restarts.
			if (result.foundGame.opponents.Count < 2)
			{
				GameLog.Print(AlertLevel.Error, "GameSync", "The server sent false data for the connection: " + result.ToJson());
				StopAllCoroutines();
				FindRatingGame();
				return;
			}
			HideBottomPanel();
			searchDone.value = true;
			m_startTime = 3f;
			// The list includes the local player, so the first entry is skipped when its id
			// matches this player's id.
			Matchmaking.RestOppoentnInfo restOppoentnInfo = result.foundGame.opponents[0];
			PlayerId playerId = PlayerId.Parse(restOppoentnInfo.id);
			if (playerId == Overlay.playerId)
			{
				restOppoentnInfo = result.foundGame.opponents[1];
				playerId = PlayerId.Parse(restOppoentnInfo.id);
			}
			opponentName.value = restOppoentnInfo.name;
			opponentRating.value = (int)restOppoentnInfo.rating;
			opponentRank.value = GlobalRating.Instance.GetSpriteRank(restOppoentnInfo.rating);
			// The name set above is a placeholder until OnLoadedAvatar brings the overlay's name
			// and texture.
			Overlay.instance.RequestUserAvatarAndName(playerId, OnLoadedAvatar, AvatarSize.Small);
			// StartCoroutine needs an active object, so an inactive screen shows the match but
			// never starts loading.
			if (base.gameObject.activeSelf)
			{
				StopAllCoroutines();
				StartCoroutine(StartLoading(result));
			}
		}
	}

	private void OnLoadedAvatar(PlayerId id, string name, Texture2D texture)
	{
		opponentName.value = Overlay.UpdateNameIfNeed(opponentName.value, name);
		opponentAvatar.value = texture;
	}

	public void Cancel()
	{
		// Leaving is allowed only before a match is found; after that, the countdown proceeds to
		// loading.
		if (!searchDone.value)
		{
			if (base.gameObject.activeSelf)
			{
				StopAllCoroutines();
			}
			m_matchmaking.LeaveQuene(null);
			Hide();
			GarageGUIState.ExitToGarage();
		}
	}
}
