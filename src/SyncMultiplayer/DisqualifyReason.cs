namespace SyncMultiplayer
{
    // Why an XDS sector was discarded or a run disqualified; Unknown (0) = none.
    public enum DisqualifyReason
    {
        Unknown = 0,
        StartFailed,
        ReverseDrive,
        LowSpeed,
        LostRoadContact,
        CriticalAngle,
        CarCollide,
        NoDrift,
        InitiationFailed,
        InitiationFailedByAngle,
        InitiationFailedByTime,
        OppositeDrift,
        SideChange,
        BadClipZone,
        BrakeUse,
        AccelerateUse
    }
}
