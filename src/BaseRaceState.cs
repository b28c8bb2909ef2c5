using UnityEngine;

// A state driving a loaded track: the player's car and the track's CheckpointManager (handed over by LoadRaceState,
// else found in the scene). ResetCar puts the car back on the road.
public abstract class BaseRaceState : BaseGameState
{
    public RaceCar userCar { get; protected set; }
    public CheckpointManager checkpointManager { get; protected set; }
    // the player has confirmed the loaded race (loading screen "continue"); the rolling start waits for it
    public bool startPlayPressed { get; protected set; }
    private int m_startPlayFrame = -1;
    private int m_resumeFrame = -1;

    public abstract RaceMode raceMode { get; }

    // Called by LoadRaceState before it switches to this state.
    public virtual void SetRaceObjects(RaceCar car, CheckpointManager manager)
    {
        userCar = car;
        checkpointManager = manager;
    }

    public override void OnEnter()
    {
        base.OnEnter();
        if (userCar == null && PlayerCarControl.instance != null)
            userCar = PlayerCarControl.instance.car;
        if (checkpointManager == null)
            checkpointManager = FindObjectOfType<CheckpointManager>();
        if (checkpointManager != null && userCar != null)
            checkpointManager.RegisterCar(userCar);
        if (PlayerCarControl.instance != null)
        {
            PlayerCarControl.instance.onResetCarRequested -= RespawnOnRoad;
            PlayerCarControl.instance.onResetCarRequested += RespawnOnRoad;
        }
        // the track is built synchronously: there is no loading screen to confirm
        startPlayPressed = true;
    }

    public override void OnExit()
    {
        if (PlayerCarControl.instance != null)
            PlayerCarControl.instance.onResetCarRequested -= RespawnOnRoad;
        base.OnExit();
    }

    public virtual void ForceContinuePlay()
    {
        startPlayPressed = true;
        m_startPlayFrame = Time.frameCount;
    }

    // A popup over the race (the pause menu) closed.
    public override void OnResume()
    {
        base.OnResume();
        m_resumeFrame = Time.frameCount;
    }

    // Escape in a race: the screens shown take it first (banners, results); else the pause menu opens. Not while
    // the loading screen waits (its own hotkey continues), nor for the press that closed it or the pause menu.
    protected override void OnProcessEscape()
    {
        if (!startPlayPressed || Time.frameCount == m_startPlayFrame || Time.frameCount == m_resumeFrame || contextOwner.HandleEscape())
            return;
        InGameMenuState.Show();
    }

    // Ends the race now as the player asked (pause menu).
    public virtual void ForceFinishRace()
    {
        if (checkpointManager != null)
            checkpointManager.EndRace();
    }

    public virtual void RestartRace()
    {
        PutCarAtSpawn(userCar);
        if (checkpointManager != null)
            checkpointManager.ResetRace();
    }

    // The car at the layout's spawn pose, standing, in first gear.
    protected void PutCarAtSpawn(RaceCar car)
    {
        if (car == null)
            return;
        TrackLayout.Behaviours.TrackLayoutController.instance.GetSpawnPose(out Vector3 position, out Quaternion rotation);
        PlaceCar(car, position, rotation);
    }

    // The car on the centre line next to where it is, facing the race direction.
    protected void RespawnOnRoad(RaceCar car)
    {
        var track = RaceTrack.instance;
        if (car == null || track == null || track.centerLine == null)
            return;
        track.centerLine.ProjectPoint(car.transform.position, out float along, out float _);
        track.centerLine.SamplePoint(along, out Vector3 position, out Vector3 dir);
        dir.y = 0f;
        PlaceCar(car, position, Quaternion.LookRotation(dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector3.forward, Vector3.up));
    }

    protected static void PlaceCar(RaceCar car, Vector3 position, Quaternion rotation)
    {
        car.transform.position = position + Vector3.up * 0.01f;
        car.transform.rotation = rotation;
        var body = car.getRigidbody;
        if (body != null)
        {
            body.velocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }
        if (car.carX != null)
        {
            car.carX.ResetTransmission();
            car.carX.SetSteer(0f, false);
        }
    }
}
