using UnityEngine;

// The dyno scene's car sheet: which car it describes (the dyno screen hands over the car it tunes).
public class SetupCarDescUI : MonoBehaviour
{
    public RaceCar car;
}
