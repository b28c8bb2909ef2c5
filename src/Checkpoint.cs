using SplineLogic;

// A gate a car must pass in order during a lap; also an XDS sector gate (its BoxCollider width is the gate).
public class Checkpoint : TrackGate
{
    // minimap stage of the track this gate belongs to
    public int zone;
    // the centre line the gate distance is measured on
    public ISpline spline;
    // time added when a car passes the gate's place without going through it (time attack)
    public float penaltyTime = 5f;

    public bool isBlankXDS;
    public float weightXDS;
    public float sideChangeFactorXDS = 1f;
    public float minSpeedXDS = 40f;
}
