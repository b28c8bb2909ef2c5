// The kind of race a track is loaded for; chooses the race state, the HUD and the result screen.
public enum RaceMode
{
    Drift,
    TimeAttack,
    Freeride,
    NetworkFreeride,
    XDS,
    Dyno,
    HalloweenEvent
}
