namespace CarProfile
{
    // Dyno categories; 1..5 match the dyno's category headers (suspension, wheels, engine, transmission, brakes).
    public enum CarProfileControllerType
    {
        None = 0,
        Suspension = 1,
        Wheels,
        Engine,
        Transmission,
        Brakes
    }
}
