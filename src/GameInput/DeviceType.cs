namespace GameInput
{
    // The kind of device a controller is to the game (ControllerMetaInfo.carxDeviceType).
    public enum DeviceType
    {
        Unknown = 0,
        Keyboard,
        Mouse,
        Gamepad,
        Wheel
    }
}
