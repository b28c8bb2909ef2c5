using System;
using UnityEngine;

namespace TrackLayout.Style
{
    // A moving mark (car, ghost) on the minimap, per blip kind.
    [Serializable]
    public class RadarBlipStyle
    {
        public float size = 1f;
        public Color color = Color.white;
        public Texture texture;
    }
}
