/*
 * Drives a steering wheel's force feedback through the LogitechGSDK library. Enable starts the SDK
 * and Disable shuts it down. IsThisDeviceController binds a Rewired joystick to one of four SDK
 * slots and caches the slot in m_deviceIndex. Constant and impact forces go to that slot at once.
 * Grass and gravel strengths are stored, played each Update and then faded out. A stop requested
 * with StopEffects(false) is held in m_stopEffectsRequested and carried out at the start of the
 * next successful Update.
 */
using DI;
using GameInput;
using UnityEngine;
using static LogitechGSDK;

public class LogitechFeedback : IForceFeedbackSystem
{
    private InputManager input;

    /// <summary>
    /// Starts true in Initialize and is cleared by Enable. It gates only SetConstantForce and
    /// PlayImpactEffect.
    /// </summary>
    private bool m_isDisabled;

    /// <summary>
    /// The grass and gravel strengths are each a running maximum of the requests. Update plays them
    /// and then lowers them by Time.deltaTime per frame.
    /// </summary>
    private float m_grassEffect;
    private float m_groundEffect;
    private bool m_stopEffectsRequested;

    /// <summary>
    /// The SDK slot (0 to 3) that receives per-device effects. It stays 0 until
    /// IsThisDeviceController picks a slot.
    /// </summary>
    private int m_deviceIndex;

    public bool isInitiated { get; private set; }

    public void Initialize()
    {
        input = DependencyInjector.Resolve<InputManager>();
        m_isDisabled = true;
    }

    /// <summary>
    /// First reuses a slot already stored in the controller's meta info. Otherwise it scans the
    /// four slots for a force-feedback device whose product name matches the controller. If no name
    /// matches, it falls back to the first force-feedback slot, but only when the controller's
    /// hardware name hints at force feedback or the ffb_force console flag is set. A slot found
    /// either way is written back to the meta info, so later calls skip the scan.
    /// </summary>
    public bool IsThisDeviceController(Rewired.Controller controller)
    {
        if (!isInitiated || controller.type != Rewired.ControllerType.Joystick)
        {
            return false;
        }
        var meta = ControllerMetaInfoManager.TryGetMetaInfo(controller);
        if (meta != null && meta.deviceData != -1)
        {
            m_deviceIndex = meta.deviceData;
            return true;
        }
        int deviceIndex = -1;

        for (int i = 0; i < 4; ++i)
        {
            if (LogitechGSDK.LogiIsConnected(i) && LogitechGSDK.LogiHasForceFeedback(i))
            {
                var friendlyName = LogitechGSDK.LogiSteeringGetFriendlyProductName(i);
                // A name match also needs LogiIsDeviceConnected(i, 0). The fallback below needs
                // only a connected slot with force feedback.
                if (CompareControllerName(controller, friendlyName) && LogitechGSDK.LogiIsDeviceConnected(i, 0))
                {
                    m_deviceIndex = i;
                    if (meta != null)
                    {
                        meta.deviceData = m_deviceIndex;
                    }

                    return true;
                }

                // Only the first qualifying slot is kept as the fallback. A later name match still
                // wins, because it returns at once.
                if (deviceIndex == -1)
                {
                    if (ControllerNameHaveFFB(controller) || GameConsole.Bool["ffb_force"])
                    {
                        deviceIndex = i;
                    }
                }
            }
        }

        if (deviceIndex != -1)
        {
            m_deviceIndex = deviceIndex;
            if (meta != null)
            {
                meta.deviceData = m_deviceIndex;
            }

            return true;
        }
        return false;
    }

    private static bool ControllerNameHaveFFB(Rewired.Controller controller)
    {
        if (HaveFFB(controller.hardwareName))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Matches names case-insensitively on substrings. For example, "Race Force Wheel" becomes
    /// "race force wheel", which contains "force", so it returns true.
    /// </summary>
    private static bool HaveFFB(string name)
    {
        name = name.ToLowerInvariant();
        if (name.Contains("ffb"))
        {
            return true;
        }
        if (name.Contains("force"))
        {
            return true;
        }
        if (name.Contains("feed"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Matches when either prepared name is a prefix of the other. For example, "My Wheel" becomes
    /// "mywheel", which is a prefix of a device name prepared as "mywheelpro". An empty prepared
    /// name matches every device, because any string starts with the empty string.
    /// </summary>
    private static bool CheckNameToDeviceName(string name, string prepairedDeviceName)
    {
        name = PrepareNameToCompare(name);
        if (prepairedDeviceName.StartsWith(name))
        {
            return true;
        }
        if (name.StartsWith(prepairedDeviceName))
        {
            return true;
        }
        return false;
    }

    private static string PrepareNameToCompare(string s)
    {
        return s.ToLower().Replace(" ", string.Empty);
    }

    /// <summary>
    /// Tries the controller's hardware name first and then its display name against the same
    /// prepared device name.
    /// </summary>
    private static bool CompareControllerName(Rewired.Controller controller, string deviceName)
    {
        deviceName = PrepareNameToCompare(deviceName);
        if (CheckNameToDeviceName(controller.hardwareName, deviceName))
        {
            return true;
        }
        if (CheckNameToDeviceName(controller.name, deviceName))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sets the operating range of every connected force-feedback slot to the configured steering
    /// angle. Enable subscribes this to SteeringWheelAngleChanged so the range follows the setting.
    /// </summary>
    private void UpdateWheelRange()
    {
        if (!isInitiated)
        {
            return;
        }
        for (int i = 0; i < 4; ++i)
        {
            if (LogitechGSDK.LogiIsConnected(i) && LogitechGSDK.LogiHasForceFeedback(i))
            {
                LogitechGSDK.LogiSetOperatingRange(i, (int)InputManager.settings.Params.steeringWheelAngle);
                // Outside the editor the angle is also written into the controller's preferred
                // properties. The current properties are read first so the other fields keep their
                // values.
                if (!Application.isEditor)
                {
                    var data = new LogitechGSDK.LogiControllerPropertiesData();
                    LogitechGSDK.LogiGetCurrentControllerProperties(i, ref data);
                    data.wheelRange = (int)InputManager.settings.Params.steeringWheelAngle;
                    LogitechGSDK.LogiSetPreferredControllerProperties(data);
                }
            }
        }
    }

    /// <summary>
    /// The result is in SDK percent. For example, k = 0.5 with a forceFeedback setting of 0.8 gives
    /// 0.4, which is sent as 40.
    /// </summary>
    public void SetConstantForce(float k)
    {
        if (m_isDisabled)
        {
            return;
        }
        k *= InputManager.settings.Params.forceFeedback;

        var deviceIndex = m_deviceIndex;
        if (LogitechGSDK.LogiIsConnected(deviceIndex) && LogitechGSDK.LogiHasForceFeedback(deviceIndex))
        {
            LogitechGSDK.LogiPlayConstantForce(deviceIndex, Mathf.RoundToInt(100.0f * k));
        }
    }

    public void PlayImpactEffect(float k)
    {
        if (m_isDisabled)
        {
            return;
        }
        k *= InputManager.settings.Params.forceFeedback;

        var deviceIndex = m_deviceIndex;
        if (LogitechGSDK.LogiIsConnected(deviceIndex) && LogitechGSDK.LogiHasForceFeedback(deviceIndex))
        {
            LogitechGSDK.LogiPlayFrontalCollisionForce(deviceIndex, Mathf.RoundToInt(100.0f * k));
        }
    }

    /// <summary>
    /// Unlike constant and impact forces, these are recorded even while disabled. They only take
    /// effect in Update.
    /// </summary>
    public void PlayGrassSurfaceEffect(float k)
    {
        k *= InputManager.settings.Params.forceFeedback;
        m_grassEffect = Mathf.Max(m_grassEffect, k);
    }

    public void PlayGravelSurfaceEffect(float k)
    {
        k *= InputManager.settings.Params.forceFeedback;
        m_groundEffect = Mathf.Max(m_groundEffect, k);
    }

    /// <summary>
    /// Passing false defers the stop to the next Update. Enable uses this so the stop runs after
    /// the SDK has refreshed its device state.
    /// </summary>
    public void StopEffects(bool instant = true)
    {
        m_stopEffectsRequested = true;
        if (instant)
        {
            DoStopEffects();
        }
    }

    /// <summary>
    /// Clears the stored surface strengths even when the SDK is not initialized. It then stops
    /// every effect on all four slots, not just m_deviceIndex.
    /// </summary>
    private void DoStopEffects()
    {
        if (!m_stopEffectsRequested)
        {
            return;
        }
        m_stopEffectsRequested = false;
        m_grassEffect = m_groundEffect = 0.0f;

        if (!isInitiated)
        {
            return;
        }

        for (int i = 0; i < 4; ++i)
        {
            if (LogitechGSDK.LogiIsConnected(i) && LogitechGSDK.LogiHasForceFeedback(i))
            {
                LogitechGSDK.LogiStopDamperForce(i);
                LogitechGSDK.LogiStopSpringForce(i);
                LogitechGSDK.LogiStopCarAirborne(i);
                LogitechGSDK.LogiPlayConstantForce(i, 0);
                LogitechGSDK.LogiStopBumpyRoadEffect(i);
                LogitechGSDK.LogiStopDirtRoadEffect(i);
                LogitechGSDK.LogiStopSlipperyRoadEffect(i);
                LogitechGSDK.LogiStopSoftstopForce(i);
                LogitechGSDK.LogiStopSurfaceEffect(i);
            }
        }
    }

    /// <summary>
    /// LogiUpdate is called first so the connection queries see fresh state. Its failure counts as
    /// no wheel.
    /// </summary>
    public bool IsFFBWheelExist()
    {
        if (!LogitechGSDK.LogiUpdate())
        {
            GameLog.Print(AlertLevel.Error, "Input", "LogitechFeedback> IsFeedbackDeviceExist failed!");
            return false;
        }

        for (int i = 0; i < 4; i++)
        {
            var isConnected = LogitechGSDK.LogiIsConnected(i);
            var hasForceFeedback = LogitechGSDK.LogiHasForceFeedback(i);
            var deviceAvailable = LogitechGSDK.LogiIsDeviceConnected(i, 0);

            if (isConnected && hasForceFeedback && deviceAvailable)
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Calling it again while enabled does nothing. If it is called while disabled but already
    /// initialized, it only clears the disabled flag without starting the SDK again. Any exception
    /// during startup is caught and leaves isInitiated false.
    /// </summary>
    public void Enable()
    {
        if (isInitiated && !m_isDisabled)
        {
            return;
        }
        m_isDisabled = false;
        if (isInitiated)
        {
            return;
        }
        try {
            isInitiated = LogitechGSDK.LogiSteeringInitialize(false);
            if (isInitiated)
            {
                InputManager.settings.Params.SteeringWheelAngleChanged += UpdateWheelRange;
                GameLog.Print(AlertLevel.Notify, "Input", "LogitechFeedback> Initialization success!");
                StopEffects(false);
                UpdateWheelRange();
            }
            else
            {
                isInitiated = false;
                GameLog.Print(AlertLevel.Notify, "Input", "LogitechFeedback> Initialization failed!");
            }
        }
        catch
        {
            isInitiated = false;
            GameLog.Print(AlertLevel.Error, "Input", $"LogitechFeedback> Failed to attach!");
        }
    }

    /// <summary>
    /// Returns early while m_isDisabled is set, as it is after Initialize. Otherwise it
    /// unsubscribes from angle changes and, if the SDK was started, stops all effects and shuts the
    /// SDK down. isInitiated is cleared first, so DoStopEffects clears the stored strengths but
    /// skips the hardware loop.
    /// </summary>
    public void Disable()
    {
        if (m_isDisabled)
        {
            return;
        }
        InputManager.settings.Params.SteeringWheelAngleChanged -= UpdateWheelRange;

        if (!isInitiated)
        {
            return;
        }
        isInitiated = false;

        StopEffects();
        LogitechGSDK.LogiSteeringShutdown();
        GameLog.Print(AlertLevel.Notify, "Input", "LogitechFeedback> Finalization!");
    }

    public void Update()
    {
        if (!isInitiated)
        {
            return;
        }

        // Pending stops and surface playback run only after a successful LogiUpdate. The fade
        // below runs regardless.
        if (LogitechGSDK.LogiUpdate())
        {
            DoStopEffects();

            var deviceIndex = m_deviceIndex;
            if (LogitechGSDK.LogiIsConnected(deviceIndex) && LogitechGSDK.LogiHasForceFeedback(deviceIndex))
            {
                if (m_grassEffect > 0.0f)
                {
                    LogitechGSDK.LogiPlayDirtRoadEffect(deviceIndex, Mathf.RoundToInt(100.0f * m_grassEffect));
                }
                else
                {
                    LogitechGSDK.LogiStopDirtRoadEffect(deviceIndex);
                }

                if (m_groundEffect > 0.0f)
                {
                    LogitechGSDK.LogiPlayBumpyRoadEffect(deviceIndex, Mathf.RoundToInt(100.0f * m_groundEffect));
                }
                else
                {
                    LogitechGSDK.LogiStopBumpyRoadEffect(deviceIndex);
                }
            }
        }
        // The fade is linear. For example, a strength of 0.5 that is not refreshed reaches 0 after
        // half a second.
        m_grassEffect = Mathf.Max(0.0f, m_grassEffect - Time.deltaTime);
        m_groundEffect = Mathf.Max(0.0f, m_groundEffect - Time.deltaTime);
    }
}
