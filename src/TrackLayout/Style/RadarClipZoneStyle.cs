using System;
using UnityEngine;

namespace TrackLayout.Style
{
    // A clipping zone polygon on the minimap, per zone kind.
    [Serializable]
    public class RadarClipZoneStyle
    {
        public Color color = Color.white;
        public GraphicLineStyle outline = new GraphicLineStyle();
    }
}
