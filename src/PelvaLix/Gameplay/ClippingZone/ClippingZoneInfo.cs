namespace PelvaLix.Gameplay.ClippingZone
{
    // What the car did in a clipping zone: the lowest drift speed inside (km/h) and the speed it came in with.
    public class ClippingZoneInfo
    {
        public float minSpeed;
        public float initialSpeed;
    }
}
