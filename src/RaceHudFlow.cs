using System;
using HUD;
using TrackLayout.Behaviours;
using UnityEngine;

// What a single-player race shows and keeps beside the race state's rules, as the track scene and the states join
// them: the scene's camera rig and minimap (framed on the track, icons on the checkpoints and the car), the loading
// screen waiting for "continue", the rolling-start countdown, the minimap HUD, the recording of the run (replayed
// behind the result screen) and the finish banner before the results.
public class RaceHudFlow
{
    private const float MapMargin = 60f;

    private readonly BaseRaceModeState m_state;
    private GhostRecorder m_recorder;
    private GhostPlayer m_replay;

    public RaceHudFlow(BaseRaceModeState state)
    {
        m_state = state;
    }

    public GhostRecorder recorder => m_recorder;
    public GhostPlayer replay => m_replay;

    private ContextOwner owner => m_state.contextOwner;
    private RaceCar car => m_state.userCar;
    private CheckpointManager checkpoints => m_state.checkpointManager;

    // Entering the race: scene parts, then the minimap and the countdown under the HUD (shown after this).
    public void Begin()
    {
        DressScene();
        if (checkpoints != null)
        {
            checkpoints.OnRaceStart -= OnRaceStart;
            checkpoints.OnRaceStart += OnRaceStart;
        }
        if (owner == null)
            return;
        if (car != null && checkpoints != null)
            owner.Add<UIHUDMiniMapContext>().Init(car, checkpoints);
        if (rollingStart)
            StartCountdown();
    }

    private bool isXDS => m_state.raceMode == RaceMode.XDS;
    // an XDS run is started by its own car pick and countdown; the dyno's test drive has no start
    private bool rollingStart => !isXDS && m_state.raceMode != RaceMode.Dyno;

    // The loading screen of a normal load: the race's track, mode, car, best result and cup norms; the player's
    // continue lets the rolling start count down. A quick load (restart) goes on by itself; an XDS run opens on its
    // car pick instead. True when it waits for the player.
    public bool ShowLoadingScreen(Action onContinue)
    {
        LoadRaceState load = States.State<LoadRaceState>();
        if (owner == null || load == null || load.currentArgs == null || isXDS)
            return false;
        UILoadingScreenContext loading = owner.Push<UILoadingScreenContext>();
        loading.autoContinue = load.currentArgs.loadingType == LoadRaceState.StartArgs.LoadingType.Quick;
        loading.ContinueClickEvent = () =>
        {
            loading.Hide();
            onContinue();
        };
        loading.SetLoadedAndShowContinuePlay(() => car == null || car.isLoaded);
        return !loading.autoContinue;
    }

    public void End()
    {
        if (checkpoints != null)
            checkpoints.OnRaceStart -= OnRaceStart;
        if (m_recorder != null)
            m_recorder.Stop();
    }

    // The race is over: the recording stops, the finish (or time-out) banner plays, then showResult. Without the
    // banner (the player ended the race; an XDS run, whose judge holds its result) the results come at once.
    public void Finish(bool outOfTime, bool banner, Action showResult)
    {
        if (m_recorder != null)
            m_recorder.Stop();
        if (owner != null && owner.IsActive<UICountDownContext>())
        {
            UICountDownContext countdown = owner.Get<UICountDownContext>();
            countdown.Stop();
            countdown.Hide();
        }
        if (owner == null || !banner || isXDS)
        {
            showResult();
            return;
        }
        UIFinishContext finish = owner.Add<UIFinishContext>();
        finish.onFinishedEvent += showResult;
        finish.Play(outOfTime);
    }

    // The replay of the last run, on the player's car, for the result screen.
    public GhostPlayer ReplayOfLastRun()
    {
        if (m_replay == null || m_recorder == null)
            return null;
        m_replay.ClearPlayers();
        m_replay.AddPlayer(new GhostPlayer.StartArgs { data = m_recorder.data, car = car });
        return m_replay;
    }

    // Restart: the replay lets go of the car, the banner goes, the rolling start counts down again.
    public void Restart()
    {
        if (m_replay != null)
            m_replay.ClearPlayers();
        if (m_recorder != null)
            m_recorder.Stop();
        if (owner != null && owner.IsActive<UIFinishContext>())
            owner.Get<UIFinishContext>().Stop();
        if (rollingStart)
            StartCountdown();
        var map = owner != null ? owner.Get<UIHUDMiniMapContext>() : null;
        if (map != null)
            map.ResetZones();
    }

    private void StartCountdown()
    {
        if (owner == null || car == null || checkpoints == null || checkpoints.startLine == null)
            return;
        // the car was just placed: its place on the track is read now, not at the next physics step
        car.positionOnSpline.UpdatePosition(car.transform.position, Vector3.zero, 0f);
        owner.Add<UICountDownContext>().DoStart(car, checkpoints.startLine);
    }

    private void OnRaceStart(RaceCar started)
    {
        if (started != car || m_recorder == null)
            return;
        m_recorder.SetRecordSource(car);
        m_recorder.Record(0f);
    }

    // The track scene's camera rig; it is there before the cars (their sounds follow its view changes).
    public static void PlaceCameraRig()
    {
        if (CameraSwitch.instance == null)
            new GameObject("CameraRig").AddComponent<CameraSwitch>();
    }

    // The parts of the track scene beyond its layout: the camera rig, the minimap and its icons, the replay objects.
    private void DressScene()
    {
        PlaceCameraRig();

        if (Minimap.instance == null)
        {
            Minimap map = new GameObject("Minimap").AddComponent<Minimap>();
            FrameMap(map);
            if (checkpoints != null)
            {
                foreach (Checkpoint cp in checkpoints.checkpoints)
                {
                    MinimapIcon icon = cp.gameObject.AddComponent<MinimapIcon>();
                    icon.isCheckpoint = true;
                    icon.host = cp;
                    icon.typeIndex = 1;
                }
            }
        }
        if (car != null && car.GetComponent<MinimapIcon>() == null)
            car.gameObject.AddComponent<MinimapIcon>().host = car;

        if (m_recorder == null)
        {
            GameObject replay = new GameObject("Replay");
            m_recorder = replay.AddComponent<GhostRecorder>();
            m_replay = replay.AddComponent<GhostPlayer>();
        }
    }

    // A square around the track's centre line.
    private static void FrameMap(Minimap map)
    {
        Bounds2D(TrackLayoutController.instance.GetData().centerLine, out Vector2 min, out Vector2 max);
        float side = Mathf.Max(max.x - min.x, max.y - min.y) + 2f * MapMargin;
        map.SetBounds((min + max) * 0.5f, new Vector2(side, side));
    }

    private static void Bounds2D(System.Collections.Generic.List<Vector3> points, out Vector2 min, out Vector2 max)
    {
        min = new Vector2(float.MaxValue, float.MaxValue);
        max = new Vector2(float.MinValue, float.MinValue);
        foreach (Vector3 p in points)
        {
            min = Vector2.Min(min, new Vector2(p.x, p.z));
            max = Vector2.Max(max, new Vector2(p.x, p.z));
        }
        if (points.Count == 0)
            min = max = Vector2.zero;
    }
}
