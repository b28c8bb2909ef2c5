using System;
using UnityEngine;

namespace TrackLayout.Style
{
    // Look of a checkpoint gate on the track, per checkpoint kind (index in TrackStyle.checkpoints).
    [Serializable]
    public class CheckpointStyle
    {
        public Transform prefab;
        public Color color = Color.white;
    }
}
