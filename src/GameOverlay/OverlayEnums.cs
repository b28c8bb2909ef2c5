namespace GameOverlay
{
    public enum PlayerState
    {
        Offline,
        Online
    }

    public enum AvatarSize
    {
        Small,
        Normal,
        Large
    }

    // What a piece of user text is, for the platform's text filter.
    public enum TextFilterType
    {
        Nickname,
        Roomname
    }
}
