using System;
using UnityEngine;

namespace TrackLayout.Style
{
    // Look of a clipping zone on the track, per zone kind (index in TrackStyle.clipZoneStyles).
    [Serializable]
    public class ClipZoneStyle
    {
        public Color color = Color.white;
        public Material material;
    }
}
