using UnityEngine;

// Tuning of a gameplay event (Resources/HalloweenEventSettings.json): pumpkins to collect for the event prize and
// the seconds a pumpkin clip adds to the race timer (touched x2 / not touched x1).
public class EventSettings : ScriptableObject
{
    public int maxCountPumpkins = 100;
    public int incTimerX1 = 5;
    public int incTimerX2 = 10;
}
