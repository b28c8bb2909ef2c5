/*
 * Shows a single start screen on the UI canvas and removes it once play begins. Creating it
 * subscribes to state activation. The first race-loading state destroys it at once, while the
 * first garage state fades it out over durationFade and then destroys it. The static instance is
 * set in Awake and cleared in OnDestroy.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class UIStartScreen : MonoBehaviour
{
    public float durationFade = 2f;
    public TextMeshProUGUI labelStatus;

    private CanvasGroup m_canvasGroup;

    static UIStartScreen m_instance;
    public static bool IsShow => m_instance != null;

    /// <summary>
    /// Returns the live instance if there is one; otherwise it needs the UI canvas, and returns
    /// null without subscribing when the canvas is missing.
    /// </summary>
    public static UIStartScreen GetOrCreate(GameObject prefabScreen)
    {
        if (m_instance != null)
            return m_instance;

        var cUI = UICommon.instance.canvas;

        if (cUI != null)
        {
            States.onStateActivate += OnStateAcitvate;

            var screen = GameObject.Instantiate(prefabScreen, cUI.transform);
            return screen.GetComponent<UIStartScreen>();
        }

        return null;
    }

    /// <summary>
    /// Unsubscribes on the first matching state, so later states leave the screen alone.
    /// </summary>
    private static void OnStateAcitvate(BaseState state)
    {
        bool isLoadRace = state is LoadRaceState;
        if (isLoadRace || state is GarageGUIState)
        {
            States.onStateActivate -= OnStateAcitvate;
            if (isLoadRace)
            {
                GameObject.Destroy(m_instance?.gameObject);
                return;
            }
            Fade();
        }
    }

    void Awake()
    {
        m_instance = this;

        m_canvasGroup = GetComponentInChildren<CanvasGroup>();
    }

    void OnDestroy()
    {
        m_instance = null;
    }

    public static void SetStatusText(string text)
    {
        if (m_instance != null && m_instance.labelStatus != null)
            m_instance.labelStatus.text = text.ToUpper();
    }

    static void Fade()
    {
        if (m_instance != null)
            m_instance.StartFade();
        else
            Debug.LogWarning("UIStartScreen >>> m_instance is null");
    }

    /// <summary>
    /// Stopping running coroutines first lets a second fade restart from full opacity.
    /// </summary>
    void StartFade()
    {
        StopAllCoroutines();
        StartCoroutine(FadeScreen());
    }

    /// <summary>
    /// Waits two frames, then lowers alpha linearly. With durationFade 2, alpha is 0.75 after 0.5
    /// s. Without a CanvasGroup, the screen is destroyed right after the two frames.
    /// </summary>
    IEnumerator FadeScreen()
    {
        yield return null;
        yield return null;

        float start = Time.time;
        float elapsed = 0.0f;

        if (m_canvasGroup != null)
        {
            while (elapsed < durationFade)
            {
                elapsed = Time.time - start;
                float perc = Mathf.Clamp01(elapsed / durationFade);

                m_canvasGroup.alpha = Mathf.Lerp(1.0f, 0.0f, perc);

                yield return null;
            }
        }

        Destroy(gameObject);
    }
}
