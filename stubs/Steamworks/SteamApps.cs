// Stand-in for Steamworks.NET: SteamApps (ownership). DLC is never installed; only the running app itself is owned.
namespace Steamworks
{
    public static class SteamApps
    {
        public static bool BIsDlcInstalled(AppId_t appID)
        {
            SteamAPI.RequireInit();
            return false;
        }
    }
}
