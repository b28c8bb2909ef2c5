using System;

namespace TrackLayout.Data
{
    // A clipping zone of a layout: `length` metres from `distance` along the centre line, `width` metres wide,
    // placed across the road by `bias` (0 = at the left edge, 1 = at the right edge).
    [Serializable]
    public class ClipZoneData
    {
        // "Drift" (scored by the drift controller), or a ClipZoneType name for XDS spline zones
        public string type = "Drift";
        public float distance;
        public float length = 10f;
        public float width = 3f;
        public float bias = 0f;
        public float pointsFactor;
        // XDS sector the zone belongs to (-1 = none)
        public int sector = -1;
    }
}
