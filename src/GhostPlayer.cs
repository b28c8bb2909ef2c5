using System;
using System.Collections.Generic;
using UnityEngine;

// Plays recorded runs back by putting cars where the record says, at the playback time. A run drives the car it is
// given (the player's own car for the replay of the last run) or a ghost car made for it. Playback advances with game
// time (a paused game holds it); Rewind moves it by a step each frame, paused or not. At the end onPlayEndEvent is
// raised: a handler may seek back (progress = 0) to loop; with holdLastFrame it stays on the last frame.
public class GhostPlayer : MonoBehaviour
{
    public class StartArgs
    {
        public GhostData data;
        public bool needCollisions;
        // the car to drive; null: a ghost car of the recorded car and setup is made
        public RaceCar car;
    }

    private class Run
    {
        public GhostData data;
        public RaceCar car;
        public bool ownsCar;
    }

    private readonly List<Run> m_runs = new List<Run>();
    private float m_time;
    private float m_rewindStep;
    private bool m_endRaised;

    public event Action onPlayEndEvent;

    public bool holdLastFrame;

    public bool isPlaying { get; private set; }

    public bool isRewind => m_rewindStep != 0f;

    public RaceCar ghostCar => m_runs.Count > 0 ? m_runs[0].car : null;

    // playback time (race time of the records)
    public float time => m_time;

    public float startTime
    {
        get
        {
            float start = float.MaxValue;
            foreach (Run run in m_runs)
                start = Mathf.Min(start, run.data.startTime);
            return m_runs.Count > 0 ? start : 0f;
        }
    }

    public float endTime
    {
        get
        {
            float end = float.MinValue;
            foreach (Run run in m_runs)
                end = Mathf.Max(end, run.data.endTime);
            return m_runs.Count > 0 ? end : 0f;
        }
    }

    public float duration => endTime - startTime;

    // 0..1 over the runs; setting it seeks.
    public float progress
    {
        get
        {
            float d = duration;
            return d > 0f ? Mathf.Clamp01((m_time - startTime) / d) : 0f;
        }
        set
        {
            m_time = startTime + Mathf.Clamp01(value) * duration;
            m_endRaised = false;
            ApplyPoses();
        }
    }

    public void AddPlayer(StartArgs args)
    {
        if (args == null || args.data == null || args.data.count == 0)
            return;

        Run run = new Run { data = args.data, car = args.car };
        if (run.car == null)
        {
            run.car = MakeGhostCar(args.data, args.needCollisions);
            run.ownsCar = run.car != null;
        }
        bool first = m_runs.Count == 0;
        m_runs.Add(run);
        if (first)
            m_time = args.data.startTime;
        m_endRaised = false;
        ApplyPoses();
    }

    public void ClearPlayers()
    {
        foreach (Run run in m_runs)
        {
            if (run.ownsCar && run.car != null)
                Destroy(run.car.gameObject);
        }
        m_runs.Clear();
        isPlaying = false;
        m_rewindStep = 0f;
        m_time = 0f;
    }

    // Puts playback at a race time (a ghost run started with the race).
    public void CurTimeOverride(float raceTime)
    {
        m_time = raceTime;
        m_endRaised = false;
        ApplyPoses();
    }

    public void Play()
    {
        if (m_runs.Count == 0)
            return;
        if (m_time >= endTime && !holdLastFrame)
            m_time = startTime;
        m_endRaised = false;
        isPlaying = true;
    }

    public void Pause()
    {
        isPlaying = false;
        StopCars();
    }

    // Seconds to move per frame while held (negative: backwards); 0 ends rewinding.
    public void Rewind(float step)
    {
        m_rewindStep = step;
        if (step == 0f && !isPlaying)
            StopCars();
    }

    // Skid marks and smoke left by the cars are wiped (after a jump in time).
    public void ClearEffects()
    {
        foreach (Run run in m_runs)
        {
            if (run.car != null)
            {
                run.car.ClearSkidmark();
                run.car.ClearSmoke();
            }
        }
    }

    private void Update()
    {
        if (m_runs.Count == 0)
            return;

        float end = endTime;
        if (isRewind)
        {
            m_time = Mathf.Clamp(m_time + m_rewindStep, startTime, end);
            if (m_time < end)
                m_endRaised = false;
            ApplyPoses();
            return;
        }
        if (!isPlaying)
            return;

        m_time = Mathf.Min(m_time + Time.deltaTime, end);
        ApplyPoses();
        if (m_time >= end && !m_endRaised)
        {
            m_endRaised = true;
            onPlayEndEvent?.Invoke();
            // a handler that seeks back keeps it playing
            if (m_time >= end)
                Pause();
        }
    }

    private void OnDestroy()
    {
        ClearPlayers();
    }

    private void ApplyPoses()
    {
        foreach (Run run in m_runs)
        {
            if (run.car == null)
                continue;
            if (!run.data.Sample(m_time, out Vector3 position, out Quaternion rotation, out Vector3 velocity))
                continue;
            Transform t = run.car.getTransform;
            t.position = position;
            t.rotation = rotation;
            Rigidbody body = run.car.getRigidbody;
            if (body != null)
                body.velocity = isPlaying ? velocity : Vector3.zero;
        }
    }

    // Held cars do not roll on with the recorded speed.
    private void StopCars()
    {
        foreach (Run run in m_runs)
        {
            Rigidbody body = run.car != null ? run.car.getRigidbody : null;
            if (body != null)
                body.velocity = Vector3.zero;
        }
    }

    private static RaceCar MakeGhostCar(GhostData data, bool needCollisions)
    {
        PlayerCarFactory factory = DI.DependencyInjector.Resolve<PlayerCarFactory>();
        if (factory == null)
            return null;
        RaceCar car = factory.CreateRaceCar(data.carId, data.profileId, null);
        if (car == null)
            return null;
        car.name = "Ghost_" + car.name;
        car.isLocalPlayer = false;
        car.isNetworkCar = true;
        foreach (Transform t in car.GetComponentsInChildren<Transform>(true))
            t.gameObject.layer = PlayerCarFactory.NetworkCarLayer;
        if (!needCollisions)
        {
            foreach (Collider c in car.GetComponentsInChildren<Collider>(true))
                c.enabled = false;
        }
        return car;
    }
}
