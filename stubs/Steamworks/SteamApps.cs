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

        public static bool BIsSubscribedApp(AppId_t appID)
        {
            SteamAPI.RequireInit();
            return appID.m_AppId == SteamStandIn.appId;
        }
    }
}
