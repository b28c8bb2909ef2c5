namespace PelvaLix.Gameplay.RatingSystem
{
    // Phase of a rating season as the master server names it.
    public enum RatingSeasonState
    {
        Inactive = 0,
        Loading,
        Active,
        NoNewRaces,
        Finishing,
        Finished
    }
}
