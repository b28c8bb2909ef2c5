using System.Collections.Generic;
using SplineLogic;
using TrackLayout.Data;
using TrackLayout.Style;
using UnityEngine;
using Utils.MeshGen.Spline;

namespace TrackLayout.Builders
{
    // Dresses a drift clipping zone of the built track with the track style's props (FlagPlacer) and paints its outline
    // (BuilderUtils.SampleClipZone): at the entry a banner over the zone and arrow walls closing the road beside it,
    // flags at both sides of the zone at its entry and exit.
    public static class ClipZoneDecorator
    {
        private const string STYLE = "TrackLayout/trackStyle";
        private const string PROPS = "TrackLayout/";

        public static TrackStyle LoadStyle()
        {
            TrackStyle style = Resources.Load<TrackStyle>(STYLE);
            if (style == null)
                return null;
            // the style asset's prop prefabs
            if (style.ClipzoneFlag == null)
                style.ClipzoneFlag = Resources.Load<Transform>(PROPS + "ClipzoneFlag");
            if (style.ClipzoneBillboardLeg == null)
                style.ClipzoneBillboardLeg = Resources.Load<Transform>(PROPS + "ClipzoneBillboardLeg");
            if (style.ClipzoneArrows == null)
                style.ClipzoneArrows = TexturedProp("ClipzoneArrows");
            if (style.ClipzoneBillboardBody == null)
                style.ClipzoneBillboardBody = TexturedProp("ClipzoneBillboardBody");
            if (style.ClipzoneBillboardRope == null)
                style.ClipzoneBillboardRope = TexturedProp("ClipzoneBillboardRope");
            return style;
        }

        // The road edges: the centre line moved half the road width to each side.
        public static void MakeEdges(PolylineSpline center, float roadWidth, out ISpline left, out ISpline right)
        {
            IList<Vector3> points = center.points;
            // a closed line repeats its first point at the end; the edges close themselves the same way
            int count = center.isClosed ? points.Count - 1 : points.Count;
            var leftPoints = new List<Vector3>(count);
            var rightPoints = new List<Vector3>(count);
            for (int i = 0; i < count; i++)
            {
                Vector3 prev = i > 0 ? points[i - 1] : center.isClosed ? points[count - 1] : points[i];
                Vector3 next = i + 1 < count ? points[i + 1] : center.isClosed ? points[0] : points[i];
                Vector3 dir = next - prev;
                dir.y = 0f;
                dir = dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector3.forward;
                Vector3 side = new Vector3(dir.z, 0f, -dir.x) * (roadWidth * 0.5f);
                leftPoints.Add(points[i] - side);
                rightPoints.Add(points[i] + side);
            }
            left = new PolylineSpline(leftPoints, center.isClosed);
            right = new PolylineSpline(rightPoints, center.isClosed);
        }

        // `zone` on the built line: its distance and bias already in race direction.
        public static void Decorate(TrackStyle style, Transform zoneObject, ISpline center, ISpline left, ISpline right, ClipZoneData zone)
        {
            if (style == null || !style.useClipZones)
                return;

            var props = new GameObject(zoneObject.name + "_Props").transform;
            props.SetParent(zoneObject.parent, false);

            bool narrower = Gate(style, props, center, left, right, zone, zone.distance);
            if (narrower)
            {
                FlagPlacer.PlaceArrowWall();
                FlagPlacer.PlaceBillboardMini();
            }
            else
            {
                FlagPlacer.PlaceBillboard();
            }
            FlagPlacer.PlaceFlagDouble();
            Gate(style, props, center, left, right, zone, zone.distance + zone.length);
            FlagPlacer.PlaceFlagDouble();

            var outline = new GameObject("Outline").AddComponent<MeshGenSpline>();
            outline.transform.SetParent(props, false);
            outline.width = 0.2f;
            outline.path = new List<Vector3>(BuilderUtils.SampleClipZone(center, left, right, zone, style.step));
            if (outline.path.Count > 0)
                outline.path.Add(outline.path[0]);
            outline.Extrude();
        }

        // Sets FlagPlacer up across the road at `distance`, flags at the zone's sides; true when the zone leaves road beside it.
        private static bool Gate(TrackStyle style, Transform props, ISpline center, ISpline left, ISpline right, ClipZoneData zone, float distance)
        {
            center.SamplePoint(distance, out Vector3 point, out Vector3 direction);
            left.ProjectPoint(point, out Vector3 roadLeft, out float _);
            right.ProjectPoint(point, out Vector3 roadRight, out float _);
            BuilderUtils.GetLeftRightPoints(center, left, right, zone, distance, out Vector3 zoneLeft, out Vector3 zoneRight);

            float leftDistance = (zoneLeft - roadLeft).magnitude;
            float rightDistance = (roadRight - zoneRight).magnitude;
            direction.y = 0f;
            FlagPlacer.Setup(style, props, direction.sqrMagnitude > 1e-6f ? direction.normalized : Vector3.forward,
                roadLeft, leftDistance, rightDistance, roadRight);
            FlagPlacer.mode = FlagPlacer.PlaceMode.Left;
            return leftDistance + rightDistance > 0.1f;
        }

        // A prop whose texture tiles with its size (a renderer with its own material).
        private static Transform TexturedProp(string name)
        {
            MeshRenderer renderer = Resources.Load<MeshRenderer>(PROPS + name);
            if (renderer.sharedMaterial == null)
                renderer.sharedMaterial = Resources.Load<Material>(PROPS + name);
            return renderer.transform;
        }
    }
}
