// Seasonal game events that gate content (PlayerCar.eventCode; GameplayEvents answers whether one is running).
public enum GameEventCode
{
    Unknown,
    Halloween
}
