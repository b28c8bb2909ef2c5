using System.Collections.Generic;
using Binding;
using Binding.Base;
using PelvaLix.Gameplay.RatingSystem;

// The rating leaderboard (main menu, multiplayer page): the leagues and sub-leagues with their rating bands, the
// player's rating, place and sub-league, and the season phase.
public class UIRatingTableContext : BaseBindingBehaviourTarget
{
    public class Row : BaseListElementData
    {
        public readonly StringProperty title = new StringProperty();
        public readonly StringProperty ratingRange = new StringProperty();
        public readonly BoolProperty isPlayerLeague = new BoolProperty();
    }

    public readonly ListProperty rows = new ListProperty();
    public readonly StringProperty seasonState = new StringProperty();
    public readonly StringProperty playerRating = new StringProperty("N/A");
    public readonly StringProperty playerPlace = new StringProperty("N/A");

    protected override void OnActivate()
    {
        base.OnActivate();

        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.league_caps.Localized());
        ShowBottomPanel(new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = GoToBack });
        BringForwardByDepth();

        GlobalRating.Instance.GetShortSeasonInfo(FillSeason);
        GlobalRating.Instance.GetLeaguesInfo(FillLeagues);
    }

    protected override bool OnEscape()
    {
        GoToBack();
        return true;
    }

    public void GoToBack()
    {
        Hide();
    }

    private void FillSeason(RestRatingSeasonInfo info)
    {
        RestRatingSeasonShortInfo simple;
        if (info == null || !info.infosPerType.TryGetValue(RatingSeasonType.Simple.ToFriendlyString(), out simple) || simple == null)
            return;

        switch (simple.currentPhaseValue)
        {
            case RatingSeasonState.Loading:
                seasonState.value = LocalizationKeys.rating_challenge_loading.Localized();
                break;
            case RatingSeasonState.Finished:
            case RatingSeasonState.Finishing:
                seasonState.value = LocalizationKeys.rating_challenge_finished.Localized();
                break;
            case RatingSeasonState.Active:
            case RatingSeasonState.NoNewRaces:
                seasonState.value = string.Empty;
                break;
            default:
                seasonState.value = LocalizationKeys.rating_challenge_inactive.Localized();
                break;
        }

        if (simple.playerResult != null)
            playerRating.value = simple.playerResult.rating.ToString();
    }

    // Highest league first, as a table reads.
    private void FillLeagues(RestLeaguesInfo info)
    {
        var list = new List<BaseListElementData>();
        if (info != null && info.leagues != null)
        {
            for (int l = info.leagues.Count - 1; l >= 0; l--)
            {
                RestLeagueInfo league = info.leagues[l];
                for (int s = league.subLeagueConfigs.Count - 1; s >= 0; s--)
                {
                    RestSubLeagueConfig sub = league.subLeagueConfigs[s];
                    bool mine = info.playerPosition != null && league.leagueId == info.playerPosition.leagueId
                                && sub.subLeagueId == info.playerPosition.subLeagueId;
                    var row = new Row();
                    row.title.value = LocalizationKeys.globalrating_league_.AddLocalized((info.leagues.Count - l).ToString()) + " / "
                                      + LocalizationKeys.globalrating_subleague_.AddLocalized((league.subLeagueConfigs.Count - s).ToString());
                    row.ratingRange.value = sub.maxRating == int.MaxValue ? sub.minRating + "+" : sub.minRating + " - " + sub.maxRating;
                    row.isPlayerLeague.value = mine;
                    list.Add(row);

                    if (mine)
                        playerPlace.value = (info.playerPosition.positionInSubLeague + 1) + " " + LocalizationKeys.rating_position_title.Localized() + " / " + row.title.value;
                }
            }
        }
        rows.value = list;
    }
}
