namespace PelvaLix.Gameplay.RatingSystem
{
    // Kind of rating season; the server keys its per-type infos by the friendly name ("simple").
    public enum RatingSeasonType
    {
        Simple = 0
    }

    public static class SeasonTypeExtensions
    {
        public static string ToFriendlyString(this RatingSeasonType type)
        {
            switch (type)
            {
                case RatingSeasonType.Simple:
                    return "simple";
                default:
                    return type.ToString().ToLowerInvariant();
            }
        }
    }
}
