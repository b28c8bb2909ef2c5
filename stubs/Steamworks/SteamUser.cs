// Stand-in for Steamworks.NET: SteamUser (the signed-in Steam account).
namespace Steamworks
{
    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            SteamAPI.RequireInit();
            return new CSteamID(SteamStandIn.localSteamId);
        }

        // Connected to the Steam servers.
        public static bool BLoggedOn()
        {
            SteamAPI.RequireInit();
            return SteamStandIn.loggedOn;
        }
    }
}
