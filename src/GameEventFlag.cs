// How long a GameEvent subscription lives.
public enum GameEventFlag
{
    // until unsubscribed
    Global,
    // removed after the first call
    OneCall,
    // removed when the race ends (GameEvents.RaceEnd / GameEvents.ClearRaceHandlers)
    Race
}
