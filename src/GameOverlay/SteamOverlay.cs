using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Steamworks;
using UnityEngine;

namespace GameOverlay
{
    // The Steam platform layer: SteamAPI init and the per-frame callback pump, the signed-in player, friends,
    // names and avatars of other users, and the services built on Steam (storage, stats, workshop, subscription).
    public partial class SteamOverlay : IGameOverlay
    {
        private bool m_initialized;
        private SteamPlayer m_player;
        private readonly List<SteamFriend> m_friends = new List<SteamFriend>();
        private readonly Dictionary<PlayerId, string> m_userNames = new Dictionary<PlayerId, string>();
        private readonly HashSet<PlayerId> m_nameRequests = new HashSet<PlayerId>();
        private IUGCManager m_ugc = new VoidUGCManager();
        private SteamOverlayPump m_pump;

        private Callback<PersonaStateChange_t> m_personaStateChanged;
        private Callback<GameOverlayActivated_t> m_overlayActivated;

        public SteamSubscribtionManager steamSubscribtionManager { get; private set; } = new SteamSubscribtionManager();

        public event Action<PlayerId, PlayerState> friendPresenceChangedAction;

        // Callers test the overlay like a Unity object: `steamOverlay && ...`.
        public static implicit operator bool(SteamOverlay overlay)
        {
            return !ReferenceEquals(overlay, null);
        }

        public bool Init()
        {
            if (!m_initialized)
            {
                if (!SteamAPI.Init())
                {
                    GameLog.Print(AlertLevel.Error, "Steam", "SteamAPI.Init failed: Steam is not running");
                    return false;
                }
                m_initialized = true;
                CreateServices();
            }
            EnsurePump();
            return true;
        }

        private void CreateServices()
        {
            m_personaStateChanged = Callback<PersonaStateChange_t>.Create(OnPersonaStateChanged);
            m_overlayActivated = Callback<GameOverlayActivated_t>.Create(OnOverlayActivated);

            steamSubscribtionManager.Init();

            m_ugc = new SteamUGCManager();
            m_ugc.Init(this);
        }

        // The pump lives on a scene object; a cleared scene loses it and the next Init brings it back.
        private void EnsurePump()
        {
            if (m_pump)
            {
                return;
            }
            var go = new GameObject("SteamOverlay");
            UnityEngine.Object.DontDestroyOnLoad(go);
            m_pump = go.AddComponent<SteamOverlayPump>();
            m_pump.Attach(this);
        }

        // Once per frame: Steam callbacks and call results, then the subscription requests and the workshop queue.
        public void Update()
        {
            if (!m_initialized)
            {
                return;
            }
            SteamAPI.RunCallbacks();
            steamSubscribtionManager.Update();
            m_ugc.Update();
        }

        // Steam goes away (application quit). The services built on it are dropped; a later Init builds fresh ones.
        public void Shutdown()
        {
            if (!m_initialized)
            {
                return;
            }
            SteamAPI.Shutdown();
            m_initialized = false;

            m_personaStateChanged.Dispose();
            m_overlayActivated.Dispose();
            m_systemOverlayShowed = false;
            m_nameRequests.Clear();
            steamSubscribtionManager = new SteamSubscribtionManager();
            m_ugc = new VoidUGCManager();
        }

        public bool isShut
        {
            get { return !m_initialized; }
        }

        public bool IsReadyToStart()
        {
            return m_initialized && m_player != null;
        }

        public IEnumerator PrepareFirstPlayer()
        {
            if (!m_initialized)
            {
                GameLog.Print(AlertLevel.Error, "Steam", "PrepareFirstPlayer: Steam is not initialized");
                yield break;
            }

            var steamId = SteamUser.GetSteamID();
            m_player = new SteamPlayer();
            m_player.id = new PlayerId(UserPlatform.Id.Steam, steamId.m_SteamID);
            m_player.avatar = SteamAvatar.GetDefault();

            RefreshFriends();

            var player = m_player;
            new SteamAvatar(steamId, AvatarSize.Large, texture =>
            {
                if (texture != null)
                {
                    player.avatar = texture;
                }
                Overlay.OnPlayerAvatarDecoded.Raise(new Overlay.AvatarInfo(player.id, player.avatar));
            });

            yield return null;
        }

        public IPlayer player
        {
            get { return m_player; }
        }

        public IEnumerable<IPlayer> friends
        {
            get
            {
                RefreshFriends();
                return m_friends;
            }
        }

        public UserPlatform.Id GetPlatform()
        {
            return UserPlatform.Id.Steam;
        }

        // Stable per account (names the per-player input config file).
        public string GetUnicPlayerHashString()
        {
            ulong uid = 0;
            if (m_player != null)
            {
                uid = m_player.id.uid;
            }
            else if (m_initialized)
            {
                uid = SteamUser.GetSteamID().m_SteamID;
            }
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(uid.ToString()));
                var text = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    text.Append(b.ToString("x2"));
                }
                return text.ToString();
            }
        }

        public IStorageSystem CreateStorageSystem()
        {
            return new SteamStorageSystem(this);
        }

        public IStatsWorker CreateStatsWorker()
        {
            if (!m_initialized)
            {
                return new VoidStatsWorker();
            }
            return new SteamStatsWorker();
        }

        public IUGCManager UGC
        {
            get { return m_ugc; }
        }

        // ---- other users ----

        public void SetUserName(PlayerId id, string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                m_userNames[id] = name;
            }
        }

        public void RequestUserName(PlayerId id)
        {
            if (id.platform != UserPlatform.Id.Steam || !m_initialized)
            {
                string cached;
                if (m_userNames.TryGetValue(id, out cached))
                {
                    Overlay.OnUserNameUpdate.Raise(new Overlay.UserInfo(id, cached));
                }
                return;
            }

            if (SteamFriends.RequestUserInformation(ToSteam(id), true))
            {
                // Steam fetches it: PersonaStateChange_t answers.
                m_nameRequests.Add(id);
                return;
            }
            Overlay.OnUserNameUpdate.Raise(new Overlay.UserInfo(id, GetUserName(id)));
        }

        public void RequestUserAvatarAndName(PlayerId id, Action<PlayerId, string, Texture2D> onDone, AvatarSize size)
        {
            if (id.platform != UserPlatform.Id.Steam || id.IsInvalid || !m_initialized)
            {
                onDone?.Invoke(id, GetUserName(id), SteamAvatar.GetDefault());
                return;
            }
            new SteamAvatar(ToSteam(id), size, texture =>
            {
                onDone?.Invoke(id, GetUserName(id), texture != null ? texture : SteamAvatar.GetDefault());
            });
        }

        // Steam on PC filters nothing: the text comes back as is, at once.
        public string GetFilteredCachedText(TextFilterType type, UserPlatform.Id platform, string text, Action<string> onFiltered)
        {
            var filtered = text ?? string.Empty;
            onFiltered?.Invoke(filtered);
            return filtered;
        }

        public bool IsFriend(PlayerId id)
        {
            return m_initialized && id.platform == UserPlatform.Id.Steam &&
                   SteamFriends.HasFriend(ToSteam(id), EFriendFlags.k_EFriendFlagImmediate);
        }

        public void SetPlayedWith(PlayerId id)
        {
            if (m_initialized && id.platform == UserPlatform.Id.Steam && !id.IsInvalid && (m_player == null || id != m_player.id))
            {
                SteamFriends.SetPlayedWith(ToSteam(id));
            }
        }

        // The invite carries the room to join.
        public void InviteFriend(PlayerId id)
        {
            if (!m_initialized || id.platform != UserPlatform.Id.Steam)
            {
                return;
            }
            var game = SyncMultiplayer.NetworkController.InstanceGame;
            var room = game != null ? game.CurrentRoom : null;
            if (room == null)
            {
                GameLog.Print(AlertLevel.Warning, "Steam", "InviteFriend: not in a room");
                return;
            }
            SteamFriends.InviteUserToGame(ToSteam(id), room.Name);
        }

        public void ShowProfile(PlayerId id)
        {
            if (m_initialized && id.platform == UserPlatform.Id.Steam)
            {
                SteamFriends.ActivateGameOverlayToUser("steamid", ToSteam(id));
            }
        }

        public void ShowLastPlayed()
        {
            if (m_initialized)
            {
                SteamFriends.ActivateGameOverlay("Players");
            }
        }

        private string GetUserName(PlayerId id)
        {
            string name = null;
            if (m_initialized && id.platform == UserPlatform.Id.Steam && !id.IsInvalid)
            {
                name = SteamFriends.GetFriendPersonaName(ToSteam(id));
                if (name == "[unknown]")
                {
                    name = null;
                }
            }
            if (string.IsNullOrEmpty(name) && !m_userNames.TryGetValue(id, out name))
            {
                name = Overlay.UNKNOWN_USER_NAME;
            }
            return name;
        }

        private void RefreshFriends()
        {
            if (!m_initialized)
            {
                return;
            }
            var flags = EFriendFlags.k_EFriendFlagImmediate;
            int count = SteamFriends.GetFriendCount(flags);
            var current = new List<SteamFriend>(count);
            for (int i = 0; i < count; i++)
            {
                var steamId = SteamFriends.GetFriendByIndex(i, flags);
                var friend = m_friends.Find(f => f.steamId == steamId);
                if (friend == null)
                {
                    friend = new SteamFriend(steamId.m_SteamID);
                    friend.avatar = SteamAvatar.GetDefault() ?? new Texture2D(32, 32);
                    var target = friend;
                    new SteamAvatar(steamId, AvatarSize.Small, texture =>
                    {
                        if (texture != null)
                        {
                            target.avatar = texture;
                        }
                    });
                }
                friend.nickName = SteamFriends.GetFriendPersonaName(steamId);
                friend.state = ToPlayerState(SteamFriends.GetFriendPersonaState(steamId));
                current.Add(friend);
            }
            m_friends.Clear();
            m_friends.AddRange(current);
        }

        private void OnPersonaStateChanged(PersonaStateChange_t change)
        {
            var id = new PlayerId(UserPlatform.Id.Steam, change.m_ulSteamID);
            var steamId = new CSteamID(change.m_ulSteamID);

            if ((change.m_nChangeFlags & EPersonaChange.k_EPersonaChangeName) != 0 || m_nameRequests.Contains(id))
            {
                m_nameRequests.Remove(id);
                Overlay.OnUserNameUpdate.Raise(new Overlay.UserInfo(id, GetUserName(id)));
            }

            if ((change.m_nChangeFlags & EPersonaChange.k_EPersonaChangeStatus) != 0 &&
                SteamFriends.HasFriend(steamId, EFriendFlags.k_EFriendFlagImmediate))
            {
                var state = ToPlayerState(SteamFriends.GetFriendPersonaState(steamId));
                var friend = m_friends.Find(f => f.steamId == steamId);
                if (friend != null)
                {
                    friend.state = state;
                }
                friendPresenceChangedAction?.Invoke(id, state);
            }
        }

        private static PlayerState ToPlayerState(EPersonaState state)
        {
            return state == EPersonaState.k_EPersonaStateOffline ? PlayerState.Offline : PlayerState.Online;
        }

        private static CSteamID ToSteam(PlayerId id)
        {
            return new CSteamID(id.uid);
        }
    }
}
