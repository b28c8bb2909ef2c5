using System;
using UnityEngine;

namespace TrackLayout.Style
{
    // A line drawn on the minimap (road outline, perfect line).
    [Serializable]
    public class GraphicLineStyle
    {
        public float width = 1f;
        public Color color = Color.white;
    }
}
