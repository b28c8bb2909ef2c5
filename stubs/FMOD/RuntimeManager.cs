// Stand-in for FMOD for Unity (FMODUnity): the runtime manager, its stand-in bank of event paths and the registry of live events.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path) : base("FMOD Studio event not found '" + path + "'")
        {
        }
    }

    public static class RuntimeManager
    {
        // The "Master bank": event path -> length in seconds (0 = plays until stopped). Paths not listed fail
        // lookupID and CreateInstance, as events missing from the real banks do; tests may add entries.
        public static readonly Dictionary<string, float> standInBank = new Dictionary<string, float>();

        // Every instance created and not yet released, oldest first.
        public static readonly List<StandInEvent> standInEvents = new List<StandInEvent>();

        private static readonly Dictionary<string, StandInBus> s_buses = new Dictionary<string, StandInBus>();

        static RuntimeManager()
        {
            FillDefaultBank();
        }

        public static FMOD.Studio.System StudioSystem
        {
            get { return new FMOD.Studio.System(); }
        }

        public static EventInstance CreateInstance(string path)
        {
            float length;
            if (path == null || !standInBank.TryGetValue(path, out length))
                throw new EventNotFoundException(path);
            var e = new StandInEvent(path, length);
            standInEvents.Add(e);
            return new EventInstance(e);
        }

        public static Bus GetBus(string path)
        {
            string key = string.IsNullOrEmpty(path) ? "bus:/" : path;
            StandInBus bus;
            if (!s_buses.TryGetValue(key, out bus))
            {
                bus = new StandInBus();
                s_buses.Add(key, bus);
            }
            return new Bus(bus);
        }

        // ---- stand-in only ----

        // Live instances of one event path.
        public static List<StandInEvent> FindEvents(string path)
        {
            return standInEvents.FindAll(e => e.path == path);
        }

        public static bool anyBusPaused
        {
            get
            {
                foreach (var bus in s_buses.Values)
                {
                    if (bus.paused)
                        return true;
                }
                return false;
            }
        }

        // Forget every instance and bus state and restore the default bank (between tests).
        public static void StandInReset()
        {
            foreach (var e in standInEvents)
                e.released = true;
            standInEvents.Clear();
            s_buses.Clear();
            standInBank.Clear();
            FillDefaultBank();
        }

        public static Guid PathToGuid(string path)
        {
            using (var md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(path ?? "")));
        }

        internal static void Release(StandInEvent e)
        {
            e.released = true;
            standInEvents.Remove(e);
        }

        internal static void SetBusPaused(StandInBus bus, bool paused)
        {
            // bring every playing event's position up to now before the pause state changes
            foreach (var e in standInEvents)
                e.Advance();
            bus.paused = paused;
        }

        private static void FillDefaultBank()
        {
            // loops
            foreach (string path in new[]
            {
                "event:/GameEvents/Void",
                "event:/GameEvents/Cars/Default/Engine",
                "event:/GameEvents/Cars/Default/Exhaust",
                "event:/GameEvents/Cars/Default/RevLimiter",
                "event:/GameEvents/Cars/Default/Turbine",
                "event:/GameEvents/Crash/Slip",
                "event:/GameEvents/Surfaces/Asphalt/Roll",
                "event:/GameEvents/Surfaces/Asphalt/Skid",
                "event:/GameEvents/Surfaces/Grass/Roll",
                "event:/GameEvents/Surfaces/Grass/Skid",
                "event:/GameEvents/Surfaces/Sand/Roll",
                "event:/GameEvents/Surfaces/Sand/Skid"
            })
            {
                standInBank[path] = 0f;
            }

            // one-shots
            standInBank["event:/GameEvents/Cars/Default/Blow-off"] = 1.0f;
            standInBank["event:/GameEvents/Gearbox/Lever/Default"] = 0.4f;
            standInBank["event:/GameEvents/Gearbox/Sequential/Default"] = 0.3f;
            standInBank["event:/GameEvents/Back-fire/Default"] = 0.3f;
            standInBank["event:/GameEvents/RevLimit/Default"] = 0.3f;
            standInBank["event:/GameEvents/Crash/Impact"] = 1.0f;
        }
    }

    public class StandInBus
    {
        public bool paused;
    }

    public class StandInParameter
    {
        public readonly StandInEvent owner;
        public float value;

        internal StandInParameter(StandInEvent owner)
        {
            this.owner = owner;
        }
    }

    // What the sound engine knows of one event instance: its parameters, play state, position and 3D attributes.
    public class StandInEvent
    {
        public readonly string path;
        // seconds; 0 = plays until stopped
        public readonly float length;

        public ATTRIBUTES_3D attributes;
        public bool released { get; internal set; }

        public int startCount { get; private set; }
        // seconds played since the last start (does not advance while paused)
        public float position { get; private set; }

        private readonly Dictionary<string, StandInParameter> m_parameters = new Dictionary<string, StandInParameter>();
        private bool m_playing;
        private float m_lastClock;

        internal StandInEvent(string path, float length)
        {
            this.path = path;
            this.length = length;
        }

        public bool isPaused
        {
            get { return RuntimeManager.anyBusPaused; }
        }

        public bool isPlaying
        {
            get { return playbackState == PLAYBACK_STATE.PLAYING; }
        }

        public PLAYBACK_STATE playbackState
        {
            get
            {
                Advance();
                return m_playing ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;
            }
        }

        // The parameter's value (0 for one never set).
        public float GetParameter(string name)
        {
            StandInParameter p;
            return name != null && m_parameters.TryGetValue(name, out p) ? p.value : 0f;
        }

        internal StandInParameter Parameter(string name)
        {
            StandInParameter p;
            if (!m_parameters.TryGetValue(name, out p))
            {
                p = new StandInParameter(this);
                m_parameters.Add(name, p);
            }
            return p;
        }

        // start on a playing event restarts it from the beginning, as FMOD does
        internal void Start()
        {
            startCount++;
            m_playing = true;
            position = 0f;
            m_lastClock = Clock();
        }

        internal void Stop()
        {
            Advance();
            m_playing = false;
        }

        internal void Advance()
        {
            float now = Clock();
            if (m_playing && !isPaused)
            {
                position += Mathf.Max(0f, now - m_lastClock);
                if (length > 0f && position >= length)
                {
                    position = length;
                    m_playing = false;
                }
            }
            m_lastClock = now;
        }

        // Sound runs on the real clock: it does not stop when the game's time scale does.
        private static float Clock()
        {
            return Time.unscaledTime;
        }
    }
}
