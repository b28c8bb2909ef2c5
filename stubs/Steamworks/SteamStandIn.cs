// Stand-in for the Steam client itself: the state behind the Steamworks interfaces, and the calls tests use to shape it.
// Licence and purchase answers are fixed (DLC not installed, micro-transactions not authorized); nothing here grants them.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public class SteamOverlayActivation
    {
        public string kind;     // "dialog", "user", "webpage", "store", "microtxn"
        public string target;   // dialog name / steam id / url / app id / order id

        public override string ToString()
        {
            return kind + ":" + target;
        }
    }

    public static class SteamStandIn
    {
        public const ulong DefaultLocalSteamId = 76561198000000001ul;

        internal class User
        {
            public ulong steamId;
            public string name;
            public EPersonaState state = EPersonaState.k_EPersonaStateOnline;
            // null = generated picture; avatarKind tells default/none.
            public byte[] avatarRGBA;
            public int avatarWidth;
            public int avatarHeight;
            public AvatarKind avatarKind = AvatarKind.Own;
        }

        internal enum AvatarKind { Own, SteamDefault, None }

        private static readonly Dictionary<ulong, User> s_users = new Dictionary<ulong, User>();
        private static readonly List<ulong> s_friendOrder = new List<ulong>();

        public static bool steamRunning = true;
        public static bool loggedOn = true;
        public static bool cloudEnabled = true;
        // The first commit carries app id 0 as its Steam app id placeholder (SteamUGCManager.WorkshopAppId); the client runs as that app.
        public static uint appId = 0u;
        public static string uiLanguage = "english";
        public static ulong localSteamId = DefaultLocalSteamId;
        public static string personaName = "Player";

        // When true an opened overlay reports itself closed on the following RunCallbacks (no user to close it).
        public static bool overlayClosesItself = true;
        public static bool isOverlayOpen { get; private set; }
        public static readonly List<SteamOverlayActivation> overlayActivations = new List<SteamOverlayActivation>();

        public static readonly List<ulong> playedWith = new List<ulong>();
        public static readonly List<KeyValuePair<ulong, string>> invites = new List<KeyValuePair<ulong, string>>();
        public static readonly List<string> screenshots = new List<string>();
        public static readonly List<ulong> microTxnOrders = new List<ulong>();

        // ---- people ----

        public static void AddFriend(ulong steamId, string name)
        {
            var user = GetOrAddUser(steamId);
            user.name = name;
            user.state = EPersonaState.k_EPersonaStateOnline;
            if (!s_friendOrder.Contains(steamId))
            {
                s_friendOrder.Add(steamId);
            }
        }

        // Another Steam user the client knows (a room mate, an opponent).
        public static void AddUser(ulong steamId, string name)
        {
            GetOrAddUser(steamId).name = name;
        }

        // width*height*4 bytes, rows top to bottom as Steam hands them out; scaled to each avatar size.
        public static void SetAvatar(ulong steamId, int width, int height, byte[] rgba)
        {
            if (rgba == null || rgba.Length < width * height * 4)
            {
                throw new ArgumentException("rgba must hold width*height*4 bytes");
            }
            var user = GetOrAddUser(steamId);
            user.avatarKind = AvatarKind.Own;
            user.avatarRGBA = (byte[])rgba.Clone();
            user.avatarWidth = width;
            user.avatarHeight = height;
            SteamUtils.ForgetAvatars(steamId);
        }

        // The user never set a picture: Steam serves its default avatar.
        public static void SetSteamDefaultAvatar(ulong steamId)
        {
            GetOrAddUser(steamId).avatarKind = AvatarKind.SteamDefault;
            SteamUtils.ForgetAvatars(steamId);
        }

        // No avatar at all: the Get*FriendAvatar calls answer 0.
        public static void SetNoAvatar(ulong steamId)
        {
            GetOrAddUser(steamId).avatarKind = AvatarKind.None;
            SteamUtils.ForgetAvatars(steamId);
        }

        // ---- overlay ----

        public static void CloseOverlay()
        {
            if (isOverlayOpen)
            {
                isOverlayOpen = false;
                CallbackDispatcher.Post(new GameOverlayActivated_t { m_bActive = 0 });
            }
        }

        internal static void OpenOverlay(string kind, string target)
        {
            overlayActivations.Add(new SteamOverlayActivation { kind = kind, target = target });
            if (!isOverlayOpen)
            {
                isOverlayOpen = true;
                CallbackDispatcher.Post(new GameOverlayActivated_t { m_bActive = 1 });
                if (overlayClosesItself)
                {
                    CallbackDispatcher.Schedule(CloseOverlay, 2);
                }
            }
        }

        // ---- micro-transactions ----

        // What Steam does when the publisher's server calls ISteamMicroTxn/InitTxn for this user (the master-server
        // stand-in calls it on txn/initTxn, from any thread): the purchase dialog opens in the overlay and the answer
        // comes back as MicroTxnAuthorizationResponse_t at a following RunCallbacks. The answer is always "not authorized".
        public static void InitTxn(ulong orderId)
        {
            CallbackDispatcher.Schedule(() =>
            {
                microTxnOrders.Add(orderId);
                OpenOverlay("microtxn", orderId.ToString());
                CallbackDispatcher.Post(new MicroTxnAuthorizationResponse_t
                {
                    m_ulOrderID = orderId,
                    m_bAuthorized = 0
                });
            }, 1);
        }

        // ---- workshop (see SteamUGC) ----

        public static ulong PublishItem(ulong ownerSteamId, string title, string[] tags, string contentFolder)
        {
            return SteamUGC.store.Publish(ownerSteamId, title, tags, contentFolder);
        }

        // Subscribing makes the Steam client install the item (its folder under ugcRoot).
        public static void SubscribeItem(ulong publishedFileId)
        {
            SteamUGC.store.Subscribe(publishedFileId);
        }

        public static SteamWorkshopItem GetItem(ulong publishedFileId)
        {
            return SteamUGC.store.Find(publishedFileId);
        }

        // ---- stats (see SteamUserStats) ----

        public static int storeStatsCount { get { return SteamUserStats.storeCount; } }

        public static bool TryGetStat(string name, out double value)
        {
            return SteamUserStats.TryPeek(name, out value);
        }

        // ---- everything back to a fresh client (registered callbacks stay with their owners) ----

        public static void Reset()
        {
            steamRunning = true;
            loggedOn = true;
            cloudEnabled = true;
            appId = 0u;
            uiLanguage = "english";
            // the signed-in user: STEAM_USER_ID and STEAM_USER_NAME (another player on this machine), else the default
            if (!ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_USER_ID"), out localSteamId))
                localSteamId = DefaultLocalSteamId;
            personaName = Environment.GetEnvironmentVariable("STEAM_USER_NAME") ?? "Player";
            overlayClosesItself = true;
            isOverlayOpen = false;
            overlayActivations.Clear();
            playedWith.Clear();
            invites.Clear();
            screenshots.Clear();
            microTxnOrders.Clear();
            s_users.Clear();
            s_friendOrder.Clear();
            CallbackDispatcher.ClearQueue();
            SteamUtils.ResetImages();
            SteamUserStats.ResetStore();
            SteamUGC.ResetStore();
        }

        // ---- for the interfaces ----

        internal static User GetOrAddUser(ulong steamId)
        {
            User user;
            if (!s_users.TryGetValue(steamId, out user))
            {
                user = new User { steamId = steamId };
                s_users[steamId] = user;
            }
            return user;
        }

        internal static User FindUser(ulong steamId)
        {
            if (steamId == localSteamId)
            {
                var local = GetOrAddUser(steamId);
                local.name = personaName;
                return local;
            }
            User user;
            return s_users.TryGetValue(steamId, out user) ? user : null;
        }

        internal static List<ulong> friendIds { get { return s_friendOrder; } }
    }
}
