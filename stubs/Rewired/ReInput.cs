// Stand-in for Rewired (input library): ReInput — the connected controllers, last active controller, polling, time and
// connection events. Element values are latched once per engine frame (at the first read in that frame), so Update and
// FixedUpdate of one frame see the same state and "down" edges last exactly one frame.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Rewired
{
    public delegate void ActiveControllerChangedDelegate(Controller controller);

    public static class ReInput
    {
        private static int s_lastFrame = -1;
        private static float s_syncTime;

        public static bool isReady => true;
        public static ControllerHelper controllers { get; } = new ControllerHelper();
        public static TimeHelper time { get; } = new TimeHelper();

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        // Stand-in test API: disconnects every joystick (raising the events), then forgets all subscribers and the
        // last active controller, so the next test starts with only the keyboard and the mouse.
        public static void ResetStandIn()
        {
            foreach (var j in new List<Joystick>(controllers.m_joysticks))
            {
                try
                {
                    controllers.DisconnectJoystick(j);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("ReInput.ResetStandIn: disconnect handler failed: " + e.Message);
                }
            }
            ControllerConnectedEvent = null;
            ControllerPreDisconnectEvent = null;
            ControllerDisconnectedEvent = null;
            controllers.ResetState();
            s_lastFrame = -1;
        }

        // Latches the device state once per frame.
        internal static void Sync()
        {
            int frame = Time.frameCount;
            if (frame == s_lastFrame)
            {
                return;
            }
            s_lastFrame = frame;
            s_syncTime = Time.unscaledTime;
            controllers.Refresh(s_syncTime);
        }

        internal static void RaiseConnected(Controller c)
        {
            ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(c));
        }

        internal static void RaisePreDisconnect(Controller c)
        {
            ControllerPreDisconnectEvent?.Invoke(new ControllerStatusChangedEventArgs(c));
        }

        internal static void RaiseDisconnected(Controller c)
        {
            ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(c));
        }

        public sealed class TimeHelper
        {
            internal TimeHelper()
            {
            }

            // The unscaled time of the current input frame (element lastTimeValueChanged values compare equal to it).
            public float unscaledTime
            {
                get
                {
                    Sync();
                    return s_syncTime;
                }
            }
        }

        public sealed class ControllerHelper
        {
            private readonly List<Controller> m_controllers = new List<Controller>();
            internal readonly List<Joystick> m_joysticks = new List<Joystick>();
            private readonly Dictionary<ControllerType, Controller> m_lastActiveByType = new Dictionary<ControllerType, Controller>();
            private Controller m_lastActive;
            private ActiveControllerChangedDelegate m_lastActiveChanged;
            private int m_nextJoystickId;

            internal ControllerHelper()
            {
                Keyboard = new Keyboard { isConnected = true };
                Mouse = new Mouse { isConnected = true };
                m_controllers.Add(Keyboard);
                m_controllers.Add(Mouse);
                Controllers = new ReadOnlyCollection<Controller>(m_controllers);
                Joysticks = new ReadOnlyCollection<Joystick>(m_joysticks);
                polling = new PollingHelper(this);
                m_lastActive = Keyboard;
            }

            public Keyboard Keyboard { get; }
            public Mouse Mouse { get; }
            public IList<Controller> Controllers { get; }
            public IList<Joystick> Joysticks { get; }
            public PollingHelper polling { get; }

            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                foreach (var c in m_controllers)
                {
                    if (c.type == controllerType && c.id == controllerId)
                    {
                        return c;
                    }
                }
                return null;
            }

            // The controller that gave input last; the keyboard until anything else does.
            public Controller GetLastActiveController()
            {
                Sync();
                return m_lastActive;
            }

            public T GetLastActiveController<T>() where T : Controller
            {
                Sync();
                if (m_lastActive is T last)
                {
                    return last;
                }
                Controller c;
                foreach (var type in new[] { ControllerType.Joystick, ControllerType.Keyboard, ControllerType.Mouse, ControllerType.Custom })
                {
                    if (m_lastActiveByType.TryGetValue(type, out c) && c is T typed)
                    {
                        return typed;
                    }
                }
                return null;
            }

            public ControllerType GetLastActiveControllerType()
            {
                return GetLastActiveController().type;
            }

            public void AddLastActiveControllerChangedDelegate(ActiveControllerChangedDelegate callback)
            {
                m_lastActiveChanged -= callback;
                m_lastActiveChanged += callback;
            }

            // Stand-in test API: plugs in a joystick (ControllerConnectedEvent is raised). A wheel gets a
            // force-feedback channel unless told otherwise.
            public Joystick ConnectJoystick(string name, JoystickKind kind)
            {
                return ConnectJoystick(name, kind, kind == JoystickKind.Wheel);
            }

            public Joystick ConnectJoystick(string name, JoystickKind kind, bool supportsForceFeedback)
            {
                var joystick = new Joystick(m_nextJoystickId++, name, kind, supportsForceFeedback) { isConnected = true };
                m_joysticks.Add(joystick);
                m_controllers.Add(joystick);
                RaiseConnected(joystick);
                return joystick;
            }

            // Stand-in test API: unplugs a joystick (pre-disconnect and disconnected events are raised).
            public void DisconnectJoystick(Joystick joystick)
            {
                if (joystick == null || !m_joysticks.Contains(joystick))
                {
                    return;
                }
                RaisePreDisconnect(joystick);
                m_joysticks.Remove(joystick);
                m_controllers.Remove(joystick);
                joystick.isConnected = false;
                joystick.StopVibration();
                if (m_lastActive == joystick)
                {
                    m_lastActive = Keyboard;
                }
                if (m_lastActiveByType.TryGetValue(ControllerType.Joystick, out var lastJoystick) && lastJoystick == joystick)
                {
                    m_lastActiveByType.Remove(ControllerType.Joystick);
                }
                RaiseDisconnected(joystick);
            }

            internal void ResetState()
            {
                m_lastActiveChanged = null;
                m_lastActiveByType.Clear();
                m_lastActive = Keyboard;
                Keyboard.enabled = true;
                Mouse.enabled = true;
                Mouse.ResetPosition();
            }

            internal void Refresh(float time)
            {
                Controller active = null;
                foreach (var c in m_controllers)
                {
                    if (c.Refresh(time))
                    {
                        active = c;
                        m_lastActiveByType[c.type] = c;
                    }
                }
                if (active != null && active != m_lastActive)
                {
                    m_lastActive = active;
                    m_lastActiveChanged?.Invoke(active);
                }
            }

            public sealed class PollingHelper
            {
                private readonly ControllerHelper m_owner;

                internal PollingHelper(ControllerHelper owner)
                {
                    m_owner = owner;
                }

                // Every button pressed this frame and every axis pushed past the threshold this frame, on every controller.
                public IEnumerable<ControllerPollingInfo> PollAllControllersForAllElementsDown()
                {
                    Sync();
                    var result = new List<ControllerPollingInfo>();
                    foreach (var c in m_owner.m_controllers)
                    {
                        if (c.enabled)
                        {
                            c.CollectPolling(result, false);
                        }
                    }
                    return result;
                }

                // The first button of that controller pressed this frame; `success` is false when there is none.
                public ControllerPollingInfo PollControllerForFirstButtonDown(ControllerType controllerType, int controllerId)
                {
                    Sync();
                    var c = m_owner.GetController(controllerType, controllerId);
                    if (c == null || !c.enabled)
                    {
                        return default(ControllerPollingInfo);
                    }
                    var result = new List<ControllerPollingInfo>();
                    c.CollectPolling(result, true);
                    return result.Count > 0 ? result[0] : default(ControllerPollingInfo);
                }
            }
        }
    }
}
