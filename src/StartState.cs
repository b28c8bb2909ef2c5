using System.Collections;
using UnityEngine;

// First state of the game (and of a restart): shows the splash, starts the platform overlay, prepares the player and
// the saved prefs (applying the saved options), starts the stats and the game engine, then changes to the garage
// (which fades the splash).
public class StartState : BaseGameState
{
    private Coroutine m_boot;
    private GameObject m_splashTemplate;

    public override void OnEnter()
    {
        base.OnEnter();
        m_boot = StartCoroutine(Boot());
    }

    public override void OnExit()
    {
        if (m_boot != null)
        {
            StopCoroutine(m_boot);
            m_boot = null;
        }
        base.OnExit();
    }

    private IEnumerator Boot()
    {
        // On a restart the engine starts again: screens and models built meanwhile wait for the new start.
        GameEvents.OnGameEngineStart.Reset();

        ShowSplash();
        UIStartScreen.SetStatusText(LocalizationKeys.start_status_platform.Localized());
        yield return null;

        if (GameOverlay.Overlay.Create() == null)
        {
            UIStartScreen.SetStatusText(LocalizationKeys.start_status_platform_error.Localized());
            GameLog.Print(AlertLevel.FatalError, "System", "StartState: the platform overlay did not start");
            m_boot = null;
            yield break;
        }
        WebConfigManager.Init();

        UIStartScreen.SetStatusText(LocalizationKeys.start_status_profile.Localized());
        yield return StartCoroutine(GameOverlay.Overlay.PreparePlayer());

        // the saved options take effect: effects volume and camera options, then the graphics
        DI.DependencyInjector.Resolve<GamePrefs>().globals.Apply();
        DI.DependencyInjector.Resolve<GraphicsQuality>().ApplySettings();

        StatsManager.Init();
        GameEvents.GameEngineStart();

        UIStartScreen.SetStatusText(LocalizationKeys.start_status_ready.Localized());
        m_boot = null;
        States.Change<GarageGUIState>();
    }

    // The splash is built here (no prefab files): an inactive template holding the screen and its CanvasGroup,
    // instantiated under the UI canvas by UIStartScreen.GetOrCreate and then shown.
    private void ShowSplash()
    {
        if (UIStartScreen.IsShow)
            return;

        if (UICommon.instance == null)
        {
            GameLog.Print(AlertLevel.Warning, "System", "StartState: no UICommon in the scene, the splash is not shown");
            return;
        }

        if (m_splashTemplate == null)
        {
            m_splashTemplate = new GameObject("UIStartScreen");
            m_splashTemplate.SetActive(false);
            m_splashTemplate.transform.SetParent(transform, false);
            m_splashTemplate.AddComponent<CanvasGroup>();
            m_splashTemplate.AddComponent<UIStartScreen>();
        }

        UIStartScreen screen = UIStartScreen.GetOrCreate(m_splashTemplate);
        if (screen != null)
        {
            screen.gameObject.name = "UIStartScreen";
            screen.gameObject.SetActive(true);
        }
    }
}
