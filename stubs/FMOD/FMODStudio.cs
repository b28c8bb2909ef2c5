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
        STOPPED,
        STARTING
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
            m_event.Stop();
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

        public bool isValid() { return m_parameter != null && !m_parameter.owner.released; }

        public RESULT setValue(float value)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            m_parameter.value = value;
            return RESULT.OK;
        }
    }

    public struct System
    {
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
    }

    // A mixer bus: pausing it pauses every event routed to it (in the stand-in every event goes through every bus).
    public struct Bus
    {
        internal StandInBus m_bus;

        internal Bus(StandInBus bus)
        {
            m_bus = bus;
        }

        public RESULT setPaused(bool paused)
        {
            if (m_bus == null) return RESULT.ERR_INVALID_HANDLE;
            RuntimeManager.SetBusPaused(m_bus, paused);
            return RESULT.OK;
        }
    }
}
