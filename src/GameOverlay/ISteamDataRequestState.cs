namespace GameOverlay
{
    // A request of the subscription manager, dropped from its queue once isReady.
    public interface ISteamDataRequestState
    {
        string url { get; }
        bool isReady { get; }
    }
}
