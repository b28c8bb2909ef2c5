/*
 * Spawns clip points, flags, arrow walls and billboards across a track between a left and a right
 * border point, parenting each new object to a shared target transform. Setup stores the style,
 * target, borders, inset distances and a base rotation in static fields, and every Place method
 * reads them, so Setup has to run before any placement. Each Setup call replaces the values used
 * by all later calls. The current mode is not part of Setup and must be assigned separately before
 * PlaceClipPoint(float) or PlaceFlagSingle.
 */
using UnityEngine;
using PelvaLix.Gameplay.ClippingZone;
using TrackLayout.Style;

namespace TrackLayout.Builders
{
    public static class FlagPlacer
    {
        /// <summary>
        /// Projection values sit exactly on a border point; Left and Right sit leftDistance or
        /// rightDistance inward from their own border, along the line from left border to right
        /// border.
        /// </summary>
        public enum PlaceMode
        {
            LeftProjection,
            Left,
            Right,
            RightProjection,
        }

        public static Transform target;
        public static Quaternion rotation;
        public static Vector3 leftBorder;
        public static float leftDistance;
        public static Vector3 rightBorder;
        public static float rightDistance;

        public static TrackStyle style;
        /// <summary>
        /// Untouched by Setup, so it stays LeftProjection, the first enum value, until a caller
        /// assigns it.
        /// </summary>
        public static PlaceMode mode;

        public static void Setup(TrackStyle style, Transform target, Vector3 direction, Vector3 leftBorder, float leftDistance, float rightDistance, Vector3 rightBorder)
        {
            FlagPlacer.target = target;
            FlagPlacer.style = style;
            FlagPlacer.leftBorder = leftBorder;
            FlagPlacer.rightBorder = rightBorder;
            FlagPlacer.leftDistance = leftDistance;
            FlagPlacer.rightDistance = rightDistance;

            // The look rotation along the given direction, turned a further 90 degrees about the
            // up axis; every placement starts from this and adds its own turn per side.
            rotation = Quaternion.LookRotation(direction, Vector3.up) * Quaternion.Euler(0, 90, 0);
        }

        public static void PlaceClipPoint(float scaleX)
        {
            PlaceClipPoint(mode, style.ClipPoint, scaleX);
        }

        public static void PlaceFlagSingle()
        {
            PlaceLeg(mode, style.ClipzoneFlag);
        }

        public static void PlaceFlagDouble()
        {
            // Always places a pair, choosing both border points or both inset points by the group
            // the current mode falls in; for example, mode Right yields flags at Left and Right.
            switch (mode)
            {
                case PlaceMode.LeftProjection:
                case PlaceMode.RightProjection:
                    PlaceLeg(PlaceMode.LeftProjection, style.ClipzoneFlag);
                    PlaceLeg(PlaceMode.RightProjection, style.ClipzoneFlag);
                    break;
                case PlaceMode.Left:
                case PlaceMode.Right:
                    PlaceLeg(PlaceMode.Left, style.ClipzoneFlag);
                    PlaceLeg(PlaceMode.Right, style.ClipzoneFlag);
                    break;
            }
        }

        public static void PlaceArrowWall()
        {
            // Runs from the left border toward the right, so adding it moves inward from the left
            // and subtracting it moves inward from the right.
            var direction = (rightBorder - leftBorder).normalized;

            var t1 = Object.Instantiate(style.ClipzoneArrows, target, false);
            // Centred halfway along the left inset span, 2 units up; with leftDistance 4 the panel
            // centre is 2 units from leftBorder and its x scale is 4, filling the span exactly.
            t1.position = leftBorder + 0.5f * direction * leftDistance + 2 * Vector3.up;
            t1.localScale = new Vector3(leftDistance, 2, 1);
            // Turned 180 degrees relative to the right panel, so the two arrow walls face opposite
            // ways.
            t1.localRotation = rotation * Quaternion.Euler(0, 180, 0);

            var r1 = t1.GetComponentInChildren<MeshRenderer>();
            // Tiling is skipped when the prefab has no MeshRenderer among its children.
            if (r1)
            {
                // One texture repeat per 2 units of length: leftDistance 4 gives a tiling of 2.
                r1.material.mainTextureScale = new Vector2(0.5f * leftDistance, 1);
            }

            var t2 = Object.Instantiate(style.ClipzoneArrows, target, false);
            t2.position = rightBorder - 0.5f * direction * rightDistance + 2 * Vector3.up;
            t2.localScale = new Vector3(rightDistance, 2, 1);
            t2.localRotation = rotation;

            var r2 = t2.GetComponentInChildren<MeshRenderer>();
            if (r2)
            {
                r2.material.mainTextureScale = new Vector2(0.5f * rightDistance, 1);
            }
        }

        public static void PlaceBillboard()
        {
            // The full distance between the two borders, with no inset subtracted.
            var width = (leftBorder - rightBorder).magnitude;

            var t0 = Object.Instantiate(style.ClipzoneBillboardBody, target, false);
            // Centred midway between the borders, 8 units up.
            t0.position = 0.5f * (leftBorder + rightBorder) + 8 * Vector3.up;
            t0.localScale = new Vector3(width, 2, 1);
            t0.localRotation = rotation;

            var r0 = t0.GetComponentInChildren<MeshRenderer>();
            if (r0)
            {
                // One tile per roughly 6 units, rounded, with at least one: width 20 gives
                // round(3.33) = 3, and width 2 rounds to 0 and is raised to 1.
                r0.material.mainTextureScale = new Vector2(Mathf.Max(1, Mathf.Round(width / 6)), 1);
            }

            // Legs stand on the two border points under the ends of the full-width body.
            PlaceLeg(PlaceMode.LeftProjection, style.ClipzoneBillboardLeg);
            PlaceLeg(PlaceMode.RightProjection, style.ClipzoneBillboardLeg);
        }

        public static void PlaceBillboardMini()
        {
            var direction = (rightBorder - leftBorder).normalized;
            // The span between the two inset points; borders 20 apart with distances 3 and 5 give
            // width 12, and the body centre lies 3 + 6 = 9 units from leftBorder.
            var width = (leftBorder - rightBorder).magnitude - leftDistance - rightDistance;

            var t0 = Object.Instantiate(style.ClipzoneBillboardBody, target, false);
            t0.position = leftBorder + direction * (leftDistance + 0.5f * width) + 8 * Vector3.up;
            t0.localScale = new Vector3(width, 2, 1);
            t0.localRotation = rotation;

            var r0 = t0.GetComponentInChildren<MeshRenderer>();
            if (r0)
            {
                r0.material.mainTextureScale = new Vector2(Mathf.Max(1, Mathf.Round(width / 6)), 1);
            }

            // Ropes fill each inset span at the body's height, half as tall, linking the narrower
            // body to the legs on the borders.
            var t1 = Object.Instantiate(style.ClipzoneBillboardRope, target, false);
            t1.position = leftBorder + 0.5f * direction * leftDistance + 8 * Vector3.up;
            t1.localScale = new Vector3(leftDistance, 0.5f, 1);
            t1.localRotation = rotation;

            var r1 = t1.GetComponentInChildren<MeshRenderer>();
            if (r1)
            {
                // Rope tiling uses the body width, not the rope length, so both ropes get the
                // body's tile count.
                r1.material.mainTextureScale = new Vector2(Mathf.Max(1, Mathf.Round(width / 6)), 1);
            }

            var t2 = Object.Instantiate(style.ClipzoneBillboardRope, target, false);
            t2.position = rightBorder - 0.5f * direction * rightDistance + 8 * Vector3.up;
            t2.localScale = new Vector3(rightDistance, 0.5f, 1);
            t2.localRotation = rotation;

            var r2 = t2.GetComponentInChildren<MeshRenderer>();
            if (r2)
            {
                r2.material.mainTextureScale = new Vector2(Mathf.Max(1, Mathf.Round(width / 6)), 1);
            }

            PlaceLeg(PlaceMode.LeftProjection, style.ClipzoneBillboardLeg);
            PlaceLeg(PlaceMode.RightProjection, style.ClipzoneBillboardLeg);
        }

        /// <summary>
        /// Chooses the location from the mode, then yaws the base rotation by +90 degrees on the
        /// left side and -90 on the right, so legs on opposite sides mirror each other.
        /// </summary>
        private static void PlaceLeg(PlaceMode mode, Transform prefab)
        {
            var direction = (rightBorder - leftBorder).normalized;
            var rotation = FlagPlacer.rotation;

            Vector3 location = Vector3.zero;
            switch (mode)
            {
                case PlaceMode.LeftProjection:
                    location = leftBorder;
                    rotation *= Quaternion.Euler(0, 90, 0);
                    break;
                case PlaceMode.Left:
                    location = leftBorder + direction * leftDistance;
                    rotation *= Quaternion.Euler(0, 90, 0);
                    break;
                case PlaceMode.Right:
                    location = rightBorder - direction * rightDistance;
                    rotation *= Quaternion.Euler(0, -90, 0);
                    break;
                case PlaceMode.RightProjection:
                    location = rightBorder;
                    rotation *= Quaternion.Euler(0, -90, 0);
                    break;
            }

            // Instantiated under target without keeping world position; the world position and a
            // rotation relative to target are then set.
            var t = Object.Instantiate(prefab, target, false);
            t.position = location;
            t.localRotation = rotation;
        }

        /// <summary>
        /// Uses the same locations as PlaceLeg, but the right side turns 180 degrees instead of 90,
        /// so left and right clip points face opposite ways.
        /// </summary>
        private static void PlaceClipPoint(PlaceMode mode, Transform prefab, float scaleX)
        {
            var direction = (rightBorder - leftBorder).normalized;
            var rotation = FlagPlacer.rotation;

            Vector3 location = Vector3.zero;
            switch (mode)
            {
                case PlaceMode.LeftProjection:
                    location = leftBorder;
                    break;
                case PlaceMode.Left:
                    location = leftBorder + direction * leftDistance;
                    break;
                case PlaceMode.Right:
                    location = rightBorder - direction * rightDistance;
                    rotation *= Quaternion.Euler(0, 180, 0);
                    break;
                case PlaceMode.RightProjection:
                    location = rightBorder;
                    rotation *= Quaternion.Euler(0, 180, 0);
                    break;
            }

            // This overload takes a world position and rotation; a prefab without a ClippingPoint
            // yields null, and nothing more is done.
            var point = Object.Instantiate(prefab, location, rotation, target).GetComponent<ClippingPoint>();
            if (point)
            {
                // Only the x scale varies; it is set before Init is called.
                point.SetLocalScale(new Vector3(scaleX, 1, 1));
                point.Init();
            }
        }
    }
}
