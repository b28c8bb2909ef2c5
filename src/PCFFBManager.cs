/*
 * Chooses and owns the active force-feedback backend. CreateFFBWheelInterface tries the
 * DirectInput and Logitech backends in an order set by the dinput console flag and keeps the first
 * one that initializes and sees a wheel. If neither qualifies, it uses NullFeedback. A change to
 * the controller list, a change of the dinput flag, focus gain or engine stop releases and
 * rebuilds the backend or only releases it.
 */
using System;
using System.Collections;
using GameInput;
using Rewired;

public class PCFFBManager : IFFBManager
{
    private IForceFeedbackSystem m_feedBack;

    public IForceFeedbackSystem feedback
    {
        get => m_feedBack;
        private set => m_feedBack = value;
    }

    public void Initialize()
    {
    }

    public void Release()
    {
        if (feedback != null)
        {
            feedback.Disable();
            feedback = null;
        }
    }

    /// <summary>
    /// Does nothing if a backend already exists. A rejected candidate was already initialized and
    /// enabled by TestInterface, so it is disabled 0.3 seconds later by a coroutine rather than at
    /// once.
    /// </summary>
    private void CreateFFBWheelInterface()
    {
        if (feedback != null)
        {
            return;
        }
        foreach (Type t in GameConsole.Bool["dinput"] ?
            new Type[2] { typeof(DirectInputFeedback), typeof(LogitechFeedback) } :
            new Type[2] { typeof(LogitechFeedback), typeof(DirectInputFeedback) })
        {
            feedback = Activator.CreateInstance(t) as IForceFeedbackSystem;
            if (TestInterface(feedback))
            {
                GameLog.Print(AlertLevel.Notify, "System", $"{nameof(WheelForceFeedbackSupport)}> {t.Name} mode <color=green>selected</color>");
                return;
            }
            else
            {
                GameLog.Print(AlertLevel.Notify, "System", $"{nameof(WheelForceFeedbackSupport)}> {t.Name} mode <color=red>discarded</color>");
                TimeController.StartNow(ReleaseFeedback(feedback));
                feedback = null;
            }
        }

        feedback = new NullFeedback();
        feedback.Initialize();
        feedback.Enable();
        GameLog.Print(AlertLevel.Notify, "System", $"{nameof(WheelForceFeedbackSupport)}> <color=yellow>Null mode</color>");
        return;
    }

    private IEnumerator ReleaseFeedback(IForceFeedbackSystem fb)
    {
        yield return new UnityEngine.WaitForSeconds(0.3f);
        fb.Disable();
    }

    public void OnControllerListChanged(Controller addedController, Controller removedController)
    {
        Release();
        CreateFFBWheelInterface();
    }

    /// <summary>
    /// Initializes and enables the candidate as a side effect. It passes only if the SDK started
    /// and a connected force-feedback wheel is found.
    /// </summary>
    private static bool TestInterface(IForceFeedbackSystem feedback)
    {
        feedback.Initialize();
        feedback.Enable();
        if (feedback.isInitiated && feedback.IsFFBWheelExist())
            return true;
        return false;
    }

    /// <summary>
    /// Leaving a Logitech backend clears the slot indices cached in controller meta data. A rebuild
    /// happens only when the flag and the backend type disagree, so a NullFeedback backend with the
    /// flag off is kept.
    /// </summary>
    public void OnUpdateDInputSettings()
    {
        bool isDInput = GameConsole.Bool["dinput"];

        if (feedback != null)
        {
            if (feedback is LogitechFeedback)
            {
                InputManager.instance.ResetMetaDeviceData();
            }

            if ((isDInput && !(feedback is DirectInputFeedback)) || (!isDInput && feedback is DirectInputFeedback))
            {
                Release();
                CreateFFBWheelInterface();
            }
        }
    }

    public void OnEnable()
    {
        GameEvents.OnGameEngineStop += OnGameEngineStop;

        if (feedback != null)
        {
            feedback.Enable();
            feedback.StopEffects();
        }
    }

    public void OnDisable()
    {
        GameEvents.OnGameEngineStop -= OnGameEngineStop;
    }

    private void OnGameEngineStop(GameEvents.EventInfo e)
    {
        Release();
    }

    /// <summary>
    /// On focus gain a backend is created if none exists, so feedback is non-null here. On focus
    /// loss the backend is disabled but kept.
    /// </summary>
    public void OnApplicationFocus(bool focusState)
    {
        if (focusState)
        {
            CreateFFBWheelInterface();
            feedback.Enable();
            return;
        }
        if (feedback != null)
            feedback.Disable();
    }

    public void Update()
    {
        feedback.Update();
    }
}
