using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using DB.Meta;
using PelvaLix;
using UnityEngine;

// Builds drivable cars (DI service). A car is one GameObject on the car layer with a Rigidbody, a body collider,
// the physics car (PelvaLix.Car), RaceCar, its wheel hubs (CarModel), flares and track position; its physics come
// from the car's class and setup in the game database, then from the player's dyno tuning.
public class PlayerCarFactory
{
    public const int CarLayer = 8;
    public const int NetworkCarLayer = 29;

    // setup name -> (torque, grip, steering lock) factors
    private static readonly Dictionary<string, Vector3> s_setupFactors = new Dictionary<string, Vector3>
    {
        { "Stock", new Vector3(1f, 1f, 1f) },
        { "Turbo", new Vector3(1.12f, 1f, 1f) },
        { "Racing", new Vector3(1.08f, 1.08f, 1f) },
        { "Drift", new Vector3(1.12f, 1f, 1.1f) },
        { "Ultimate", new Vector3(1.2f, 1.08f, 1.1f) }
    };

    private BaseModel m_model;
    private GamePrefs m_prefs;

    // the car looks service (tyres, paint) the factory's cars are dressed by
    public CarVisualManager visualManager => DI.DependencyInjector.Resolve<CarVisualManager>();

    private BaseModel model => m_model ?? (m_model = DI.DependencyInjector.Resolve<BaseModel>());
    private GamePrefs prefs => m_prefs ?? (m_prefs = DI.DependencyInjector.Resolve<GamePrefs>());

    // The local player's car: meta from the database, the player's tuning of that setup from the prefs.
    public RaceCar CreateRaceCar(int carId, int profileId, CarVisualManager.VisualSettings visual)
    {
        PlayerCar meta = model != null ? model.GetById<PlayerCar>(carId) : null;
        PlayerCarProfile setup = model != null ? model.GetById<PlayerCarProfile>(profileId) : null;
        ProfilesInfo.Profile tuning = prefs != null && prefs.carSettings != null ? prefs.carSettings.GetProfileInfo(profileId) : null;

        RaceCar car = Build(meta, setup, tuning, false, visual);
        car.isLocalPlayer = true;
        return car;
    }

    // A remote player's car, handed over on the next frame (cars of network players arrive asynchronously).
    public IEnumerator CreateNetworkRaceCar(SyncMultiplayer.NetworkPlayer player, int carId, ProfilesInfo.Profile profile, CarVisualManager.VisualSettings visual, Action<RaceCar> onDone)
    {
        PlayerCar meta = model != null ? model.GetById<PlayerCar>(carId) : null;
        PlayerCarProfile setup = profile != null && model != null ? model.GetById<PlayerCarProfile>(profile.id) : null;

        bool local = player != null && player.IsLocal;
        RaceCar car = Build(meta, setup, profile, !local, visual);
        car.carModel.SetLoading(true);
        yield return null;
        car.carModel.SetLoading(false);
        car.isLocalPlayer = local;
        car.networkPlayer = player;
        onDone?.Invoke(car);
    }

    private RaceCar Build(PlayerCar meta, PlayerCarProfile setup, ProfilesInfo.Profile tuning, bool network, CarVisualManager.VisualSettings visual)
    {
        var go = new GameObject("Car_" + (meta != null ? meta.name : "default"));
        go.layer = network ? NetworkCarLayer : CarLayer;

        var body = go.AddComponent<Rigidbody>();
        var collider = go.AddComponent<BoxCollider>();
        var physics = go.AddComponent<Car>();
        physics.gearShifting = GearShiftType.Automatic;
        physics.autoClutch = true;

        CarDesc desc = BuildCarDesc(meta, setup);
        if (tuning != null)
            ApplyTunedValues(desc, tuning.values);

        Bounds bounds = desc.weight.bounds;
        // body box lifted off the ground by the clearance, so that flat ground is no contact
        collider.center = bounds.center + new Vector3(0f, 0.1f, 0f);
        collider.size = bounds.size - new Vector3(0f, 0.2f, 0f);
        body.mass = desc.weight.mass;

        var model = go.AddComponent<CarModel>();
        var hubs = new Transform[Car.maxNumberOfWheels];
        model.carWheels = new CarModel.CarWheel[Car.maxNumberOfWheels];
        string[] names = { "wheel_FL", "wheel_FR", "wheel_RL", "wheel_RR" };
        for (int i = 0; i < Car.maxNumberOfWheels; i++)
        {
            var hubParent = new GameObject(names[i] + "_parent").transform;
            hubParent.SetParent(go.transform, false);
            float x = (i % 2 == 0) ? -0.78f : 0.78f;
            float z = i < 2 ? desc.weight.cgToFront : -desc.weight.cgToRear;
            hubParent.localPosition = new Vector3(x, desc.chassis.wheelRadius, z);
            var hub = new GameObject(names[i]).transform;
            hub.SetParent(hubParent, false);
            model.carWheels[i] = new CarModel.CarWheel { hub = hub };
            hubs[i] = hubParent;
        }

        var flaresHolder = go.AddComponent<CarFlares>();
        if (flaresHolder.flares == null)
        {
            flaresHolder.flares = new GameObject("flares");
            flaresHolder.flares.transform.SetParent(go.transform, false);
        }
        flaresHolder.flares.SetActive(false);

        var car = go.AddComponent<RaceCar>();
        car.metaInfo = meta;
        car.profileMetaInfo = setup;
        car.carModel = model;
        car.flares = flaresHolder;
        car.wheelCapsParents = hubs;
        car.isNetworkCar = network;
        car.SetDesc(car.GetDesc(desc));
        CarEffects.Equip(car, visual);
        // the look's livery goes on the car model (the vinyl editor starts from it)
        if (visual != null)
            VinylSystem.VinylSystemKernel.instance.SetLivery(model, visual.vinylLayers);
        return car;
    }

    // Physics of a car class and setup: more torque and grip for higher classes, then the setup's factors.
    public static CarDesc BuildCarDesc(PlayerCar meta, PlayerCarProfile setup)
    {
        var desc = new CarDesc();
        int carClass = meta != null ? meta.carClass : 1;
        desc.engine.maxTorque = 400f + 35f * (carClass - 1);
        desc.engine.revLimiter = 7600f + 100f * (carClass - 1);
        desc.chassis.frontGrip = desc.chassis.rearGrip = 1.0f + 0.03f * (carClass - 1);
        desc.weight.mass = 1350f - 25f * (carClass - 1);

        if (setup != null && s_setupFactors.TryGetValue(setup.name, out Vector3 f))
        {
            desc.engine.maxTorque *= f.x;
            desc.chassis.frontGrip *= f.y;
            desc.chassis.rearGrip *= f.y;
            desc.chassis.maxSteerAngle = Mathf.Min(65f, desc.chassis.maxSteerAngle * f.z);
        }
        return desc;
    }

    // The dyno's physical values by controller name (unknown names are left to the setup).
    public static void ApplyTunedValues(CarDesc desc, IDictionary<string, float> values)
    {
        if (desc == null || values == null)
            return;
        foreach (var pair in values)
        {
            float v = pair.Value;
            switch (pair.Key)
            {
                case "front_lock": desc.chassis.maxSteerAngle = Mathf.Clamp(v, 20f, 70f); break;
                case "engine_torque": desc.engine.maxTorque = Mathf.Max(50f, v); break;
                case "rev_limiter": desc.engine.revLimiter = Mathf.Max(desc.engine.idleRpm + 1000f, v); break;
                case "turbo_boost": desc.engine.turboBoost = Mathf.Max(0f, v); break;
                case "final_drive": desc.transmission.finalDrive = Mathf.Max(1f, v); break;
                case "front_grip": desc.chassis.frontGrip = Mathf.Max(0.1f, v); break;
                case "rear_grip": desc.chassis.rearGrip = Mathf.Max(0.1f, v); break;
                case "brake_force": desc.chassis.brakeForce = Mathf.Max(0f, v); break;
                case "brake_balance": desc.chassis.brakeBias = Mathf.Clamp01(v); break;
                case "mass": desc.weight.mass = Mathf.Max(300f, v); break;
            }
        }
    }
}
