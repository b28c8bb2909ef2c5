using System.Collections.Generic;

namespace GameInput
{
    // Controller elements that devices print under different names (an Xbox pad's "A" is a DualShock's "Cross").
    // A bind of such an element matches the element under either name, and shows the first name.
    public class ActionElementResources
    {
        private static readonly string[,] s_aliases =
        {
            { "A", "Cross" },
            { "B", "Circle" },
            { "X", "Square" },
            { "Y", "Triangle" },
            { "Left Shoulder", "L1" },
            { "Right Shoulder", "R1" },
            { "Left Trigger", "L2" },
            { "Right Trigger", "R2" },
            { "Back", "Share" },
            { "Start", "Options" },
            { "Left Stick Button", "L3" },
            { "Right Stick Button", "R3" },
            { "ESC", "Escape" },
            { "Return", "Enter" }
        };

        private static ActionElementResources s_instance;

        private readonly List<ElementActionResource> m_elements = new List<ElementActionResource>();

        public static ActionElementResources instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new ActionElementResources();
                }
                return s_instance;
            }
        }

        private ActionElementResources()
        {
            for (int i = 0; i < s_aliases.GetLength(0); i++)
            {
                m_elements.Add(new ElementActionResource(s_aliases[i, 0], s_aliases[i, 1]));
            }
        }

        // The resource for an element name (either spelling), or null when the element has one name only.
        public ElementActionResource FindElement(string elementName)
        {
            if (string.IsNullOrEmpty(elementName))
            {
                return null;
            }
            return m_elements.Find((e) => { return e.IsBinding(elementName); });
        }

        public class ElementActionResource
        {
            public ElementActionResource(string nameBinding, string altNameBinding)
            {
                NameBinding = nameBinding;
                AltNameBinding = altNameBinding;
            }

            public string NameBinding { get; }
            public string AltNameBinding { get; }

            public bool IsBinding(string elementName)
            {
                return InputManager.CompareControlElementName(elementName, NameBinding)
                    || InputManager.CompareControlElementName(elementName, AltNameBinding);
            }
        }
    }
}
