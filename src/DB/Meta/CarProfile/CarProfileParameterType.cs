namespace DB.Meta.CarProfile
{
    // The physical parameter a dyno changer sets.
    public enum CarProfileParameterType
    {
        None,
        FrontCaster,
        FrontLock,
        FrontCamber,
        RearCamber,
        FrontToe,
        RearToe,
        FrontSpring,
        RearSpring,
        FrontDiscDiam,
        RearDiscDiam,
        FrontTireType,
        RearTireType,
        FrontGrip,
        RearGrip,
        EngineTorque,
        RevLimiter,
        TurboBoost,
        GearRatio,
        FinalDrive,
        BrakeForce,
        BrakeBalance
    }
}
