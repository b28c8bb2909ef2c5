namespace PelvaLix.Gameplay.ClippingZone
{
    // Kind of a spline clipping zone. XDS: a token zone scored per sector in XDS runs; Bad: must not be touched;
    // PointsFactor: scales the points while drifting inside; SpeedControl: no brake (factor > 0) or no speeding up
    // (factor < 0) inside.
    public enum ClipZoneType
    {
        XDS,
        Bad,
        PointsFactor,
        SpeedControl
    }
}
