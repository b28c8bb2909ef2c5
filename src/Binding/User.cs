namespace Binding
{
    // The player in a rating game (MultiplayerManager.currentUser): name and rating, null before the first season
    // result. Kept out of the global namespace, where it would hide Sfs2X.Entities.User from the SmartFox code.
    public class User
    {
        public string nickname = string.Empty;
        public int? elo;
    }
}
