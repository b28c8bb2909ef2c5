/*
 * Base for fetched subscription data, tracking whether the loaded contents are valid.
 */
namespace GameOverlay
{
    public class SteamSubscribtionData
    {
        public SteamSubscribtionManager.DataState isValid { get; set; }
    }
}
