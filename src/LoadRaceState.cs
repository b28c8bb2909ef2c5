using System;
using DB;
using DI;
using TrackLayout.Behaviours;
using TrackLayout.Data;
using UnityEngine;
using UnityEngine.SceneManagement;

// Loads a race: enters this state, clears the screens (States.onAboutToLoadLevel), loads the track scene, builds
// the track from its layout (TrackLayoutController), spawns the player's car (PlayerCarFactory, the car and setup
// of the prefs) behind the start line, raises GameEvents.RaceLoaded and changes to the race mode's state.
public class LoadRaceState : BaseGameState
{
    public class StartArgs
    {
        public enum LoadingType
        {
            Normal,
            // a reload of the same track (restart from the results): no loading screen wait
            Quick
        }

        public readonly RaceMode raceMode;
        public readonly string scene;
        public readonly string configuration;
        public readonly Type stateType;
        public readonly LoadingType loadingType;
        // layout of the track; null = the scene's own layout file
        public readonly TrackLayoutData trackLayout;

        public StartArgs(RaceMode raceMode, string scene, string configuration, Type stateType, LoadingType loadingType, TrackLayoutData trackLayout)
        {
            this.raceMode = raceMode;
            this.scene = scene;
            this.configuration = string.IsNullOrEmpty(configuration) ? "Default" : configuration;
            this.stateType = stateType ?? StateTypeFor(raceMode);
            this.loadingType = loadingType;
            this.trackLayout = trackLayout;
        }
    }

    private StartArgs m_args;
    private bool m_pending;
    private bool m_keepCar;

    public RaceMode currentRaceMode { get; private set; } = RaceMode.Drift;
    // layout of the track being loaded / driven
    public TrackLayoutData currentTrackLayout { get; private set; }
    public StartArgs currentArgs => m_args;
    public RaceCar loadedCar { get; private set; }

    public static Type StateTypeFor(RaceMode mode)
    {
        switch (mode)
        {
            case RaceMode.TimeAttack:
                return typeof(TimeAttackRaceModeState);
            case RaceMode.Freeride:
                return typeof(FreerideRaceModeState);
            case RaceMode.HalloweenEvent:
                return typeof(HalloweenEventState);
            case RaceMode.XDS:
                return typeof(XDSRaceModeState);
            case RaceMode.NetworkFreeride:
                return FindStateType("SyncNetFreerideRaceModeState") ?? typeof(FreerideRaceModeState);
            case RaceMode.Dyno:
                return FindStateType("DynoRaceModeState") ?? typeof(FreerideRaceModeState);
            default:
                return typeof(DriftRaceModeState);
        }
    }

    // The prefs' last track in the mode last played there.
    public void LoadLocalRace()
    {
        LoadLocalRace(StartArgs.LoadingType.Normal);
    }

    public void LoadLocalRace(StartArgs.LoadingType loadingType)
    {
        LoadLocal(loadingType, null);
    }

    // The prefs' last track with a given layout (a track configuration's data).
    public void LoadLocalRace(TrackLayoutData trackConfigData)
    {
        LoadLocal(StartArgs.LoadingType.Normal, trackConfigData);
    }

    // A workshop track: there is no workshop content here, so the last local track is loaded instead.
    public void LoadExternalRace(ulong id, StartArgs.LoadingType loadingType)
    {
        GameLog.Print(AlertLevel.Warning, "LoadRace", "external track " + id + " is not available; loading the last local track");
        LoadLocalRace(loadingType);
    }

    // keepCar: the caller brings its own car (dyno test drive); no player car is spawned.
    public void LoadRaceCommon(StartArgs args, bool keepCar)
    {
        if (args == null || string.IsNullOrEmpty(args.scene))
        {
            GameLog.Print(AlertLevel.Error, "LoadRace", "no track scene to load");
            return;
        }
        m_args = args;
        m_keepCar = keepCar;
        currentRaceMode = args.raceMode;
        currentTrackLayout = args.trackLayout ?? TrackLayoutController.LoadLayoutFile(args.scene);
        TrackLayoutController.instance.SetDataRAW(currentTrackLayout);
        m_pending = true;

        if (States.mainCurrent == this)
            BeginLoad();
        else
            States.Change<LoadRaceState>();
    }

    // Each race mode state has its object under the States object (the pause menu finds its race through the
    // state's own object); the missing ones are added, so that looking a mode up never lands on a subclass of it.
    private void Awake()
    {
        Type[] modes = { typeof(DriftRaceModeState), typeof(TimeAttackRaceModeState), typeof(FreerideRaceModeState), typeof(HalloweenEventState), typeof(XDSRaceModeState) };
        foreach (Type mode in modes)
        {
            BaseState present = States.State(mode);
            if (present == null || present.GetType() != mode)
                AddStateObject(mode);
        }
    }

    private BaseState AddStateObject(Type type)
    {
        GameObject go = new GameObject(type.Name);
        go.transform.SetParent(transform.parent != null ? transform.parent : transform, false);
        return (BaseState)go.AddComponent(type);
    }

    public override void OnEnter()
    {
        base.OnEnter();
        if (m_pending)
            BeginLoad();
    }

    public override void OnExit()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        base.OnExit();
    }

    private void LoadLocal(StartArgs.LoadingType loadingType, TrackLayoutData layout)
    {
        var prefs = DependencyInjector.Resolve<GamePrefs>();
        var model = DependencyInjector.Resolve<BaseModel>();
        int trackId = prefs != null ? prefs.globals.lastTrackId : -1;
        DB.Meta.Track track = model != null ? model.GetById<DB.Meta.Track>(trackId) : null;
        if (track == null && model != null)
        {
            var all = model.QueryAll<DB.Meta.Track>();
            track = all.Count > 0 ? all[0] : null;
            if (track != null && prefs != null)
                prefs.globals.lastTrackId = track.id;
        }
        if (track == null)
        {
            GameLog.Print(AlertLevel.Error, "LoadRace", "no track to load");
            return;
        }
        RaceMode mode = prefs != null ? prefs.stats.GetLastRaceModeForTrack(track.id) : RaceMode.Drift;
        LoadRaceCommon(new StartArgs(mode, track.scene, track.configuration, StateTypeFor(mode), loadingType, layout), false);
    }

    private void BeginLoad()
    {
        m_pending = false;
        States.AboutToLoadLevel();
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.LoadScene(m_args.scene);
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (m_args == null || scene.name != m_args.scene)
            return;
        SceneManager.sceneLoaded -= OnSceneLoaded;
        BuildRace();
    }

    private void BuildRace()
    {
        var layout = TrackLayoutController.instance;
        CheckpointManager checkpointManager = layout.Build(m_args.configuration, m_args.raceMode);
        RaceHudFlow.PlaceCameraRig();
        loadedCar = m_keepCar ? null : SpawnPlayerCar();

        BaseState next = States.State(m_args.stateType);
        if (next == null || next.GetType() != m_args.stateType)
            next = AddStateObject(m_args.stateType);
        if (next is BaseRaceState race)
            race.SetRaceObjects(loadedCar, checkpointManager);

        GameEvents.RaceLoaded();
        States.Change(m_args.stateType);
    }

    // The prefs' car with its setup and look, at the layout's spawn pose, driven by the player.
    public RaceCar SpawnPlayerCar()
    {
        var layout = TrackLayoutController.instance;
        var prefs = DependencyInjector.Resolve<GamePrefs>();
        var model = DependencyInjector.Resolve<BaseModel>();
        var factory = DependencyInjector.Resolve<PlayerCarFactory>();
        if (factory == null)
            return null;

        int carId = prefs != null ? prefs.globals.lastCarId : -1;
        if (model != null && model.GetById<DB.Meta.PlayerCar>(carId) == null)
        {
            var cars = model.QueryAll<DB.Meta.PlayerCar>();
            carId = cars.Count > 0 ? cars[0].id : carId;
        }
        int profileId = prefs != null ? prefs.carSettings.GetProfileIdForCar(carId) : 0;
        var visual = prefs != null ? prefs.carSettings.GetVisualForCar(carId) : null;

        RaceCar car = factory.CreateRaceCar(carId, profileId, visual);
        layout.GetSpawnPose(out Vector3 position, out Quaternion rotation);
        car.transform.position = position;
        car.transform.rotation = rotation;
        var control = car.gameObject.AddComponent<PlayerCarControl>();
        control.SetCar(car);
        return car;
    }

    private static Type FindStateType(string name)
    {
        Type type = typeof(LoadRaceState).Assembly.GetType(name);
        return type != null && typeof(BaseState).IsAssignableFrom(type) ? type : null;
    }
}
