namespace GameInput
{
    // The value is the index into InputManager's action array. Menu navigation comes first and is fixed
    // ("system" actions, up to MenuLayerSeparator); the driving actions after it can be rebound by the player.
    public enum ActionType : byte
    {
        None = 0,
        NavUp,
        NavDown,
        NavLeft,
        NavRight,
        NavDPadUp,
        NavDPadDown,
        NavDPadLeft,
        NavDPadRight,
        NavSelectBtnA,
        NavCancelBtnB,
        NavAdditional0BtnX,
        NavAdditional1BtnY,
        NavPrevPage,
        NavNextPage,
        NavAdditionalPrevBtnL2,
        NavAdditionalNextBtnR2,
        NavBtnExpand,
        NavBtnExpandRight,
        NavStart,
        NavBack,
        MenuLayerSeparator,
        Accelerate,
        Brake,
        Turn,
        HandBrake,
        Clutch,
        GearUp,
        GearDown,
        NextCamera,
        LookBack,
        ResetCar,
        FreeCamView,
        HideUI,
        HideMouse,
        RaceStats
    }
}
