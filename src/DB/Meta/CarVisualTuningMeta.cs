using UnityEngine;

namespace DB.Meta
{
    // A paint material or preset colour. `cost` is a percent of the car cost.
    public class CarVisualTuningMeta : BaseMeta
    {
        public string name = "";
        public int cost;
        public Color? color;
        public bool defaultLocked;
    }

    public class CarColorMeta : CarVisualTuningMeta
    {
    }

    public class WheelRimColorMeta : CarVisualTuningMeta
    {
    }

    public class WheelSpokeColorMeta : CarVisualTuningMeta
    {
    }

    public class GlassColorMeta : CarVisualTuningMeta
    {
    }

    public class SmokeColorMeta : CarVisualTuningMeta
    {
    }
}
