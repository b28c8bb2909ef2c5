using System;
using UnityEngine;

namespace TrackLayout.Data
{
    // A marker of the track minimap (RadarStyle.blipStyles[type]).
    [Serializable]
    public class BlipData
    {
        public int type;
        public Vector3 position;
    }
}
