/*
 * Holds one color as a bindable list item; the color property reads and writes its ColorProperty,
 * set first by the constructor.
 */
using UnityEngine;

public class VinylColorListElementData : Binding.BaseListElementData
{
        readonly private Binding.ColorProperty m_color = new Binding.ColorProperty();
        public Color color
        {
                get => m_color.value;
                set => m_color.value = value;
        }

        public VinylColorListElementData (Color color)
        {
                m_color.value = color;
        }
}
