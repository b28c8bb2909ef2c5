using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;

namespace GameOverlay
{
    // Steam side of DLC ownership, store pages, the system overlay and screenshots.
    public partial class SteamOverlay
    {
        private class DLCInfo
        {
            public uint appId;
            public string name;
            public string shortName;
        }

        // Steam app ids of the DLC are placeholders: the first commit carries no real app ids (cf. SteamUGCManager.WorkshopAppId).
        private static readonly Dictionary<DLCCode, DLCInfo> s_dlcs = new Dictionary<DLCCode, DLCInfo>
        {
            { DLCCode.Gold, new DLCInfo { appId = 1001u, name = "Gold Pack", shortName = "GOLD" } },
            { DLCCode.FreeContent, new DLCInfo { appId = 1002u, name = "Free Content", shortName = "FREE" } },
        };

        // Steam API language names → ISO 639-1 (the master server takes the latter).
        public static readonly Dictionary<string, string> steamLangToIso6391 = new Dictionary<string, string>
        {
            { "arabic", "ar" }, { "bulgarian", "bg" }, { "schinese", "zh" }, { "tchinese", "zh" }, { "czech", "cs" },
            { "danish", "da" }, { "dutch", "nl" }, { "english", "en" }, { "finnish", "fi" }, { "french", "fr" },
            { "german", "de" }, { "greek", "el" }, { "hungarian", "hu" }, { "indonesian", "id" }, { "italian", "it" },
            { "japanese", "ja" }, { "koreana", "ko" }, { "norwegian", "no" }, { "polish", "pl" }, { "portuguese", "pt" },
            { "brazilian", "pt" }, { "romanian", "ro" }, { "russian", "ru" }, { "spanish", "es" }, { "latam", "es" },
            { "swedish", "sv" }, { "thai", "th" }, { "turkish", "tr" }, { "ukrainian", "uk" }, { "vietnamese", "vi" },
        };

        private bool m_systemOverlayShowed;

        public bool IsDLCInstalled(DLCCode code)
        {
            switch (code)
            {
                case DLCCode.NONE:
                    return true;
                case DLCCode.Subscription:
                    return steamSubscribtionManager.hasSubscription;
            }
            DLCInfo info;
            return m_initialized && s_dlcs.TryGetValue(code, out info) && SteamApps.BIsDlcInstalled(new AppId_t(info.appId));
        }

        // The subscription is sold by the game, not the Steam store: its "page" is the subscription offer.
        public void ShowBuyDLCPage(DLCCode code)
        {
            if (code == DLCCode.Subscription)
            {
                UIMessageBox.ShowSubscriptionDialog(null);
                return;
            }
            DLCInfo info;
            if (!m_initialized || !s_dlcs.TryGetValue(code, out info))
            {
                GameLog.Print(AlertLevel.Warning, "Steam", "ShowBuyDLCPage: no store page for " + code);
                return;
            }
            SteamFriends.ActivateGameOverlayToStore(new AppId_t(info.appId), EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
        }

        // The game's DLC list on the Steam store.
        public void ShowDLCList()
        {
            if (m_initialized)
            {
                SteamFriends.ActivateGameOverlayToWebPage("https://store.steampowered.com/dlc/" + SteamUtils.GetAppID().m_AppId);
            }
        }

        public string GetDLCName(DLCCode code)
        {
            if (code == DLCCode.Subscription)
            {
                return LocalizationKeys.subscription_title.Localized();
            }
            DLCInfo info;
            return s_dlcs.TryGetValue(code, out info) ? info.name : string.Empty;
        }

        public string GetDLCShortName(DLCCode code)
        {
            if (code == DLCCode.Subscription)
            {
                return LocalizationKeys.subscription_title.Localized();
            }
            DLCInfo info;
            return s_dlcs.TryGetValue(code, out info) ? info.shortName : string.Empty;
        }

        public bool ConnectedToInternet()
        {
            return m_initialized && SteamUser.BLoggedOn();
        }

        // Age rating, patch and user-content restrictions are console-platform checks; Steam has none.
        public bool IsValidAge
        {
            get { return true; }
        }

        public bool NeedUpdatePatch
        {
            get { return false; }
        }

        public bool IsUserGeneratedContentRestricted
        {
            get { return false; }
        }

        public bool IsSystemOverlayShowed()
        {
            return m_systemOverlayShowed;
        }

        // Console overlays restrict sharing in photo mode; Steam does not.
        public void OnPhotoMode(bool active)
        {
        }

        // Saves the captured picture as PNG under persistentDataPath/screenshots and adds it to the Steam library.
        public IEnumerator ShareScreenshot(Func<Texture2D> capture)
        {
            var texture = capture != null ? capture() : null;
            if (texture == null)
            {
                yield break;
            }

            var folder = Path.Combine(Application.persistentDataPath, "screenshots");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "screenshot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png");
            File.WriteAllBytes(path, texture.EncodeToPNG());

            if (m_initialized)
            {
                SteamScreenshots.AddScreenshotToLibrary(path, null, texture.width, texture.height);
            }
            GameLog.Print(AlertLevel.Notify, "Steam", "Screenshot saved: " + path);
        }

        private void OnOverlayActivated(GameOverlayActivated_t state)
        {
            m_systemOverlayShowed = state.m_bActive != 0;
            GameEvents.OverlayStateChanged(m_systemOverlayShowed);
        }
    }
}
