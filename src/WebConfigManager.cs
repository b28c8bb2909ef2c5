using System;
using UnityEngine;

// Online configuration: where the multiplayer master server, the CDN and the chat server are, and the cross-play
// rules. Each address is, first found: the value set on the property (host, tests), the environment variable
// (GAME_MASTER_URL, GAME_CDN_URL, GAME_CHAT_URL), the PlayerPrefs key (master_url, cdn_url, chat_url), else the
// default: the master stand-in at http://127.0.0.1:8080/, its "cdn/" folder, and its "chat" WebSocket.
public static class WebConfigManager
{
    public enum EStatus
    {
        NotInitialized,
        Ready,
        HaveNoInternet
    }

    private const string DefaultMasterUrl = "http://127.0.0.1:8080/";

    private static string m_masterUrl;
    private static string m_cdnUrl;
    private static string m_chatUrl;

    public static EStatus status { get; set; } = EStatus.NotInitialized;

    public static string MultiplayerMasterServerUrl
    {
        get { return WithSlash(FirstSet(m_masterUrl, Environment.GetEnvironmentVariable("GAME_MASTER_URL"), PlayerPrefs.GetString("master_url", string.Empty), DefaultMasterUrl)); }
        set { m_masterUrl = value; }
    }

    public static string CdnRootUrl
    {
        get { return WithSlash(FirstSet(m_cdnUrl, Environment.GetEnvironmentVariable("GAME_CDN_URL"), PlayerPrefs.GetString("cdn_url", string.Empty), MultiplayerMasterServerUrl + "cdn/")); }
        set { m_cdnUrl = value; }
    }

    // http(s)://host/ of the master -> ws(s)://host/chat
    public static string ChatServerUrl
    {
        get { return FirstSet(m_chatUrl, Environment.GetEnvironmentVariable("GAME_CHAT_URL"), PlayerPrefs.GetString("chat_url", string.Empty), "ws" + MultiplayerMasterServerUrl.Substring(4) + "chat"); }
        set { m_chatUrl = value; }
    }

    public static bool ServerAllowCrossPlatform { get; set; } = true;
    public static int CrossPlatformMask { get; set; } = GameOverlay.UserPlatform.AllMask;

    public static event Action OnInitCompleteEvent;

    // Called once the game starts (StartState): the configuration is ready once the master server answers (any answer);
    // without an answer the game has no server connection.
    public static void Init()
    {
        status = EStatus.NotInitialized;
        GameLog.Print(AlertLevel.Notify, "System", "web config: master " + MultiplayerMasterServerUrl + ", cdn " + CdnRootUrl
            + ", chat " + (string.IsNullOrEmpty(ChatServerUrl) ? "none" : ChatServerUrl));

        new BestHTTP.HTTPRequest(new Uri(MultiplayerMasterServerUrl), (request, response) =>
        {
            status = response != null ? EStatus.Ready : EStatus.HaveNoInternet;
            if (response != null && OnInitCompleteEvent != null)
                OnInitCompleteEvent();
        }).Send();
    }

    private static string FirstSet(params string[] values)
    {
        foreach (string value in values)
        {
            if (!string.IsNullOrWhiteSpace(value))
                return value.Trim();
        }
        return string.Empty;
    }

    private static string WithSlash(string url)
    {
        return url.Length == 0 || url.EndsWith("/") ? url : url + "/";
    }
}
