// Stand-in for Steamworks.NET: SteamAPI (init, shutdown, the RunCallbacks pump).
using System;

namespace Steamworks
{
    public static class SteamAPI
    {
        private static bool s_initialized;

        public static bool Init()
        {
            if (!SteamStandIn.steamRunning)
            {
                return false;
            }
            s_initialized = true;
            return true;
        }

        // Queued callbacks and results are lost. Registered Callback/CallResult objects stay registered (Steamworks.NET
        // drops them), so a test can Shutdown and Init again within one process.
        public static void Shutdown()
        {
            s_initialized = false;
            CallbackDispatcher.ClearQueue();
        }

        // Delivers the callbacks and call results that are due; does nothing before Init.
        public static void RunCallbacks()
        {
            if (!s_initialized)
            {
                return;
            }
            CallbackDispatcher.Run();
        }

        // What Steamworks.NET does when an interface is used before SteamAPI.Init.
        internal static void RequireInit()
        {
            if (!s_initialized)
            {
                throw new InvalidOperationException("Steamworks is not initialized.");
            }
        }
    }
}
