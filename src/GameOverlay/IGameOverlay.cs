using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameOverlay
{
    // The platform layer (Steam on PC): identity, friends, avatars, DLC, storage, stats, workshop, system overlay.
    public interface IGameOverlay
    {
        bool Init();
        bool isShut { get; }
        bool IsReadyToStart();
        IEnumerator PrepareFirstPlayer();

        IStorageSystem CreateStorageSystem();
        IStatsWorker CreateStatsWorker();
        IUGCManager UGC { get; }

        UserPlatform.Id GetPlatform();
        string GetUnicPlayerHashString();
        IPlayer player { get; }
        IEnumerable<IPlayer> friends { get; }
        event Action<PlayerId, PlayerState> friendPresenceChangedAction;

        void SetUserName(PlayerId id, string name);
        void RequestUserName(PlayerId id);
        void RequestUserAvatarAndName(PlayerId id, Action<PlayerId, string, Texture2D> onDone, AvatarSize size);
        string GetFilteredCachedText(TextFilterType type, UserPlatform.Id platform, string text, Action<string> onFiltered);
        bool IsFriend(PlayerId id);
        void SetPlayedWith(PlayerId id);
        void InviteFriend(PlayerId id);
        void ShowProfile(PlayerId id);
        void ShowLastPlayed();

        bool ConnectedToInternet();
        bool IsValidAge { get; }
        bool NeedUpdatePatch { get; }
        bool IsUserGeneratedContentRestricted { get; }
        bool IsSystemOverlayShowed();
        void OnPhotoMode(bool active);
        IEnumerator ShareScreenshot(Func<Texture2D> capture);

        bool IsDLCInstalled(DLCCode code);
        void ShowBuyDLCPage(DLCCode code);
        string GetDLCName(DLCCode code);
        string GetDLCShortName(DLCCode code);
    }
}
