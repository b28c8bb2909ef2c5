using System.Collections.Generic;
using CarX.StaffScripts;
using PelvaLix.Gameplay.ClippingZone;
using PelvaLix.XDSPoints;
using SplineLogic;
using TrackLayout.Data;
using UnityEngine;

namespace TrackLayout.Behaviours
{
    // XDS sectors of the built track (gate points in world space).
    public class LegacyTrackContainer
    {
        public List<XDSSector> sectors = new List<XDSSector>();
    }

    // Holds the current track layout (a layout file's data) and builds a track scene's objects from it: the road
    // (RaceTrack), start line, checkpoints with the CheckpointManager, clipping zones and points, pumpkins, XDS
    // sectors and the spawn pose. A persistent service: the garage previews layouts with it too.
    public class TrackLayoutController : MonoBehaviour
    {
        public const string LayoutsFolder = "Tracks/";
        public const string ReversedConfiguration = "Reversed";

        private static TrackLayoutController s_instance;

        private TrackLayoutData m_data = new TrackLayoutData();
        private TrackLayoutData m_source;
        private Transform m_previewNode;
        private GameObject m_preview;
        private PolylineSpline m_line;
        private bool m_reversed;
        // the track style's props and the road edges they stand on (clip zone dressing)
        private TrackLayout.Style.TrackStyle m_style;
        private ISpline m_roadLeft;
        private ISpline m_roadRight;

        public static TrackLayoutController instance
        {
            get
            {
                if (s_instance == null)
                {
                    var go = new GameObject("TrackLayoutController");
                    DontDestroyOnLoad(go);
                    s_instance = go.AddComponent<TrackLayoutController>();
                }
                return s_instance;
            }
        }

        public LegacyTrackContainer legacyTrackContainer { get; private set; }

        // the layout as it was given to SetDataRAW
        public TrackLayoutData sourceData => m_source;

        // the spline of the built configuration (null before Build)
        public ISpline centerLine => m_line;

        public TrackLayoutData GetData()
        {
            return m_data;
        }

        // The layout file of a track scene (Resources/Tracks/<scene>.json), null when there is none.
        public static TrackLayoutData LoadLayoutFile(string scene)
        {
            if (string.IsNullOrEmpty(scene))
                return null;
            var asset = Resources.Load<TextAsset>(LayoutsFolder + scene);
            return asset != null ? ParseLayout(asset.text) : null;
        }

        public static TrackLayoutData ParseLayout(string json)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            try
            {
                return JsonUtility.FromJson<TrackLayoutData>(json);
            }
            catch (System.Exception e)
            {
                GameLog.Print(AlertLevel.Error, "TrackLayout", "bad layout data: " + e.Message);
                return null;
            }
        }

        private void Awake()
        {
            if (s_instance == null)
                s_instance = this;
        }

        private void OnDestroy()
        {
            if (s_instance == this)
                s_instance = null;
        }

        // Makes a layout the current one (a copy: building sorts and fills it).
        // The layout already built given again (the loading screen's preview) keeps the built line.
        public void SetDataRAW(TrackLayoutData data, bool autoDrawing = false)
        {
            bool rebuilt = data != m_source || data == null;
            m_source = data;
            m_data = data != null ? ParseLayout(JsonUtility.ToJson(data)) : null;
            m_data = m_data ?? new TrackLayoutData();
            Normalize(m_data);
            if (rebuilt)
                m_line = null;
            if (autoDrawing && m_previewNode != null)
                DrawPreview();
        }

        // Shows the layout's preview under a UI node (the track picture of the selector / loading screen).
        public void BindPreview(Transform node)
        {
            m_previewNode = node;
            DrawPreview();
        }

        private void DrawPreview()
        {
            if (m_preview != null)
                Destroy(m_preview);
            if (m_previewNode == null)
                return;
            m_preview = new GameObject("TrackLayoutPreview " + m_data.name);
            m_preview.transform.SetParent(m_previewNode, false);
        }

        // Builds the objects of the current layout in the loaded scene (configuration "Default" or "Reversed").
        // Spline clipping zones (XDS judging) are built only for XDS races.
        public CheckpointManager Build(string configuration, RaceMode mode)
        {
            var data = m_data;
            m_reversed = configuration == ReversedConfiguration;
            m_line = MakeLine(data, m_reversed);

            var root = new GameObject("Track " + data.name);
            var track = root.AddComponent<RaceTrack>();
            track.centerLine = m_line;
            track.width = data.width;

            var manager = root.AddComponent<CheckpointManager>();
            manager.isLoop = m_line.isClosed;
            manager.lapsCount = Mathf.Max(1, data.laps);

            manager.startLine = MakeGate<StartLine>(root.transform, "StartLine", Map(data.startDistance), data.width + 4f);

            var checkpoints = new List<CheckpointData>(data.checkpoints);
            checkpoints.Sort((a, b) => MapForward(a.distance).CompareTo(MapForward(b.distance)));
            for (int i = 0; i < checkpoints.Count; i++)
            {
                var cpData = checkpoints[i];
                var cp = MakeGate<Checkpoint>(root.transform, "Checkpoint_" + i, Map(cpData.distance), cpData.width > 0f ? cpData.width : data.width + 4f);
                cp.zone = cpData.zone;
                cp.spline = m_line;
                cp.penaltyTime = cpData.penaltyTime;
                cp.isBlankXDS = cpData.isBlank;
                cp.weightXDS = cpData.weight;
                cp.sideChangeFactorXDS = cpData.sideChangeFactor;
                cp.minSpeedXDS = cpData.minSpeed;
                manager.checkpoints.Add(cp);
            }

            m_style = TrackLayout.Builders.ClipZoneDecorator.LoadStyle();
            TrackLayout.Builders.ClipZoneDecorator.MakeEdges(m_line, data.width, out m_roadLeft, out m_roadRight);
            for (int i = 0; i < data.clipZones.Length; i++)
            {
                BaseClipping clip = MakeClipZone(root.transform, data.clipZones[i], i, mode == RaceMode.XDS);
                if (clip != null)
                    manager.clippingObjects.Add(clip);
            }

            for (int i = 0; i < data.clipPoints.Length; i++)
                manager.clippingObjects.Add(MakeClipPoint(root.transform, data.clipPoints[i], i));

            if (mode == RaceMode.HalloweenEvent)
            {
                for (int i = 0; i < data.pumpkins.Length; i++)
                    manager.clippingObjects.Add(MakePumpkin(root.transform, data.pumpkins[i], i));
            }

            legacyTrackContainer = MakeSectors(data);
            return manager;
        }

        // Where the player's car waits: spawnDistance behind the start line, facing the race direction.
        public void GetSpawnPose(out Vector3 position, out Quaternion rotation)
        {
            if (m_line == null)
                m_line = MakeLine(m_data, m_reversed);
            float d = Map(m_data.startDistance) - m_data.spawnDistance;
            if (m_line.isClosed)
                d = m_line.Wrap(d);
            m_line.SamplePoint(d, out position, out Vector3 dir);
            rotation = Quaternion.LookRotation(Flat(dir), Vector3.up);
        }

        private static void Normalize(TrackLayoutData data)
        {
            if (data.centerLine == null) data.centerLine = new List<Vector3>();
            if (data.checkpoints == null) data.checkpoints = new CheckpointData[0];
            if (data.sectors == null) data.sectors = new SectorData[0];
            if (data.clipZones == null) data.clipZones = new ClipZoneData[0];
            if (data.clipPoints == null) data.clipPoints = new ClipPointData[0];
            if (data.pumpkins == null) data.pumpkins = new PumpkinData[0];
            if (data.blips == null) data.blips = new BlipData[0];
            if (data.centerLine.Count < 2)
            {
                // no layout: a straight 400 m road
                data.loop = false;
                data.centerLine.Clear();
                data.centerLine.Add(Vector3.zero);
                data.centerLine.Add(new Vector3(0f, 0f, 400f));
            }
        }

        private static PolylineSpline MakeLine(TrackLayoutData data, bool reversed)
        {
            var points = new List<Vector3>(data.centerLine);
            if (reversed)
            {
                if (data.loop && points.Count > 2)
                {
                    // keep the first point, walk the loop the other way
                    var first = points[0];
                    points.RemoveAt(0);
                    points.Reverse();
                    points.Insert(0, first);
                }
                else
                {
                    points.Reverse();
                }
            }
            return new PolylineSpline(points, data.loop);
        }

        // a distance of the layout (Default configuration) on the built line
        private float Map(float distance)
        {
            if (!m_reversed)
                return m_line.isClosed ? m_line.Wrap(distance) : distance;
            float d = m_line.length - distance;
            return m_line.isClosed ? m_line.Wrap(d) : d;
        }

        // distance after the start line in race direction
        private float MapForward(float distance)
        {
            float d = Map(distance) - Map(m_data.startDistance);
            if (m_line.isClosed && d < 0f)
                d += m_line.length;
            return d;
        }

        private float Side(float value) => m_reversed ? -value : value;

        private T MakeGate<T>(Transform parent, string name, float distance, float width) where T : TrackGate
        {
            m_line.SamplePoint(distance, out Vector3 pos, out Vector3 dir);
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            go.transform.rotation = Quaternion.LookRotation(Flat(dir), Vector3.up);
            var gate = go.AddComponent<T>();
            gate.Setup(width);
            gate.distance = distance;
            return gate;
        }

        private BaseClipping MakeClipZone(Transform parent, ClipZoneData zone, int index, bool xds)
        {
            bool drift = string.IsNullOrEmpty(zone.type) || zone.type == "Drift";
            if (!drift && !xds)
                return null;

            float start = m_reversed ? Map(zone.distance + zone.length) : Map(zone.distance);
            float bias = m_reversed ? 1f - zone.bias : zone.bias;
            float halfRoad = m_data.width * 0.5f;
            float lateral = -halfRoad + (m_data.width - zone.width) * Mathf.Clamp01(bias) + zone.width * 0.5f;

            if (drift)
            {
                m_line.SamplePoint(start + zone.length * 0.5f, out Vector3 pos, out Vector3 dir);
                Vector3 fwd = Flat(dir);
                var go = new GameObject("ClipZone_" + index);
                go.transform.SetParent(parent, false);
                go.transform.position = pos + Right(fwd) * lateral;
                go.transform.rotation = Quaternion.LookRotation(fwd, Vector3.up);
                go.transform.localScale = new Vector3(zone.width, 1f, zone.length);
                if (go.GetComponent<BoxCollider>() == null)
                    go.AddComponent<BoxCollider>();
                var clip = go.AddComponent<ClippingZone>();
                clip.sector = RaceSector(zone);
                TrackLayout.Builders.ClipZoneDecorator.Decorate(m_style, go.transform, m_line, m_roadLeft, m_roadRight,
                    new ClipZoneData { type = zone.type, distance = start, length = zone.length, width = zone.width, bias = bias });
                return clip;
            }

            if (!System.Enum.TryParse(zone.type, out ClipZoneType type))
                return null;
            var spline = new GameObject("ClipZoneSpline_" + index);
            spline.transform.SetParent(parent, false);
            var colliders = spline.AddComponent<SplineColliders>();
            colliders.width = zone.width;
            int steps = Mathf.Max(1, Mathf.CeilToInt(zone.length / 2f));
            for (int i = 0; i <= steps; i++)
            {
                m_line.SamplePoint(start + zone.length * i / steps, out Vector3 p, out Vector3 d);
                colliders.points.Add(p + Right(Flat(d)) * lateral);
            }
            colliders.Build();
            var clipSpline = spline.AddComponent<ClippingZoneSpline>();
            clipSpline.zoneType = type;
            clipSpline.pointsFactor = zone.pointsFactor;
            clipSpline.sector = RaceSector(zone);
            return clipSpline;
        }

        private BaseClipping MakeClipPoint(Transform parent, ClipPointData point, int index)
        {
            m_line.SamplePoint(Map(point.distance), out Vector3 pos, out Vector3 dir);
            Vector3 fwd = Flat(dir);
            float side = Side(point.side >= 0 ? 1f : -1f);
            var go = new GameObject("ClipPoint_" + index);
            go.transform.SetParent(parent, false);
            go.transform.position = pos + Right(fwd) * side * (m_data.width * 0.5f - point.inset);
            go.transform.rotation = Quaternion.LookRotation(fwd, Vector3.up);

            // the area where a passing car is measured, reaching well into the road
            var area = go.AddComponent<BoxCollider>();
            area.isTrigger = true;
            area.size = new Vector3(14f, 3f, 8f);
            area.center = new Vector3(0f, 1.5f, 0f);

            // the post: touching it is a touch
            var joint = new GameObject("clippingPointLime_joint");
            joint.transform.SetParent(go.transform, false);
            var post = joint.AddComponent<BoxCollider>();
            post.size = new Vector3(0.3f, 1.2f, 0.3f);
            post.center = new Vector3(0f, 0.6f, 0f);
            joint.AddComponent<ClippingPointObject>();

            var clip = go.AddComponent<ClippingPoint>();
            clip.Init();
            return clip;
        }

        private BaseClipping MakePumpkin(Transform parent, PumpkinData pumpkin, int index)
        {
            m_line.SamplePoint(Map(pumpkin.distance), out Vector3 pos, out Vector3 dir);
            Vector3 fwd = Flat(dir);
            var go = new GameObject("Pumpkin_" + index);
            go.transform.SetParent(parent, false);
            go.transform.position = pos + Right(fwd) * Side(pumpkin.offset);
            go.transform.rotation = Quaternion.LookRotation(fwd, Vector3.up);
            var box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(3f, 3f, 3f);
            box.center = new Vector3(0f, 1.5f, 0f);
            var clip = go.AddComponent<EventClippingPumpkin>();
            clip.Init();
            return clip;
        }

        private LegacyTrackContainer MakeSectors(TrackLayoutData data)
        {
            if (data.sectors.Length == 0)
                return null;
            var container = new LegacyTrackContainer();
            var sorted = new List<SectorData>(data.sectors);
            sorted.Sort((a, b) => MapForward(a.distance).CompareTo(MapForward(b.distance)));
            foreach (var s in sorted)
            {
                m_line.SamplePoint(Map(s.distance), out Vector3 pos, out Vector3 dir);
                Vector3 right = Right(Flat(dir));
                float half = (s.width > 0f ? s.width : data.width) * 0.5f;
                container.sectors.Add(new XDSSector
                {
                    leftPoint = pos - right * half,
                    rightPoint = pos + right * half,
                    isBlank = s.isBlank,
                    weight = s.weight,
                    sideChangeFactor = s.sideChangeFactor,
                    minSpeed = s.minSpeed,
                    clipZoneIndices = new List<int>()
                });
            }
            // GetData().sectors follows the same order as the built sectors
            data.sectors = sorted.ToArray();
            for (int i = 0; i < data.clipZones.Length; i++)
            {
                int sector = RaceSector(data.clipZones[i]);
                if (sector >= 0 && sector < container.sectors.Count)
                    container.sectors[sector].clipZoneIndices.Add(i);
            }
            return container;
        }

        // A zone's XDS sector in race order, the order of the built sectors: the last sector gate at or before the zone's
        // start. The layout's own number follows its listing and the Default direction; -1 (no sector) stays.
        private int RaceSector(ClipZoneData zone)
        {
            if (zone.sector < 0)
                return zone.sector;
            float start = MapForward(m_reversed ? zone.distance + zone.length : zone.distance);
            int sector = -1;
            foreach (SectorData s in m_data.sectors)
            {
                if (MapForward(s.distance) <= start)
                    sector++;
            }
            return sector;
        }

        private static Vector3 Flat(Vector3 dir)
        {
            dir.y = 0f;
            return dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector3.forward;
        }

        private static Vector3 Right(Vector3 fwd)
        {
            return new Vector3(fwd.z, 0f, -fwd.x);
        }
    }
}
