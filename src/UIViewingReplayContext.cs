/*
 * Replay viewer screen. Init attaches a ghost player, rewinds it to the start, plays it, and shows
 * button hints for back, photo mode, next camera and pause. Each frame the replay progress is
 * copied into a bindable property, and writes to that property seek the ghost player, so a bound
 * progress slider can scrub. Pausing, scrubbing and photo mode pause the game and effects audio,
 * and left and right navigation rewind with a rate scaled by 4.
 */
using UnityEngine;
using UnityEngine.UI;
using Binding;
using Binding.Base;

public class UIViewingReplayContext : BaseBindingBehaviourTarget
{
    public const float REWIND_TIME_SCALE = 4.0f;

    private BoolProperty   m_replayPlaying = new BoolProperty();
    private FloatProperty  m_progress= new FloatProperty();

    private GhostPlayer    m_ghostPlayer = null;

    private void Awake()
    {
        // Seeking through the progress property is wired once, here.
        m_progress.OnValueChanged += ProgressOnChanget;
    }

    public void Init(GhostPlayer ghostPlayer, bool customEndHandler = false)
    {
        m_ghostPlayer = ghostPlayer;
        if (m_ghostPlayer == null)
        {
            GameLog.Print(AlertLevel.Error, "UI", "GhostPlayer is null");
        }
        else
        {
            m_replayPlaying.value = m_ghostPlayer.isPlaying;
            // With customEndHandler the caller handles the replay end; otherwise the replay jumps
            // back to the start when it ends.
            if (!customEndHandler)
            {
                m_ghostPlayer.onPlayEndEvent += OnPlayEndEvent;
            }

            m_ghostPlayer.progress = 0.0f;
            m_ghostPlayer.ClearEffects();
            m_ghostPlayer.Play();
        }

        ShowHints();
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        ShowTopPanel(ETopPanelState.Title, "");
        HideTopPanel();

        if(CameraSwitch.instance)
        {
            CameraSwitch.instance.ActivateReplayCamera();
        }
    }

    private void ShowHints()
    {
        // The pause hint text depends on the playing state, so this is re-run after each pause
        // change.
        ShowBottomPanel(new[]
        {
            new ActionHintData
            {
                hint = LocalizationKeys.nav_hint_goto_back.Localized(),
                type  = GameInput.ActionType.NavCancelBtnB,
                action = GoToBack
            },
            new ActionHintData
            {
                hint = LocalizationKeys.menu_pause_photosession.Localized(),
                type  = GameInput.ActionType.NavAdditional1BtnY,
                action = GoToPhotoMode
            },

            new ActionHintData
            {
                hint = LocalizationKeys.input_action_nextcamera.Localized(),
                type = GameInput.ActionType.NavAdditional0BtnX,
                action = NextReplayCamera
            },
            new ActionHintData
            {
                hint  = (m_replayPlaying.value ? LocalizationKeys.menu_pause_title : LocalizationKeys.replay_play).Localized(),
                type  = GameInput.ActionType.NavSelectBtnA,
                action = TogglePause
            }
        });
    }

    protected override void OnDeactivate()
    {
        if (m_ghostPlayer != null)
        {
            m_ghostPlayer.onPlayEndEvent -= OnPlayEndEvent;
            SetGamePause(false);
        }

        HideBottomPanel();
        HideTopPanel();

        if (CameraSwitch.instance)
        {
            CameraSwitch.instance.ResetCamera();
        }

        // A rewind still in progress is stopped by passing zero.
        if (m_ghostPlayer != null && m_ghostPlayer.isRewind)
        {
            m_ghostPlayer.Rewind(0.0f);
        }

        base.OnDeactivate();
    }

    private void GoToBack()
    {
        Hide();
    }

    public void NextReplayCamera()
    {
        if (CameraSwitch.instance)
        {
            CameraSwitch.instance.NextReplayCamera();
        }
    }

    public void TogglePause()
    {
        PlayNullClickEffect();
        // Pauses if the replay is playing, otherwise resumes.
        PauseReplay(m_ghostPlayer.isPlaying);
    }

    public void GoToPhotoMode()
    {
        // The camera choice is saved so it can be restored when photo mode closes.
        CameraSwitch.ECameraType lastCameraType = CameraSwitch.instance.cameraType;
        int lastCameraIndex = CameraSwitch.instance.cameraIndex;

        owner.HideStackAndPush<UIPhotoModeContext>().onDeactivate += () =>
        {
            CameraSwitch.instance.ActivateCamera(lastCameraType, lastCameraIndex);

            // On return, the game is unpaused only if the replay was still playing; a paused
            // replay stays paused.
            if (m_ghostPlayer != null)
            {
                if (m_ghostPlayer.isPlaying)
                {
                    SetGamePause(false);
                }
                ShowHints();
                m_ghostPlayer.onPlayEndEvent += OnPlayEndEvent;
            }
            else
                Debug.LogError("UIWatchReplayContext::context.onDeactivate(): GhostPlayer is null.");
        };
        
        // The game stays paused while photo mode is open.
        SetGamePause(true);
    }

    private void PauseReplay(bool pause)
    {
        if (pause)
            m_ghostPlayer.Pause();
        else
            m_ghostPlayer.Play();

        m_replayPlaying.value = m_ghostPlayer.isPlaying;
        SetGamePause(pause);
        ShowHints();
    }

    private void SetGamePause(bool pause)
    {
        // Game pause and effects audio pause are always set together.
        m_gameManager.SetGamePause(pause);
        SoundController.instance.fxAudioPause = pause;
    }
    
    private void OnPlayEndEvent()
    {
        if (m_ghostPlayer != null)
        {
            m_ghostPlayer.progress = 0.0f;
        }
    }

    private void PlayNullClickEffect()
    {
        GameInput.InputManager.PlayClickSound();
    }

    private void Rewind(bool isRewind, float timeScale)
    {
        if (m_ghostPlayer != null)
        {
            // The rate uses unscaled time, so it does not depend on the game time scale. Example:
            // 4 × 0.016 s gives 0.064 per call, and passing false sends 0.
            m_ghostPlayer.Rewind(isRewind ? timeScale * Time.unscaledDeltaTime : 0.0f);
        }
    }

    public void OnRewindBackPressEvent(bool isPressed)
    {
        PlayNullClickEffect();
        Rewind(isPressed, -REWIND_TIME_SCALE);

    }

    public void OnRewindForwardPressEvent(bool isPressed)
    {
        PlayNullClickEffect();
        Rewind(isPressed, REWIND_TIME_SCALE);
    }

    public void OnProgressSliderPointerDown()
    {
        PlayNullClickEffect();
        // Dragging the progress slider pauses the game for a playing replay, and releasing it
        // resumes.
        if (m_ghostPlayer != null && m_ghostPlayer.isPlaying)
        {
            SetGamePause(true);
        }
    }

    public void OnProgressSliderPointerUp()
    {
        if (m_ghostPlayer != null && m_ghostPlayer.isPlaying)
        {
            SetGamePause(false);
        }
    }

    void Update()
    {
        if (m_ghostPlayer != null)
        {
            m_progress.value = m_ghostPlayer.progress;
        }

        // Unity does not call FixedUpdate when timeScale is 0, so input polling is run from Update
        // while time is stopped.
        if (Time.timeScale == 0.0f)
        {
            FixedUpdate();
        }
    }

    void FixedUpdate()
    {
        // Right starts forward rewinding and its release stops it; left does the same backwards.
        if(GameInput.InputManager.instance.IsActionPressed(GameInput.ActionType.NavRight))
        {
            OnRewindForwardPressEvent(true);
        }

        if(GameInput.InputManager.instance.IsActionReleased(GameInput.ActionType.NavRight))
        {
            OnRewindForwardPressEvent(false);
        }

        if (GameInput.InputManager.instance.IsActionPressed(GameInput.ActionType.NavLeft))
        {
            OnRewindBackPressEvent(true);
        }

        if (GameInput.InputManager.instance.IsActionReleased(GameInput.ActionType.NavLeft))
        {
            OnRewindBackPressEvent(false);
        }
    }

    private void ProgressOnChanget()
    {
        if (m_ghostPlayer != null)
        {
            m_ghostPlayer.progress = m_progress.value;
            if (m_gameManager.gamePaused)
            {
                m_ghostPlayer.ClearEffects();
            }
        }
    }
}
