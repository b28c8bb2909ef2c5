namespace GameOverlay
{
    // Content packs that gate cars, tracks, parts and vinyls. NONE: free content. Subscription is the
    // master-server subscription, not a Steam DLC; FreeContent unlocks everything when owned.
    public enum DLCCode
    {
        NONE = 0,
        Gold = 1,
        FreeContent = 2,
        Subscription = 3
    }
}
