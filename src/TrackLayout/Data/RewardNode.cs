using System;

namespace TrackLayout.Data
{
    // A reward step of a track configuration: reaching `value` (XDS score or drift points) in `mode` pays coins and exp.
    [Serializable]
    public class RewardNode
    {
        public RaceMode mode;
        public float value;
        public int coinsReward;
        public int expReward;
    }
}
