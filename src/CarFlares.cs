using UnityEngine;

// The brake/tail light flares of a car; network cars switch them from the synced frame.
public class CarFlares : MonoBehaviour
{
    public GameObject flares;
}
