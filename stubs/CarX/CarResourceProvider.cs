// Stand-in for the car physics engine's resources (CarX): shared particle prefabs for car effects.
using UnityEngine;

public class CarResourceProvider : MonoBehaviour
{
    public static CarResourceProvider instance { get; private set; }

    public ParticleSystem exhaustSmoke;
    public ParticleSystem wheelSmoke;

    protected virtual void Awake()
    {
        instance = this;
    }

    protected virtual void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }
}
