using Rewired;

// Force feedback through the wheel's DirectInput force channel: the effects are combined by RawForceCalculator into
// one force in [-1, 1] that is sent to the wheel every update.
public class DirectInputFeedback : IForceFeedbackSystem
{
    private RawForceCalculator m_calculator;
    private Joystick m_device;
    private bool m_isDisabled = true;

    public bool isInitiated { get; private set; }

    public void Initialize()
    {
        m_calculator = new RawForceCalculator(SendForce);
        m_isDisabled = true;
    }

    public bool IsThisDeviceController(Controller controller)
    {
        if (!isInitiated)
        {
            return false;
        }
        var joystick = controller as Joystick;
        if (joystick == null || !joystick.supportsForceFeedback)
        {
            return false;
        }
        if (m_device != joystick)
        {
            SendForce(0.0f);
            m_device = joystick;
        }
        return true;
    }

    public void SetConstantForce(float k)
    {
        if (m_isDisabled)
        {
            return;
        }
        m_calculator.SetConstantForce(k);
    }

    public void PlayImpactEffect(float k)
    {
        if (m_isDisabled)
        {
            return;
        }
        m_calculator.PlayImpactEffect(k);
    }

    public void PlayGrassSurfaceEffect(float k)
    {
        if (m_isDisabled)
        {
            return;
        }
        m_calculator.PlayGrassSurfaceEffect(k);
    }

    public void PlayGravelSurfaceEffect(float k)
    {
        if (m_isDisabled)
        {
            return;
        }
        m_calculator.PlayGravelSurfaceEffect(k);
    }

    public void StopEffects(bool instant = true)
    {
        m_calculator?.StopEffects(instant);
    }

    public bool IsFFBWheelExist()
    {
        return FindForceWheel() != null;
    }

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
        isInitiated = ReInput.isReady;
        if (isInitiated)
        {
            StopEffects(false);
            GameLog.Print(AlertLevel.Notify, "Input", "DirectInputFeedback> Initialization success!");
        }
    }

    public void Disable()
    {
        if (m_isDisabled)
        {
            return;
        }
        m_isDisabled = true;
        if (!isInitiated)
        {
            return;
        }
        StopEffects();
        isInitiated = false;
        m_device = null;
        GameLog.Print(AlertLevel.Notify, "Input", "DirectInputFeedback> Finalization!");
    }

    public void Update()
    {
        m_calculator?.Update(m_isDisabled || !isInitiated);
    }

    private void SendForce(float force)
    {
        var device = m_device != null && m_device.isConnected ? m_device : FindForceWheel();
        if (device != null)
        {
            device.SetForceFeedback(force);
        }
    }

    private static Joystick FindForceWheel()
    {
        foreach (var joystick in ReInput.controllers.Joysticks)
        {
            if (joystick.supportsForceFeedback)
            {
                return joystick;
            }
        }
        return null;
    }
}
