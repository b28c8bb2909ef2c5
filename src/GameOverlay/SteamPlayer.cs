/*
 * Two IPlayer implementations backed by Steam. SteamPlayer stands for the local user: it reads the
 * nickname from the Steam persona each time and always reports Online. SteamFriend is built from a
 * Steam ID, which then stays fixed, while its avatar, nickname and state can be set freely. Both
 * derive steamId by casting id.uid, so the uid is expected to hold the 64-bit Steam ID.
 */
using Steamworks;
using UnityEngine;


namespace GameOverlay
{
    public class SteamPlayer : IPlayer
    {
        private Texture2D m_avatar = null;
        public PlayerId id { get; set; }
        public CSteamID steamId
        {
            get
            {
                return (CSteamID)id.uid;
            }
        }
        public Texture2D avatar
        {
            get
            {
                return m_avatar;
                }
            set
            {
                m_avatar = value;
            }
        }
        public string nickName {
            get {
                return SteamFriends.GetPersonaName();
            }
            set {
                Debug.LogWarning("ISteamPlayer>nickName: set not allowed!");
            }
        }
        public PlayerState state
        {
            get
            {
                return PlayerState.Online;
            }
            set
            {
                Debug.LogWarning("ISteamPlayer>state: set not allowed!");
            }
        }
    }
    public class SteamFriend : IPlayer
    {
        PlayerId m_friendId;

        public PlayerId id {
            get
            {
                return m_friendId;
            }
            set
            {
                // The id is fixed in the constructor with the Steam platform tag, so assignments
                // only log a warning.
                Debug.LogWarning("SteamFriend > id: set not allowed!");
            }
        }
        public CSteamID steamId
        {
            get
            {
                return (CSteamID)id.uid;
            }
        }
        public Texture2D avatar
        {
            get;
            set;
        }
        public string nickName {
            get;
            set;
        }
        public PlayerState state
        {
            get;
            set;
        }

        public SteamFriend(ulong steamId)
        {
            m_friendId = new PlayerId(UserPlatform.Id.Steam, steamId);
        }
    }
}
