using System.Collections.Generic;
using UnityEngine;

namespace VinylSystem
{
    // One decal of a livery: which vinyl (rawId), where it is projected on the car (car space point and projector
    // orientation, forward = projection direction), its size, mirroring, colours and which surfaces it covers.
    public class VinylLayer
    {
        public const int GroupBody = 0;
        public const int GroupGlass = 1;
        // all groups
        public const int AllGroupsMask = -1;

        public int rawId;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector2 scale = Vector2.one;
        public bool isHorizontalFlip;
        public bool isVerticalFlip;
        // mirrored onto the other side of the car as well
        public bool isSymmetry;
        // bit per surface group (body 1, glass 2), -1 = all
        public int groupMask = 1 << GroupBody;
        public Color[] colors = { Color.white };

        public bool IsGroupEnabled(int group)
        {
            return groupMask == AllGroupsMask || (groupMask & (1 << group)) != 0;
        }

        public VinylLayer Copy()
        {
            var copy = (VinylLayer)MemberwiseClone();
            copy.colors = colors != null ? (Color[])colors.Clone() : new Color[0];
            return copy;
        }

        // Copies of the layers (null entries left out).
        public static List<VinylLayer> CopyAll(IEnumerable<VinylLayer> layers)
        {
            var result = new List<VinylLayer>();
            if (layers == null)
            {
                return result;
            }
            foreach (VinylLayer layer in layers)
            {
                if (layer != null)
                {
                    result.Add(layer.Copy());
                }
            }
            return result;
        }
    }
}
