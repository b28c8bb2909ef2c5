/*
 * Unity component in front of force feedback and gamepad vibration. Init must run first, because
 * it creates the PCFFBManager and registers UpdateFFB with TickManager. Effect calls reach the
 * wheel backend only while FeedbackActive is set, and the surface and impact effects also trigger
 * vibration through InputManager.
 */
using GameInput;
using Rewired;
using UnityEngine;

public class WheelForceFeedbackSupport : MonoBehaviour
{
    /// <summary>
    /// Suppresses the impact and surface effects, including their vibration. SetConstantForce and
    /// StopFFBEffects are not affected.
    /// </summary>
    public static bool disableFFBFx = false;
    
    private bool m_ffbActive;

    private IFFBManager m_ffbManager = null;
    private InputManager m_inputManager = null;

    public bool IsInitiated => m_ffbManager != null && m_ffbManager.feedback != null && m_ffbManager.feedback.isInitiated;
    public bool FeedbackActive { get { return m_ffbActive; } set { m_ffbActive = value; } }

    public void Init(InputManager manager)
    {
        m_inputManager = manager;
        m_ffbManager = InitFFBManager();
        m_ffbManager.Initialize();
        TickManager.Register(UpdateFFB, TickManager.UpdateOrder.MISC, "ffbManager");
    }

    private IFFBManager InitFFBManager()
    {
        return new PCFFBManager();
    }

    public void SetConstantForce(float k)
    {
        if (m_ffbActive)
        {
            m_ffbManager?.feedback?.SetConstantForce(k);
        }
    }

    public void PlayImpactEffect(float k)
    {
        if (disableFFBFx) return;
        if (m_ffbActive)
        {
            m_ffbManager?.feedback?.PlayImpactEffect(k);
        }
        // The vibration is sent whether or not wheel feedback is active.
        m_inputManager.PlayImpactVibro(k);
    }

    public void PlayGrassSurfaceEffect(float k)
    {
        if (disableFFBFx) return;
        if (m_ffbActive)
        {
            m_ffbManager?.feedback?.PlayGrassSurfaceEffect(k);
        }
        m_inputManager.PlayVibro(k, k);
    }

    public void PlayGravelSurfaceEffect(float k)
    {
        if (disableFFBFx) return;
        if (m_ffbActive)
        {
            m_ffbManager?.feedback?.PlayGravelSurfaceEffect(k);
        }
        m_inputManager.PlayVibro(k, k);
    }

    public void StopFFBEffects(bool instant = true)
    {
        m_ffbManager?.feedback?.StopEffects(instant);
    }

    public bool IsCurrentrlySupportFFB(Controller controller)
    {
        return controller != null && m_ffbManager != null && m_ffbManager.feedback != null && m_ffbManager.feedback.IsThisDeviceController(controller);
    }

    public void OnUpdateDInputFeedbackSettings()
    {
        m_ffbManager.OnUpdateDInputSettings();
    }

    /// <summary>
    /// Calls the manager's update directly only while Time.timeScale is 0. In other cases it relies
    /// on the tick registered in Init.
    /// </summary>
    void Update()
    {
        if (Time.timeScale == 0.0f)
        {
            UpdateFFB();
        }
    }

    private void UpdateFFB()
    {
        m_ffbManager?.Update();
    }

    public void SetEnabledFFB(bool flag)
    {
        if (flag)
        {
            m_ffbManager.OnEnable();
        }
        else
        {
            m_ffbManager.OnDisable();
        }
    }

    private void OnApplicationFocus(bool focusState)
    {
        m_ffbManager.OnApplicationFocus(focusState);
    }

    public void OnControllerListChanged(Controller addedController, Controller removedController)
    {
        m_ffbManager.OnControllerListChanged(addedController, removedController);
    }

    /// <summary>
    /// Unregisters the tick before releasing, so UpdateFFB is not called on a released manager
    /// through TickManager.
    /// </summary>
    void OnDestroy()
    {
        TickManager.Unregister(UpdateFFB);
        m_ffbManager.Release();
    }
}
