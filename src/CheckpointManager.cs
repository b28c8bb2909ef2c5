using System;
using System.Collections.Generic;
using PelvaLix.Gameplay.ClippingZone;
using UnityEngine;

// Race timing of the loaded track. Each physics step it follows the registered cars' front bumpers through the
// gates: the start line starts a car's race; the checkpoints must then be passed in order (a car that gets past a
// checkpoint's place without going through it is reported as missing it); on a loop the start line then completes
// the lap, on a point-to-point track the last checkpoint does. After `lapsCount` laps the car is finished; when
// every registered car is finished the race ends with the classification.
public class CheckpointManager : MonoBehaviour
{
    private const float MissedCheckpointDistance = 10f;

    private class CarInfo
    {
        public RaceCar car;
        public Vector3 prevFront;
        public bool hasPrev;
        public bool started;
        public bool finished;
        public float startTime;
        public float lapStartTime;
        public float finishTime;
        public int lap;
        public int nextCheckpoint;
        public float bestLap = float.MaxValue;
        public float prevAlong;
        public bool hasAlong;
        public float forward;       // metres travelled from the start line along the track
    }

    public StartLine startLine;
    public List<Checkpoint> checkpoints = new List<Checkpoint>();
    public List<BaseClipping> clippingObjects = new List<BaseClipping>();
    public int lapsCount = 1;
    // point-to-point tracks end at the last checkpoint instead of the start line
    public bool isLoop = true;

    private readonly List<CarInfo> m_cars = new List<CarInfo>();
    private float m_clock;
    private float m_absoluteBestLap = float.MaxValue;
    private bool m_raceEnded;

    public event Action<RaceCar> OnRaceStart;
    public event Action<RaceCar[]> OnRaceEnd;
    public event Action<RaceCar, int, float, bool, bool> OnLapCompleted;
    public event Action<RaceCar, Checkpoint> OnCheckpointPassed;
    public event Action<RaceCar, Checkpoint> OnCheckpointMissed;

    // race clock, seconds of physics time since the manager started
    public float clock => m_clock;

    public bool raceEnded => m_raceEnded;

    public void RegisterCar(RaceCar car)
    {
        if (car != null && Find(car) == null)
            m_cars.Add(new CarInfo { car = car });
    }

    public void UnregisterCar(RaceCar car)
    {
        m_cars.RemoveAll(c => c.car == car || c.car == null);
    }

    // Forgets every car's progress (restart): the cars stay registered and must cross the start line again.
    public void ResetRace()
    {
        var cars = new List<RaceCar>();
        foreach (var info in m_cars)
        {
            if (info.car != null)
                cars.Add(info.car);
        }
        m_cars.Clear();
        foreach (var car in cars)
            m_cars.Add(new CarInfo { car = car });
        m_absoluteBestLap = float.MaxValue;
        m_raceEnded = false;
    }

    // Ends the race now (time out, player quit): the classification of the cars as they are.
    public void EndRace()
    {
        if (m_raceEnded)
            return;
        m_raceEnded = true;
        OnRaceEnd?.Invoke(Classification());
    }

    public bool IsStarted(RaceCar car)
    {
        var info = Find(car);
        return info != null && info.started;
    }

    public bool IsFinished(RaceCar car)
    {
        var info = Find(car);
        return info != null && info.finished;
    }

    public int GetLap(RaceCar car)
    {
        var info = Find(car);
        return info != null ? info.lap : 0;
    }

    // Race time of the car: null before it crossed the start line; `running` gives the time so far of an
    // unfinished race, otherwise only a finished race has a time.
    public float? GetTotalTime(RaceCar car, bool running)
    {
        var info = Find(car);
        if (info == null || !info.started)
            return null;
        if (info.finished)
            return info.finishTime - info.startTime;
        return running ? m_clock - info.startTime : (float?)null;
    }

    // Time of the lap being driven, null before the start.
    public float? GetCurrentLapTime(RaceCar car)
    {
        var info = Find(car);
        if (info == null || !info.started)
            return null;
        return (info.finished ? info.finishTime : m_clock) - info.lapStartTime;
    }

    // Metres along the track from the start line (negative behind it, growing over laps).
    public float GetForwardDistanceFromStart(RaceCar car)
    {
        var info = Find(car);
        if (info == null)
        {
            RegisterCar(car);
            info = Find(car);
            if (info == null)
                return 0f;
            Track(info);
        }
        return info.forward;
    }

    // Length of one race on this track configuration, metres.
    public float GetTrackConfigurationLength(RaceCar car)
    {
        var track = RaceTrack.instance;
        if (track == null || track.centerLine == null)
            return StraightLength();
        if (isLoop && track.isLoop)
            return track.length * Mathf.Max(1, lapsCount);
        float end = checkpoints.Count > 0 ? checkpoints[checkpoints.Count - 1].distance : track.length;
        return Mathf.Max(1f, end - GetStartLineDistance());
    }

    public float GetCompletedTrackPercent(RaceCar car)
    {
        float length = GetTrackConfigurationLength(car);
        return length > 0f ? Mathf.Clamp01(GetForwardDistanceFromStart(car) / length) * 100f : 0f;
    }

    public float GetStartLineDistance()
    {
        return startLine != null ? startLine.distance : 0f;
    }

    private void FixedUpdate()
    {
        m_clock += Time.fixedDeltaTime;
        m_cars.RemoveAll(c => c.car == null);
        for (int i = 0; i < m_cars.Count; i++)
            Track(m_cars[i]);
    }

    private void Track(CarInfo info)
    {
        RaceCar car = info.car;
        Vector3 front = car.transform.TransformPoint(new Vector3(0f, 0.1f, car.lengthFront));
        UpdateForward(info, front);

        if (info.hasPrev && !info.finished && !m_raceEnded)
            CheckGates(info, info.prevFront, front);
        info.prevFront = front;
        info.hasPrev = true;
    }

    private void UpdateForward(CarInfo info, Vector3 front)
    {
        var track = RaceTrack.instance;
        if (track == null || track.centerLine == null)
        {
            if (startLine != null)
                info.forward = Vector3.Dot(front - startLine.center, startLine.transform.forward) + LapLength() * info.lap;
            return;
        }

        track.centerLine.ProjectPoint(front, out float along, out float _);
        if (!info.hasAlong)
        {
            info.forward = track.Delta(along, GetStartLineDistance());
            info.hasAlong = true;
        }
        else
        {
            info.forward += track.Delta(along, info.prevAlong);
        }
        info.prevAlong = along;
    }

    private void CheckGates(CarInfo info, Vector3 from, Vector3 to)
    {
        if (!info.started)
        {
            if (startLine != null && startLine.IsCrossedForward(from, to))
            {
                info.started = true;
                info.startTime = m_clock;
                info.lapStartTime = m_clock;
                info.lap = 0;
                info.nextCheckpoint = 0;
                if (RaceTrack.instance != null && RaceTrack.instance.centerLine != null)
                    info.forward = 0f;
                OnRaceStart?.Invoke(info.car);
            }
            return;
        }

        if (info.nextCheckpoint < checkpoints.Count)
        {
            Checkpoint cp = checkpoints[info.nextCheckpoint];
            if (cp == null)
            {
                info.nextCheckpoint++;
            }
            else if (cp.IsCrossedForward(from, to))
            {
                info.nextCheckpoint++;
                OnCheckpointPassed?.Invoke(info.car, cp);
            }
            else if (info.forward - LapLength() * info.lap > CheckpointForward(cp) + MissedCheckpointDistance)
            {
                info.nextCheckpoint++;
                OnCheckpointMissed?.Invoke(info.car, cp);
            }

            if (!isLoop && info.nextCheckpoint >= checkpoints.Count)
                CompleteLap(info);
            return;
        }

        if (startLine == null || startLine.IsCrossedForward(from, to))
            CompleteLap(info);
    }

    private void CompleteLap(CarInfo info)
    {
        float lapTime = m_clock - info.lapStartTime;
        info.lap++;
        bool personalBest = lapTime < info.bestLap;
        bool absoluteBest = lapTime < m_absoluteBestLap;
        if (personalBest) info.bestLap = lapTime;
        if (absoluteBest) m_absoluteBestLap = lapTime;
        info.lapStartTime = m_clock;
        info.nextCheckpoint = 0;

        if (info.lap >= Mathf.Max(1, lapsCount))
        {
            info.finished = true;
            info.finishTime = m_clock;
        }

        OnLapCompleted?.Invoke(info.car, info.lap, lapTime, personalBest, absoluteBest);

        if (info.finished && m_cars.TrueForAll(c => c.car == null || c.finished))
            EndRace();
    }

    // finished cars by time first, then the others by distance driven
    private RaceCar[] Classification()
    {
        var list = new List<CarInfo>(m_cars.FindAll(c => c.car != null));
        list.Sort((a, b) =>
        {
            if (a.finished != b.finished) return a.finished ? -1 : 1;
            if (a.finished) return (a.finishTime - a.startTime).CompareTo(b.finishTime - b.startTime);
            return b.forward.CompareTo(a.forward);
        });
        return list.ConvertAll(c => c.car).ToArray();
    }

    private float CheckpointForward(Checkpoint cp)
    {
        var track = RaceTrack.instance;
        if (track == null || track.centerLine == null)
            return startLine != null ? Vector3.Dot(cp.center - startLine.center, startLine.transform.forward) : 0f;
        float d = cp.distance - GetStartLineDistance();
        if (track.isLoop && d < 0f)
            d += track.length;
        return d;
    }

    private float LapLength()
    {
        var track = RaceTrack.instance;
        if (track == null || track.centerLine == null)
            return StraightLength();
        return isLoop && track.isLoop ? track.length : GetTrackConfigurationLength(null);
    }

    private float StraightLength()
    {
        if (startLine == null || checkpoints.Count == 0 || checkpoints[checkpoints.Count - 1] == null)
            return 0f;
        return Vector3.Distance(startLine.center, checkpoints[checkpoints.Count - 1].center);
    }

    private CarInfo Find(RaceCar car)
    {
        if (car == null)
            return null;
        for (int i = 0; i < m_cars.Count; i++)
        {
            if (m_cars[i].car == car)
                return m_cars[i];
        }
        return null;
    }
}
