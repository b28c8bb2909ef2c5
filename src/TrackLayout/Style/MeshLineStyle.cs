using System;
using UnityEngine;

namespace TrackLayout.Style
{
    // A line laid on the track surface as a mesh strip (the perfect line).
    [Serializable]
    public class MeshLineStyle
    {
        public float width = 0.5f;
        public float heightOffset = 0.02f;
        public Material material;
    }
}
