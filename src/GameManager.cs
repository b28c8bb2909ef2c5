/*
 * Holds the scene-wide game manager singleton. It pauses and resumes the game by zeroing and
 * restoring the global time scale, and it keeps the main player's avatar, notifying listeners when
 * that avatar changes. It drives hotkey polling each fixed step, and also from Update while time
 * is frozen. Static helpers restart the game through the state machine and wipe locally stored
 * data.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using static GameOverlay.Overlay;

[AddComponentMenu("Scripts/Custom/GameManager")]
public class GameManager : MonoBehaviour
{
    public enum EVideoMoneySource
    {
        FreeCashShop,
        RaceResult
    }

    public static GameManager instance
    {
        get;
        private set;
    }

    public Texture2D steamIcon;
    public Texture2D ps4Icon;
    public Texture2D xboxIcon;
    public Texture2D defaultAvatar;

    public static Action<UnityEngine.Texture2D> onMainPlayerAvatarChanged;

    private float m_storedTimeScale;
    private bool m_gamePaused;
    private static Texture2D m_mainPlayerAvatar;
    public static float raceDisabledByPhysExplo_Time;

    public bool gamePaused
    {
        get { return m_gamePaused; }
    }

    public static bool isInGarage
    {
        get { return States.current is GarageGUIState; }
    }

    public bool isUnityUIActive
    {
        get;
        set;
    }

    public static Texture2D GetMainPlayerAvatarNotNull()
    {
        // Falls back to the singleton's default avatar, so the instance must already be awake.
        return m_mainPlayerAvatar != null ? m_mainPlayerAvatar : instance.defaultAvatar;
    }

    public static Texture2D mainPlayerAvatar
    {
        get
        {
            return m_mainPlayerAvatar;
        }
        set
        {
            // Listeners are notified only when the reference actually changes.
            if(m_mainPlayerAvatar != value)
            {
                m_mainPlayerAvatar = value;
                onMainPlayerAvatarChanged.Call(m_mainPlayerAvatar);
            }
        }
    }

    public void SetGamePause( bool pause )
    {
        // Repeated calls with the same value are ignored, so a second pause cannot overwrite the
        // stored time scale with 0.
        if ( m_gamePaused != pause )
        {
            m_gamePaused = pause;

            if (m_gamePaused)
            {
                m_storedTimeScale = Time.timeScale;
                Time.timeScale = 0.0f;
            }
            else
            {
                Time.timeScale = m_storedTimeScale;
            }
        }
    }

    private void Awake()
    {
        instance = this;
        
        GameOverlay.Overlay.OnPlayerAvatarDecoded.Subscribe(GameEventFlag.Global, (e) =>
        {
            // Only avatars decoded for the local overlay player become the main avatar.
            if(GameOverlay.Overlay.instance.player.id == e.userId)
                mainPlayerAvatar = e.avatar;
        });
    }

    private void Update()
    {
        // Unity does not run FixedUpdate while the time scale is zero, so hotkeys are polled here
        // instead to keep paused menus responsive.
        if(Time.timeScale == 0)
        {
            HotkeyManager.FixedUpdate();
        }
    }

    private void FixedUpdate()
    {
        HotkeyManager.FixedUpdate();
    }

    public static void GameRestart()
    {
        GameLog.Print(AlertLevel.Notify, "System", "Restart game...", null);

        DI.DependencyInjector.Resolve<GraphicsQuality>().ApplySettings();

        LocalizationService.ClearData();

        // Quality settings and localization data are refreshed before switching back to the start
        // state.
        States.Change<StartState>();
    }

    public static void ClearAllGameData()
    {
        LocalizationService.ClearLocalizationCache();
        CryptoPlayerPrefs.DeleteAll();
    }

    public Texture2D GetPlatformIcon(GameOverlay.UserPlatform.Id platformId)
    {
        switch(platformId)
        {
            case GameOverlay.UserPlatform.Id.PS4:
                return ps4Icon;
            case GameOverlay.UserPlatform.Id.Xbox:
                return xboxIcon;
            default:
                return steamIcon;
        }
    }
}
