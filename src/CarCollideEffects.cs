using UnityEngine;

// Collision effect settings of a car: the crash sound tuning and the layers whose contacts make no effect.
public class CarCollideEffects : MonoBehaviour
{
    public FMODCarCollideSound.SoundsParams soundParams = new FMODCarCollideSound.SoundsParams();
    public LayerMask excludeMask;

    private void Start()
    {
        foreach (var sound in GetComponentsInChildren<FMODCarCollideSound>())
            sound.GetParamsFrom(this);
    }
}
