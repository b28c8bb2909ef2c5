// Stand-in for Steamworks.NET: SteamFriends (persona, friends list, avatars, overlay activation, invites).
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            SteamAPI.RequireInit();
            return SteamStandIn.personaName;
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            SteamAPI.RequireInit();
            var user = SteamStandIn.FindUser(steamIDFriend.m_SteamID);
            return user != null && user.name != null ? user.name : "[unknown]";
        }

        public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend)
        {
            SteamAPI.RequireInit();
            var user = SteamStandIn.FindUser(steamIDFriend.m_SteamID);
            return user != null ? user.state : EPersonaState.k_EPersonaStateOffline;
        }

        // false: the client already has the user's data (no callback); true: a PersonaStateChange_t follows.
        public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly)
        {
            SteamAPI.RequireInit();
            if (SteamStandIn.FindUser(steamIDUser.m_SteamID) != null)
            {
                return false;
            }
            CallbackDispatcher.Post(new PersonaStateChange_t
            {
                m_ulSteamID = steamIDUser.m_SteamID,
                m_nChangeFlags = EPersonaChange.k_EPersonaChangeName
            });
            return true;
        }

        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            SteamAPI.RequireInit();
            return (iFriendFlags & EFriendFlags.k_EFriendFlagImmediate) != 0 ? SteamStandIn.friendIds.Count : 0;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            SteamAPI.RequireInit();
            var ids = SteamStandIn.friendIds;
            if ((iFriendFlags & EFriendFlags.k_EFriendFlagImmediate) == 0 || iFriend < 0 || iFriend >= ids.Count)
            {
                return CSteamID.Nil;
            }
            return new CSteamID(ids[iFriend]);
        }

        public static bool HasFriend(CSteamID steamIDFriend, EFriendFlags iFriendFlags)
        {
            SteamAPI.RequireInit();
            return (iFriendFlags & EFriendFlags.k_EFriendFlagImmediate) != 0 && SteamStandIn.friendIds.Contains(steamIDFriend.m_SteamID);
        }

        // Small and medium pictures come with the persona data; the large one loads (-1, then AvatarImageLoaded_t).
        public static int GetSmallFriendAvatar(CSteamID steamIDFriend)
        {
            SteamAPI.RequireInit();
            return SteamUtils.GetAvatarHandle(steamIDFriend.m_SteamID, SteamUtils.SmallAvatarSize, false);
        }

        public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
        {
            SteamAPI.RequireInit();
            return SteamUtils.GetAvatarHandle(steamIDFriend.m_SteamID, SteamUtils.MediumAvatarSize, false);
        }

        public static int GetLargeFriendAvatar(CSteamID steamIDFriend)
        {
            SteamAPI.RequireInit();
            return SteamUtils.GetAvatarHandle(steamIDFriend.m_SteamID, SteamUtils.LargeAvatarSize, true);
        }

        public static void SetPlayedWith(CSteamID steamIDUserPlayedWith)
        {
            SteamAPI.RequireInit();
            SteamStandIn.playedWith.Add(steamIDUserPlayedWith.m_SteamID);
        }

        // Sends a game invite carrying the connect string; only friends can be invited.
        public static bool InviteUserToGame(CSteamID steamIDFriend, string pchConnectString)
        {
            SteamAPI.RequireInit();
            if (!SteamStandIn.friendIds.Contains(steamIDFriend.m_SteamID))
            {
                return false;
            }
            SteamStandIn.invites.Add(new KeyValuePair<ulong, string>(steamIDFriend.m_SteamID, pchConnectString ?? ""));
            return true;
        }

        public static void ActivateGameOverlay(string pchDialog)
        {
            SteamAPI.RequireInit();
            SteamStandIn.OpenOverlay("dialog", pchDialog);
        }

        public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID)
        {
            SteamAPI.RequireInit();
            SteamStandIn.OpenOverlay("user", pchDialog + ":" + steamID.m_SteamID);
        }

        public static void ActivateGameOverlayToWebPage(string pchURL)
        {
            SteamAPI.RequireInit();
            SteamStandIn.OpenOverlay("webpage", pchURL);
        }

        public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag)
        {
            SteamAPI.RequireInit();
            SteamStandIn.OpenOverlay("store", nAppID.m_AppId.ToString());
        }
    }
}
