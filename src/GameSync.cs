using System;
using GameOverlay;

// The player's session with the game's online services. The token names the signed-in platform player plus a
// session id ("<uid>|<platform>:<session>"); the master-server and game-server stand-ins take the player from it.
public static class GameSync
{
    [Flags]
    public enum ConnectionError
    {
        None = 0,
        NoInternet = 1,
        NotSignedIn = 2
    }

    private static readonly string m_session = Guid.NewGuid().ToString("N");
    private static ApiClient m_apiClient;

    private static PlayerId signedInPlayer
    {
        get
        {
            if (!Overlay.IsReady() || Overlay.instance.player == null)
                return PlayerId.Invalid;
            return Overlay.playerId;
        }
    }

    public static string token
    {
        get
        {
            PlayerId player = signedInPlayer;
            return player.IsInvalid ? "" : player + ":" + m_session;
        }
    }

    // The overlay is still starting (no player yet).
    public static bool isAuthorizationInProgress
    {
        get { return !Overlay.IsReady(); }
    }

    public static bool isAuthorized
    {
        get { return GetConnectionErrorFlags() == (int)ConnectionError.None; }
    }

    // The master-server client for the current MultiplayerMasterServerUrl.
    public static ApiClient apiClient
    {
        get
        {
            string url = WebConfigManager.MultiplayerMasterServerUrl;
            if (m_apiClient == null || m_apiClient.url != url)
            {
                m_apiClient = new ApiClient(url, error =>
                {
                    GameLog.Print(AlertLevel.Warning, "GameSync", "Master server: " + error);
                });
            }
            return m_apiClient;
        }
    }

    public static int GetConnectionErrorFlags()
    {
        var flags = ConnectionError.None;
        if (Overlay.instance == null || !Overlay.instance.ConnectedToInternet())
            flags |= ConnectionError.NoInternet;
        if (signedInPlayer.IsInvalid)
            flags |= ConnectionError.NotSignedIn;
        return (int)flags;
    }

    public static string GetCurrentSyncStateMessage()
    {
        if (isAuthorized)
            return string.Empty;
        return LocalizationKeys.no_server_connection.Localized();
    }

    public static void TryEnterToMPZone(Action onAllowed, Action<string> onDenied)
    {
        if (isAuthorized)
        {
            if (onAllowed != null)
                onAllowed();
        }
        else if (onDenied != null)
        {
            onDenied(GetCurrentSyncStateMessage());
        }
    }
}
