using UnityEngine;

// What a car prefab carries beside its physics: the engine, turbo, gearbox, back-fire, tyre and crash sounds, the
// custom rev limiter (with its pops), exhaust smoke from a pipe at the rear and tyre smoke in the car's smoke colour.
// The shared particle prefabs come from the scene's CarResourceProvider (made once, kept for every scene).
public static class CarEffects
{
    public static void Equip(RaceCar car, CarVisualManager.VisualSettings visual)
    {
        EnsureResources();
        GameObject go = car.gameObject;
        go.AddComponent<FMODCarEngine>();
        go.AddComponent<FMODCarTurbo>();
        go.AddComponent<FMODGearShifting>();
        go.AddComponent<FMODPopExhaust>();
        go.AddComponent<CarCustomRevLimiter>();
        go.AddComponent<FMODTyreSound>();
        go.AddComponent<FMODCarCollideSound>();
        // the car's own layers make no crash
        go.AddComponent<CarCollideEffects>().excludeMask = PelvaLix.Car.CarLayersMask;

        Transform pipe = new GameObject("exhaust").transform;
        pipe.SetParent(car.transform, false);
        pipe.localPosition = new Vector3(0.4f, 0.3f, -car.lengthRear);
        // the prefab holds its pipes: the smoke starts over with them
        ExhaustSmoke exhaust = go.AddComponent<ExhaustSmoke>();
        exhaust.enabled = false;
        PrefabRecipes.SetField(exhaust, "m_exhaustPoints", new[] { pipe });
        exhaust.enabled = true;
        TyreSmoke tyres = go.AddComponent<TyreSmoke>();
        if (visual != null && visual.smokeColor.HasValue)
            tyres.SetSmokeColor(visual.smokeColor.Value, TyreSmoke.ApplyColor);
    }

    private static void EnsureResources()
    {
        if (CarResourceProvider.instance != null)
            return;
        GameObject go = new GameObject("CarResources");
        Object.DontDestroyOnLoad(go);
        CarResourceProvider resources = go.AddComponent<CarResourceProvider>();
        resources.exhaustSmoke = Template(go.transform, "ExhaustSmoke");
        resources.wheelSmoke = Template(go.transform, "WheelSmoke");
    }

    // a particle system under the provider (it never emits), copied for each use
    private static ParticleSystem Template(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        ParticleSystem ps = go.AddComponent<ParticleSystem>();
        ps.Stop();
        return ps;
    }
}
