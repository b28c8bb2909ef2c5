// Stand-in for the Logitech Gaming Steering Wheel SDK (LogitechGSDK): no wheel unless a test connects one; the force
// calls are recorded as the wheel's state.
using System;

public static class LogitechGSDK
{
    public const int LOGI_MAX_CONTROLLERS = 4;
    public const int LOGI_DEVICE_TYPE_WHEEL = 0;
    public const int DEFAULT_OPERATING_RANGE = 900;

    private static readonly StandInWheel[] s_wheels = new StandInWheel[LOGI_MAX_CONTROLLERS];
    private static bool s_initialized;

    public struct LogiControllerPropertiesData
    {
        public int wheelRange;
    }

    // Stand-in: one connected wheel and what the game last sent to it.
    public sealed class StandInWheel
    {
        internal StandInWheel(string name, bool hasForceFeedback)
        {
            this.name = name;
            this.hasForceFeedback = hasForceFeedback;
            operatingRange = DEFAULT_OPERATING_RANGE;
            properties = new LogiControllerPropertiesData { wheelRange = DEFAULT_OPERATING_RANGE };
        }

        public string name { get; }
        public bool hasForceFeedback { get; }
        // The same wheel as Rewired sees it.
        public Rewired.Joystick joystick { get; internal set; }
        public int operatingRange { get; internal set; }
        public LogiControllerPropertiesData properties { get; internal set; }
        // Magnitudes in percent, -100..100.
        public int constantForce { get; internal set; }
        public int lastFrontalCollision { get; internal set; }
        public int frontalCollisionCount { get; internal set; }
        public bool dirtRoadPlaying { get; internal set; }
        public int dirtRoadMagnitude { get; internal set; }
        public bool bumpyRoadPlaying { get; internal set; }
        public int bumpyRoadMagnitude { get; internal set; }
    }

    // Stand-in test API: plugs in a Logitech wheel. The SDK sees it at once; the same device is then connected to
    // Rewired as a wheel joystick (so the game's controller list changes).
    public static StandInWheel ConnectStandInWheel(string name, bool hasFFB)
    {
        for (int i = 0; i < LOGI_MAX_CONTROLLERS; i++)
        {
            if (s_wheels[i] == null)
            {
                var wheel = new StandInWheel(name, hasFFB);
                s_wheels[i] = wheel;
                wheel.joystick = Rewired.ReInput.controllers.ConnectJoystick(name, Rewired.JoystickKind.Wheel, hasFFB);
                return wheel;
            }
        }
        throw new InvalidOperationException("LogitechGSDK stand-in: all " + LOGI_MAX_CONTROLLERS + " wheel slots are used");
    }

    public static void ResetStandIn()
    {
        for (int i = 0; i < LOGI_MAX_CONTROLLERS; i++)
        {
            s_wheels[i] = null;
        }
        s_initialized = false;
    }

    public static bool LogiSteeringInitialize(bool ignoreXInputControllers)
    {
        s_initialized = true;
        return true;
    }

    public static bool LogiUpdate()
    {
        return s_initialized;
    }

    public static void LogiSteeringShutdown()
    {
        s_initialized = false;
    }

    public static bool LogiIsConnected(int index)
    {
        return Wheel(index) != null;
    }

    public static bool LogiIsDeviceConnected(int index, int deviceType)
    {
        return deviceType == LOGI_DEVICE_TYPE_WHEEL && Wheel(index) != null;
    }

    public static bool LogiHasForceFeedback(int index)
    {
        var w = Wheel(index);
        return w != null && w.hasForceFeedback;
    }

    public static string LogiSteeringGetFriendlyProductName(int index)
    {
        var w = Wheel(index);
        return w != null ? w.name : string.Empty;
    }

    public static bool LogiSetOperatingRange(int index, int range)
    {
        var w = Wheel(index);
        if (w == null)
        {
            return false;
        }
        w.operatingRange = Math.Max(40, Math.Min(DEFAULT_OPERATING_RANGE, range));
        return true;
    }

    public static bool LogiGetCurrentControllerProperties(int index, ref LogiControllerPropertiesData properties)
    {
        var w = Wheel(index);
        if (w == null)
        {
            return false;
        }
        properties = w.properties;
        return true;
    }

    // Applies to every connected wheel, as the SDK's preferred settings do.
    public static bool LogiSetPreferredControllerProperties(LogiControllerPropertiesData properties)
    {
        if (!s_initialized)
        {
            return false;
        }
        foreach (var w in s_wheels)
        {
            if (w != null)
            {
                w.properties = properties;
                w.operatingRange = Math.Max(40, Math.Min(DEFAULT_OPERATING_RANGE, properties.wheelRange));
            }
        }
        return true;
    }

    public static bool LogiPlayConstantForce(int index, int magnitudePercentage)
    {
        var w = ForceWheel(index);
        if (w == null)
        {
            return false;
        }
        w.constantForce = Percent(magnitudePercentage);
        return true;
    }

    public static bool LogiPlayFrontalCollisionForce(int index, int magnitudePercentage)
    {
        var w = ForceWheel(index);
        if (w == null)
        {
            return false;
        }
        w.lastFrontalCollision = Percent(magnitudePercentage);
        w.frontalCollisionCount++;
        return true;
    }

    public static bool LogiPlayDirtRoadEffect(int index, int magnitudePercentage)
    {
        var w = ForceWheel(index);
        if (w == null)
        {
            return false;
        }
        w.dirtRoadMagnitude = Percent(magnitudePercentage);
        w.dirtRoadPlaying = true;
        return true;
    }

    public static bool LogiStopDirtRoadEffect(int index)
    {
        var w = ForceWheel(index);
        if (w == null)
        {
            return false;
        }
        w.dirtRoadMagnitude = 0;
        w.dirtRoadPlaying = false;
        return true;
    }

    public static bool LogiPlayBumpyRoadEffect(int index, int magnitudePercentage)
    {
        var w = ForceWheel(index);
        if (w == null)
        {
            return false;
        }
        w.bumpyRoadMagnitude = Percent(magnitudePercentage);
        w.bumpyRoadPlaying = true;
        return true;
    }

    public static bool LogiStopBumpyRoadEffect(int index)
    {
        var w = ForceWheel(index);
        if (w == null)
        {
            return false;
        }
        w.bumpyRoadMagnitude = 0;
        w.bumpyRoadPlaying = false;
        return true;
    }

    // Effects the game never starts; stopping them only answers whether the wheel can take force calls.
    public static bool LogiStopSpringForce(int index)
    {
        return ForceWheel(index) != null;
    }

    public static bool LogiStopDamperForce(int index)
    {
        return ForceWheel(index) != null;
    }

    public static bool LogiStopCarAirborne(int index)
    {
        return ForceWheel(index) != null;
    }

    public static bool LogiStopSlipperyRoadEffect(int index)
    {
        return ForceWheel(index) != null;
    }

    public static bool LogiStopSoftstopForce(int index)
    {
        return ForceWheel(index) != null;
    }

    public static bool LogiStopSurfaceEffect(int index)
    {
        return ForceWheel(index) != null;
    }

    // The SDK answers nothing before LogiSteeringInitialize or after LogiSteeringShutdown.
    private static StandInWheel Wheel(int index)
    {
        if (!s_initialized || index < 0 || index >= LOGI_MAX_CONTROLLERS)
        {
            return null;
        }
        return s_wheels[index];
    }

    private static StandInWheel ForceWheel(int index)
    {
        var w = Wheel(index);
        return w != null && w.hasForceFeedback ? w : null;
    }

    private static int Percent(int magnitude)
    {
        return Math.Max(-100, Math.Min(100, magnitude));
    }
}
