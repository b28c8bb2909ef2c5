// Stand-in for FMOD Studio (FMOD.Studio, 1.x C# wrapper): event instances, their parameters, the studio system and buses.
using System;
using FMODUnity;

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING
    }

    // A handle to a stand-in event (copies share it, like FMOD handles).
    public struct EventInstance
    {
        internal StandInEvent m_event;

        internal EventInstance(StandInEvent e)
        {
            m_event = e;
        }

        public bool hasHandle() { return m_event != null; }

        public void clearHandle() { m_event = null; }

        public bool isValid() { return m_event != null && !m_event.released; }

        public RESULT start()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            m_event.Start();
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            m_event.Stop(mode);
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            if (!isValid())
            {
                state = PLAYBACK_STATE.STOPPED;
                return RESULT.ERR_INVALID_HANDLE;
            }
            state = m_event.playbackState;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            m_event.attributes = attributes;
            return RESULT.OK;
        }

        public RESULT get3DAttributes(out ATTRIBUTES_3D attributes)
        {
            attributes = isValid() ? m_event.attributes : default(ATTRIBUTES_3D);
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        // There is no bank description of an event's parameters: asking for one creates it (value 0).
        public RESULT getParameter(string name, out ParameterInstance instance)
        {
            if (!isValid() || string.IsNullOrEmpty(name))
            {
                instance = default(ParameterInstance);
                return isValid() ? RESULT.ERR_INVALID_PARAM : RESULT.ERR_INVALID_HANDLE;
            }
            instance = new ParameterInstance(m_event.Parameter(name));
            return RESULT.OK;
        }

        public RESULT setParameterValue(string name, float value)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            m_event.Parameter(name).value = value;
            return RESULT.OK;
        }

        public RESULT getParameterValue(string name, out float value, out float finalValue)
        {
            value = isValid() ? m_event.GetParameter(name) : 0f;
            finalValue = value;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setVolume(float volume)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            m_event.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume, out float finalVolume)
        {
            volume = isValid() ? m_event.volume : 0f;
            finalVolume = isValid() && !m_event.isPaused ? volume : 0f;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setPaused(bool paused)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            m_event.SetPaused(paused);
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            paused = isValid() && m_event.paused;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        // Released instances leave the stand-in registry once stopped (at once here: release stops nothing itself,
        // FMOD frees the instance when it has stopped).
        public RESULT release()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            RuntimeManager.Release(m_event);
            return RESULT.OK;
        }
    }

    public struct ParameterInstance
    {
        internal StandInParameter m_parameter;

        internal ParameterInstance(StandInParameter parameter)
        {
            m_parameter = parameter;
        }

        public bool hasHandle() { return m_parameter != null; }

        public void clearHandle() { m_parameter = null; }

        public bool isValid() { return m_parameter != null && !m_parameter.owner.released; }

        public RESULT setValue(float value)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            m_parameter.value = value;
            return RESULT.OK;
        }

        public RESULT getValue(out float value)
        {
            value = isValid() ? m_parameter.value : 0f;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    public struct System
    {
        public bool hasHandle() { return true; }

        public bool isValid() { return true; }

        // Looks the path up in the stand-in bank (RuntimeManager.standInBank).
        public RESULT lookupID(string path, out Guid id)
        {
            if (path != null && RuntimeManager.standInBank.ContainsKey(path))
            {
                id = RuntimeManager.PathToGuid(path);
                return RESULT.OK;
            }
            id = Guid.Empty;
            return RESULT.ERR_EVENT_NOTFOUND;
        }

        public RESULT update() { return RESULT.OK; }
    }

    // A mixer bus: pausing it pauses every event routed to it (in the stand-in every event goes through every bus).
    public struct Bus
    {
        internal StandInBus m_bus;

        internal Bus(StandInBus bus)
        {
            m_bus = bus;
        }

        public bool hasHandle() { return m_bus != null; }

        public bool isValid() { return m_bus != null; }

        public RESULT setPaused(bool paused)
        {
            if (m_bus == null) return RESULT.ERR_INVALID_HANDLE;
            RuntimeManager.SetBusPaused(m_bus, paused);
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            paused = m_bus != null && m_bus.paused;
            return m_bus != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setVolume(float volume)
        {
            if (m_bus == null) return RESULT.ERR_INVALID_HANDLE;
            m_bus.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume, out float finalVolume)
        {
            volume = m_bus != null ? m_bus.volume : 0f;
            finalVolume = volume;
            return m_bus != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT stopAllEvents(STOP_MODE mode)
        {
            if (m_bus == null) return RESULT.ERR_INVALID_HANDLE;
            RuntimeManager.StopAll(mode);
            return RESULT.OK;
        }
    }
}
