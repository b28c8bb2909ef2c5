// Stand-in for Rewired (input library): the controller model — Controller, its buttons and axes, element identifiers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2,
        Custom = 20
    }

    public enum ControllerElementType
    {
        Axis = 0,
        Button = 1
    }

    public sealed class ControllerElementIdentifier
    {
        internal ControllerElementIdentifier(string name, ControllerElementType elementType)
        {
            this.name = name;
            this.elementType = elementType;
        }

        public string name { get; }
        public ControllerElementType elementType { get; }

        public override string ToString()
        {
            return name;
        }
    }

    // Element values are latched once per frame (see ReInput.Sync); every read sees the state of the current frame.
    public abstract class Controller
    {
        private readonly List<Button> m_buttons = new List<Button>();
        private readonly List<ControllerElementIdentifier> m_elementIdentifiers = new List<ControllerElementIdentifier>();
        private object m_extension;

        protected Controller(ControllerType type, int id, string name, string hardwareIdentifier)
        {
            this.type = type;
            this.id = id;
            this.name = name;
            hardwareName = name;
            this.hardwareIdentifier = hardwareIdentifier;
            Buttons = new ReadOnlyCollection<Button>(m_buttons);
            ElementIdentifiers = new ReadOnlyCollection<ControllerElementIdentifier>(m_elementIdentifiers);
        }

        public ControllerType type { get; }
        public int id { get; }
        public string name { get; }
        public string hardwareName { get; }
        public string hardwareIdentifier { get; }
        public string tag { get; set; }
        public bool enabled { get; set; } = true;
        public bool isConnected { get; internal set; }

        public IList<Button> Buttons { get; }
        public IList<ControllerElementIdentifier> ElementIdentifiers { get; }

        public bool GetAnyButton()
        {
            foreach (var b in m_buttons)
            {
                if (b.value)
                {
                    return true;
                }
            }
            return false;
        }

        public T GetExtension<T>() where T : class
        {
            return m_extension as T;
        }

        public override string ToString()
        {
            return name;
        }

        protected void SetExtension(object extension)
        {
            m_extension = extension;
        }

        protected int AddButton(string elementName)
        {
            var identifier = AddIdentifier(elementName, ControllerElementType.Button);
            m_buttons.Add(new Button(identifier, m_buttons.Count));
            return m_buttons.Count - 1;
        }

        internal ControllerElementIdentifier AddIdentifier(string elementName, ControllerElementType elementType)
        {
            var identifier = new ControllerElementIdentifier(elementName, elementType);
            m_elementIdentifiers.Add(identifier);
            return identifier;
        }

        internal int FindButtonIndex(string elementName)
        {
            return m_buttons.FindIndex(b => b.HasName(elementName));
        }

        // The device's own state for button `index` right now (keys, mouse buttons, values a test set).
        protected abstract bool ReadButton(int index);

        // Latches this frame's values; true when the controller produced input this frame (for "last active").
        internal virtual bool Refresh(float time)
        {
            bool active = false;
            for (int i = 0; i < m_buttons.Count; i++)
            {
                bool v = enabled && ReadButton(i);
                m_buttons[i].Latch(v, time);
                active |= m_buttons[i].justPressed;
            }
            return active;
        }

        internal void CollectPolling(List<ControllerPollingInfo> result, bool firstButtonOnly)
        {
            foreach (var b in m_buttons)
            {
                if (b.m_value && !b.m_valuePrev)
                {
                    result.Add(new ControllerPollingInfo(this, b.elementIdentifier, b.index));
                    if (firstButtonOnly)
                    {
                        return;
                    }
                }
            }
            if (!firstButtonOnly)
            {
                CollectAxisPolling(result);
            }
        }

        internal virtual void CollectAxisPolling(List<ControllerPollingInfo> result)
        {
        }

        public abstract class Element
        {
            internal Element(ControllerElementIdentifier identifier, int index)
            {
                elementIdentifier = identifier;
                this.index = index;
            }

            public ControllerElementIdentifier elementIdentifier { get; }
            public int index { get; }

            internal bool HasName(string elementName)
            {
                return string.Equals(elementIdentifier.name, elementName, StringComparison.OrdinalIgnoreCase);
            }

            internal float m_lastTimeValueChanged = -1f;

            // The frame time (ReInput.time.unscaledTime) of the frame in which the value last changed.
            public float lastTimeValueChanged
            {
                get
                {
                    ReInput.Sync();
                    return m_lastTimeValueChanged;
                }
            }
        }

        public sealed class Button : Element
        {
            internal bool m_value;
            internal bool m_valuePrev;

            internal Button(ControllerElementIdentifier identifier, int index)
                : base(identifier, index)
            {
            }

            public bool value
            {
                get
                {
                    ReInput.Sync();
                    return m_value;
                }
            }

            public bool justPressed => value && !m_valuePrev;

            internal void Latch(bool v, float time)
            {
                m_valuePrev = m_value;
                m_value = v;
                if (m_value != m_valuePrev)
                {
                    m_lastTimeValueChanged = time;
                }
            }
        }

        public sealed class Axis : Element
        {
            internal float m_value;
            internal float m_valuePrev;

            internal Axis(ControllerElementIdentifier identifier, int index)
                : base(identifier, index)
            {
            }

            public float value
            {
                get
                {
                    ReInput.Sync();
                    return m_value;
                }
            }

            internal void Latch(float v, float time)
            {
                m_valuePrev = m_value;
                m_value = v;
                if (m_value != m_valuePrev)
                {
                    m_lastTimeValueChanged = time;
                }
            }
        }
    }

    public abstract class ControllerWithAxes : Controller
    {
        // An axis counts as input activity once it moves this far from rest (for "last active controller").
        private const float ACTIVE_THRESHOLD = 0.1f;
        // An axis is polled as "down" when it crosses this magnitude in a frame.
        private const float POLL_THRESHOLD = 0.7f;

        private readonly List<Axis> m_axes = new List<Axis>();
        private readonly List<ControllerElementIdentifier> m_axisIdentifiers = new List<ControllerElementIdentifier>();

        protected ControllerWithAxes(ControllerType type, int id, string name, string hardwareIdentifier)
            : base(type, id, name, hardwareIdentifier)
        {
            Axes = new ReadOnlyCollection<Axis>(m_axes);
            AxisElementIdentifiers = new ReadOnlyCollection<ControllerElementIdentifier>(m_axisIdentifiers);
        }

        public IList<Axis> Axes { get; }
        public IList<ControllerElementIdentifier> AxisElementIdentifiers { get; }
        public int axisCount => m_axes.Count;

        public float GetAxis(int index)
        {
            return m_axes[index].value;
        }

        protected int AddAxis(string elementName)
        {
            var identifier = AddIdentifier(elementName, ControllerElementType.Axis);
            m_axisIdentifiers.Add(identifier);
            m_axes.Add(new Axis(identifier, m_axes.Count));
            return m_axes.Count - 1;
        }

        internal int FindAxisIndex(string elementName)
        {
            return m_axes.FindIndex(a => a.HasName(elementName));
        }

        protected abstract float ReadAxis(int index);

        internal override bool Refresh(float time)
        {
            bool active = base.Refresh(time);
            foreach (var a in m_axes)
            {
                float v = enabled ? ReadAxis(a.index) : 0f;
                a.Latch(v, time);
                if (a.m_value != a.m_valuePrev && Math.Abs(a.m_value) > ACTIVE_THRESHOLD)
                {
                    active = true;
                }
            }
            return active;
        }

        internal override void CollectAxisPolling(List<ControllerPollingInfo> result)
        {
            foreach (var a in m_axes)
            {
                if (Math.Abs(a.m_value) >= POLL_THRESHOLD && Math.Abs(a.m_valuePrev) < POLL_THRESHOLD)
                {
                    result.Add(new ControllerPollingInfo(this, a.elementIdentifier, a.index));
                }
            }
        }
    }
}
