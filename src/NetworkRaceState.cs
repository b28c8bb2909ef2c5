// A race in a network room (the pause menu offers finishing it, not restarting it).
public abstract class NetworkRaceState : BaseRaceModeState
{
}
