using System.Collections.Generic;
using Binding;
using DB;
using DB.Meta;
using GameOverlay;
using PelvaLix.Gameplay.RatingSystem;
using SyncMultiplayer;

// The player's rating game as the loading screen shows it. A game found by matchmaking is a battle race: the player
// against the opponent of the found game, in the player's rating league, on the track of the joined room. Replays of
// league top runs are not kept in this build, so there is no top replay.
public class MultiplayerManager
{
    public enum EMultiplayerState
    {
        None,
        TrainingRace,
        QualificationRace,
        BattleRace,
        Replay,
        TopReplay
    }

    public class ClientSettings
    {
        // scene of the track raced
        public string mapName = string.Empty;
    }

    public class League
    {
        // localization key of the league name
        public string name = string.Empty;
        public ClientSettings clientSettings = new ClientSettings();
    }

    public EMultiplayerState currentState
    {
        get
        {
            NetworkGame game = NetworkController.InstanceGame;
            return game != null && game.isMatchmaking ? EMultiplayerState.BattleRace : EMultiplayerState.None;
        }
    }

    public bool isInNetworkRace
    {
        get { return currentState != EMultiplayerState.None; }
    }

    public League currentLeague
    {
        get
        {
            var league = new League();
            league.name = LeagueKey(currentUser.elo);
            NetworkGame game = NetworkController.InstanceGame;
            var model = DI.DependencyInjector.Resolve<BaseModel>();
            Track track = game != null && model != null ? model.GetById<Track>(game.lastRoomOptions.TrackID) : null;
            if (track != null)
                league.clientSettings.mapName = track.scene;
            return league;
        }
    }

    public User currentUser
    {
        get
        {
            var prefs = DI.DependencyInjector.Resolve<GamePrefs>();
            RestRatingPlayerResult result = GlobalRating.Instance.playerResult;
            return new User
            {
                nickname = prefs != null ? prefs.playerProfile.name : string.Empty,
                elo = result != null ? result.rating : (int?)null
            };
        }
    }

    // The other player of the found game, null when there is none.
    public Opponent currentOpponent
    {
        get
        {
            Matchmaking.RestOppoentnInfo info = OpponentInfo();
            return info != null ? new Opponent { nickname = info.name, elo = (int)info.rating } : null;
        }
    }

    // The opponent's car and setup as raced (from the player in the room), null until the opponent is there.
    public MultiplayerGhost GetOpponentGhost()
    {
        Matchmaking.RestOppoentnInfo info = OpponentInfo();
        NetworkGame game = NetworkController.InstanceGame;
        if (info == null || game == null)
            return null;
        NetworkPlayer player = game.FindPlayer(PlayerId.Parse(info.id));
        if (player == null || player.PlayerProperties == null)
            return null;
        var ghost = new MultiplayerGhost();
        ghost.settings.carId = player.PlayerProperties.CarId;
        ghost.settings.profileId = player.PlayerProperties.ProfileId;
        return ghost;
    }

    public TopReplay GetCurrentTopReplay()
    {
        return null;
    }

    private Matchmaking.RestOppoentnInfo OpponentInfo()
    {
        if (!isInNetworkRace)
            return null;
        Matchmaking.RestGameFoundInfo game = Matchmaking.instance.lastFoundGame;
        if (game == null || game.opponents == null)
            return null;
        foreach (var opponent in game.opponents)
        {
            if (PlayerId.Parse(opponent.id) != Overlay.playerId)
                return opponent;
        }
        return null;
    }

    // "globalrating_league_<n>" (1 = the highest league) of the league holding the rating.
    private static string LeagueKey(int? rating)
    {
        RestLeaguesInfo table = GlobalRating.Instance.lastLeaguesInfo;
        if (rating.HasValue && table != null && table.leagues != null)
        {
            List<RestLeagueInfo> leagues = table.leagues;
            for (int l = 0; l < leagues.Count; l++)
            {
                foreach (RestSubLeagueConfig sub in leagues[l].subLeagueConfigs)
                {
                    if (rating.Value >= sub.minRating && rating.Value <= sub.maxRating)
                        return LocalizationKeys.globalrating_league_.KeyValue + (leagues.Count - l);
                }
            }
        }
        return LocalizationKeys.globalrating_league_.KeyValue;
    }
}
