// Stand-in for the car physics engine (PelvaLix/CarX): enums of the car API.
namespace PelvaLix
{
    // 0,1 front; 2,3 rear (callers cast ints 0..3)
    public enum WheelIndex
    {
        FL,
        FR,
        RL,
        RR
    }

    public enum GearType
    {
        Rear,
        Front
    }

    public enum GearShiftType
    {
        Automatic,
        Manual
    }

    // The input device class a controls preset is made for (ControlsSetup.Setup.steeringMode).
    public enum SteeringMode
    {
        Keyboard,
        Gamepad,
        SteeringWheel
    }

    // Integer simulation parameters settable through Simulator.SetParamInt.
    public enum ParamInt
    {
        SteeringAssist      // 0 = off (plain lock steering), otherwise on
    }

    // Float simulation parameters settable through Simulator.SetParamFloat.
    public enum ParamFloat
    {
        SteerSpeed,             // steering input units per second
        SteerAssist,            // 0..1 blend of the steering assist
        SteerAssistAngle,       // degrees of wheel angle against the travel direction at full input (grip)
        SteerAssistDriftAngle,  // body slip angle the assist holds at full input (slide)
        SteerAssistGain         // counter-steer gain of the assist
    }
}
