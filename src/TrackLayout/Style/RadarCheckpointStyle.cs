using System;
using UnityEngine;

namespace TrackLayout.Style
{
    // A checkpoint mark on the minimap, per checkpoint kind.
    [Serializable]
    public class RadarCheckpointStyle
    {
        public float size = 1f;
        public Color color = Color.white;
        public Texture texture;
    }
}
