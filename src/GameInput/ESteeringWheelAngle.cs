namespace GameInput
{
    // Steering wheel rotation range in degrees (the Logitech operating range).
    public enum ESteeringWheelAngle
    {
        Angle180 = 180,
        Angle270 = 270,
        Angle360 = 360,
        Angle450 = 450,
        Angle540 = 540,
        Angle720 = 720,
        Angle900 = 900
    }
}
