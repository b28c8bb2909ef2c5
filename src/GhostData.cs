using System;
using System.Collections.Generic;
using System.IO;
using SyncMultiplayer;
using UnityEngine;

// A recorded run: the car's pose and velocity at each physics step against race time, with the car and setup it was
// driven with. Runs kept for later (tandem ghosts) are files per track, mode and start point under
// persistentDataPath/Ghosts.
[Serializable]
public class GhostData
{
    [Serializable]
    public struct Frame
    {
        public float time;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 velocity;
    }

    private const string Folder = "Ghosts";

    public int trackId = -1;
    public int carId = -1;
    public int profileId = -1;
    public List<Frame> frames = new List<Frame>();

    public int count => frames.Count;
    public float startTime => frames.Count > 0 ? frames[0].time : 0f;
    public float endTime => frames.Count > 0 ? frames[frames.Count - 1].time : 0f;
    public float duration => endTime - startTime;

    public void Clear()
    {
        frames.Clear();
    }

    public void Add(float time, Vector3 position, Quaternion rotation, Vector3 velocity)
    {
        frames.Add(new Frame { time = time, position = position, rotation = rotation, velocity = velocity });
    }

    // The pose at a time, between the two frames around it (clamped to the run).
    public bool Sample(float time, out Vector3 position, out Quaternion rotation, out Vector3 velocity)
    {
        position = Vector3.zero;
        rotation = Quaternion.identity;
        velocity = Vector3.zero;
        if (frames.Count == 0)
            return false;

        int hi = FirstAtOrAfter(time);
        if (hi <= 0)
        {
            Frame f = frames[hi < 0 ? frames.Count - 1 : 0];
            position = f.position;
            rotation = f.rotation;
            velocity = f.velocity;
            return true;
        }

        Frame a = frames[hi - 1];
        Frame b = frames[hi];
        float t = b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f;
        position = Vector3.Lerp(a.position, b.position, t);
        rotation = Quaternion.Slerp(a.rotation, b.rotation, t);
        velocity = Vector3.Lerp(a.velocity, b.velocity, t);
        return true;
    }

    // index of the first frame at or after time, -1 when all are before it
    private int FirstAtOrAfter(float time)
    {
        int lo = 0;
        int hi = frames.Count;
        while (lo < hi)
        {
            int mid = (lo + hi) / 2;
            if (frames[mid].time < time)
                lo = mid + 1;
            else
                hi = mid;
        }
        return lo < frames.Count ? lo : -1;
    }

    public void Save(int track, SubroomMode mode, string pointName)
    {
        trackId = track;
        string path = FilePath(track, mode, pointName);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, JsonUtility.ToJson(this));
    }

    public bool Load(int track, SubroomMode mode, string pointName)
    {
        string path = FilePath(track, mode, pointName);
        if (!File.Exists(path))
            return false;
        try
        {
            JsonUtility.FromJsonOverwrite(File.ReadAllText(path), this);
        }
        catch (Exception e)
        {
            GameLog.Print(AlertLevel.Warning, "Ghost", "cannot read " + path + ": " + e.Message);
            Clear();
            return false;
        }
        return frames.Count > 0;
    }

    // Profile reset: every kept run goes.
    public static void DeleteAllGhostData()
    {
        string folder = Path.Combine(Application.persistentDataPath, Folder);
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
    }

    private static string FilePath(int track, SubroomMode mode, string pointName)
    {
        string point = string.IsNullOrEmpty(pointName) ? "start" : pointName;
        foreach (char c in Path.GetInvalidFileNameChars())
            point = point.Replace(c, '_');
        return Path.Combine(Application.persistentDataPath, Folder, track + "_" + mode + "_" + point + ".json");
    }
}
