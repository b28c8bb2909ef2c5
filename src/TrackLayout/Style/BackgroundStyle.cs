using System;
using UnityEngine;

namespace TrackLayout.Style
{
    // Minimap background: fill colour and the margin around the track bounds (metres).
    [Serializable]
    public class BackgroundStyle
    {
        public Color color = Color.black;
        public float padding;
        public Texture texture;
    }
}
