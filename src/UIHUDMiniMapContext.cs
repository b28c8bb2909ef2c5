/*
 * Drives a rotating, scrolling HUD minimap for one car. Each frame, Update pans and rotates the
 * root so the car's world position sits at the pivot, picks map textures by the car's distance
 * along the checkpoint track, and places pooled icon widgets. Init supplies the car and the
 * checkpoint manager and splits the track into distance zones. Two StageMaterial wrappers over two
 * RawImages crossfade when a zone marks a transition from a previous stage. The car distance
 * cached by UpdateMinimapTexture is reused by UpdateIcon in the same frame, so that call order
 * matters.
 */
using System;
using System.Collections.Generic;
using Binding;
using Binding.Base;
using HUD;
using UnityEngine;
using UnityEngine.UI;
using DI;
using PrefsModels;

public class UIHUDMiniMapContext : BaseBindingBehaviourTarget
{
    [SerializeField] private RectTransform m_root = null;
    [SerializeField] private RawImage m_mapImage = null;
    [SerializeField] private RawImage m_mapImage2 = null;
    private StageMaterial m_stageMaterial1;
    private StageMaterial m_stageMaterial2;

    private RaceCar m_car;
    private CheckpointManager m_checkpointManager;
    private List<MinimapZone> m_zoneList;

    private MinimapZone m_currentZone;
    /// <summary>
    /// Car distance from the start, refreshed by UpdateMinimapTexture and read by UpdateIcon later
    /// in the same Update.
    /// </summary>
    private float m_carDist;
    private GlobalModel m_globals;

    /// <summary>
    /// Smoothed map rotation in degrees, plus the velocity state that SmoothDampAngle carries
    /// between frames.
    /// </summary>
    private float m_currentMapAngle = 0f;
    private float m_mapAngleVelocity = 0f;

    [SerializeField] private Transform m_poolIcons;

    [SerializeField] private UIMinimapItem m_itemPrefab;
    /// <summary>
    /// Active icon widgets in MinimapIcon.list order; the list is rebuilt only when the shared icon
    /// list is marked dirty.
    /// </summary>
    private List<UIMinimapItem> m_iconsList = new List<UIMinimapItem>(32);
    private BoolProperty m_visible = new BoolProperty(true);

    /// <summary>
    /// Track distance over which a checkpoint marker shrinks from full size to zero;
    /// checkpointHeightDist does the same for vertical separation.
    /// </summary>
    public float checkpointDist = 400f;
    public float checkpointHeightDist = 2f;

    /// <summary>
    /// Closed distance range along the track, assigned to one stage id. A non-null fromZoneId marks
    /// a zone where the previous stage's map fades out as the car advances.
    /// </summary>
    private class MinimapZone
    {
        private readonly float m_fromDist = 0f;
        private readonly float m_toDist = 0f;

        public int zoneId { get; private set; }
        public int? fromZoneId { get; private set; }

        public MinimapZone(float fromDist, float toDist, int stageId, int? fromStageId = null)
        {
            m_fromDist = fromDist;
            m_toDist = toDist;
            zoneId = stageId;
            fromZoneId = fromStageId;
        }

        public bool Exists(float dist)
        {
            // Both ends are inclusive, so neighbouring zones share their boundary, and the list
            // search returns the earlier zone.
            return dist >= m_fromDist && dist <= m_toDist;
        }

        public float GetProgress(float dist)
        {
            // Fraction of the zone covered, clamped to 0..1; a zero-length zone yields 0 instead
            // of dividing by zero. Example: range 50..500 at distance 162.5 gives 0.25.
            return m_toDist != m_fromDist ? Mathf.Clamp01((dist-m_fromDist) / (m_toDist-m_fromDist)) : 0;
        }
    }

    private class StageMaterial
    {
        public bool IsApplied => m_uiTexture != null && m_uiTexture.texture;
        private RawImage m_uiTexture;
        public int zoneId;

        public StageMaterial(RawImage texture)
        {
            m_uiTexture = texture;
        }

        private static Minimap.TexturePair GetMinimapTexture(byte id)
        {
            if (Minimap.instance.textures == null || id >= Minimap.instance.textures.Length)
            {
                return null;
            }

            return Minimap.instance.textures[id];
        }

        /// <summary>
        /// Hides the image (alpha 0) only while it has no texture; an image that already holds a
        /// texture keeps its current alpha.
        /// </summary>
        public void Restore()
        {
            if (m_uiTexture != null && m_uiTexture.texture == null)
            {
                SetAlpha(0);
            }
        }

        /// <summary>
        /// Loads the texture for zoneId, resizes the image to the texture's pixel size and shows
        /// it. If no texture exists for the id, the image is left as it was.
        /// </summary>
        public void ApplyStage()
        {
            Restore();

            Minimap.TexturePair pair = GetMinimapTexture((byte)this.zoneId);

            if (pair == null || pair.mainTexture == null) return;

            if (m_uiTexture)
            {
                m_uiTexture.texture = pair.mainTexture;
                m_uiTexture.rectTransform.sizeDelta = new Vector2(pair.mainTexture.width, pair.mainTexture.height);
            }

            if (m_uiTexture != null && m_uiTexture.texture != null)
            {
                SetAlpha(1);
            }
        }

        /// <summary>
        /// Maps value 0..1 onto alpha 0..0.5, so full strength is still half transparent; Lerp
        /// clamps values outside that range.
        /// </summary>
        public void SetAlpha(float value)
        {
            if (m_uiTexture)
            {
                Color c = m_uiTexture.color;
                c.a = Mathf.Lerp(0, 0.5f, value);
                m_uiTexture.color = c;
            }
        }
    }

    /// <summary>
    /// Both wrappers are built here because OnActivate, ResetZones and Update dereference them.
    /// </summary>
    private void Awake()
    {
        m_stageMaterial1 = new StageMaterial(m_mapImage);
        m_stageMaterial2 = new StageMaterial(m_mapImage2);
    }

    public void Init(RaceCar car, CheckpointManager checkpointManager)
    {
        m_car = car;
        m_checkpointManager = checkpointManager;

        InitCheckpointRangeList();
    }

    public void SetCar(RaceCar car)
    {
        m_car = car;
    }

    /// <summary>
    /// Returns false only for zero or one checkpoint, or when every later checkpoint has a
    /// non-positive zone equal to the first one's. Any positive zone after the first counts as many
    /// zones.
    /// </summary>
    private static bool IsManyZoneExists(IList<Checkpoint> checkpoints)
    {
        if (checkpoints.Count > 1)
        {
            int id = checkpoints[0].zone;

            for (int i=1; i<checkpoints.Count; i++)
            {
                if (checkpoints[i].zone > 0) return true;
                else if(id != checkpoints[i].zone) return true; //another zone
            }
        }

        return false;
    }

    /// <summary>
    /// Leaves m_zoneList null for single-zone tracks, which UpdateMinimapTexture treats as "show
    /// stage 0". Otherwise it builds one zone per consecutive checkpoint pair, and the zones are
    /// contiguous.
    /// </summary>
    private void InitCheckpointRangeList()
    {
        m_zoneList = null;

        if (!IsManyZoneExists(m_checkpointManager.checkpoints))
        {
            return;
        }

        var checkpoints = m_checkpointManager.checkpoints;

        m_zoneList = new List<MinimapZone>(checkpoints.Count);

        float fromDist = -1, toDist = -1;
        int? currentStageId = null;

        for (int i=0, iCount = checkpoints.Count-1; i<iCount; i++)
        {
            Checkpoint cp = checkpoints[i];
            Checkpoint cp2 = checkpoints[i+1];

            fromDist = fromDist < 0 ? 0 : toDist;

            // Boundaries fall halfway between checkpoints, and the last zone runs to the spline
            // length. Example: checkpoints at 0, 100 and 300 on a 500 spline give zones 0..50 and
            // 50..500.
            if (i+1 < iCount)
            {
                toDist = cp.distance + (cp2.distance - cp.distance)*0.5f;
            }
            else
            {
                toDist = cp2.spline.length;
            }

            // When a pair spans a stage change, this zone keeps the old stage and remembers it.
            // The next zone gets its checkpoint's stage with fromZoneId set, whatever its pair,
            // and the memory clears. Example: zones 1,1,2,2 give 1, 1, then 2-from-1.
            MinimapZone r;

            if (cp.zone == cp2.zone && !currentStageId.HasValue)
            {
                r = new MinimapZone(fromDist, toDist, cp.zone);
            }
            else if (!currentStageId.HasValue)
            {
                currentStageId = cp.zone;

                r = new MinimapZone(fromDist, toDist, cp.zone);
            }
            else
            {
                r = new MinimapZone(fromDist, toDist, cp.zone, currentStageId);
                currentStageId = null;
            }

            m_zoneList.Add(r);
        }
    }

    /// <summary>
    /// Linear search that returns the first zone containing dist, or null when the distance lies
    /// outside every zone.
    /// </summary>
    private MinimapZone FindCheckpointRangeByDist(float dist)
    {
        for (int i = 0; i<m_zoneList.Count; i++)
        {
            MinimapZone r = m_zoneList[i];

            if (r.Exists(dist))
            {
                return r;
            }
        }

        return null;
    }

    /// <summary>
    /// A zoneId of -1 makes the next UpdateMinimapTexture reapply both textures; clearing the
    /// current zone forces a fresh search.
    /// </summary>
    public void ResetZones()
    {
        m_stageMaterial1.Restore();
        m_stageMaterial1.zoneId = -1;
        m_stageMaterial2.Restore();
        m_stageMaterial2.zoneId = -1;
        m_currentZone = null;

        InitCheckpointRangeList();
    }

    private void UpdateMinimapTexture()
    {
        if (!m_car)
        {
            return;
        }

        m_carDist = m_checkpointManager.GetForwardDistanceFromStart(m_car);

        if (m_zoneList == null)
        {
            if (!m_stageMaterial1.IsApplied)
            {
                m_stageMaterial1.zoneId = 0;
                m_stageMaterial1.ApplyStage();
            }

            return;
        }

        // The cached zone is kept while the car stays inside it, which skips the search on most
        // frames.
        if (m_currentZone == null || !m_currentZone.Exists(m_carDist))
        {
            m_currentZone = FindCheckpointRangeByDist(m_carDist);
        }

        if (m_currentZone == null)
        {
            m_stageMaterial1.Restore();
            m_stageMaterial2.Restore();
            return;
        }

        // Stage ids are stored through a byte cast, matching the byte index used for the texture
        // table.
        if (m_stageMaterial1.zoneId != m_currentZone.zoneId)
        {
            m_stageMaterial1.zoneId = (byte)m_currentZone.zoneId;
            m_stageMaterial1.ApplyStage();
        }

        if (!m_currentZone.fromZoneId.HasValue)
        {
            m_stageMaterial2.Restore();
            m_stageMaterial1.SetAlpha(1);
            return;
        }

        if (m_stageMaterial2.zoneId != (byte)m_currentZone.fromZoneId.Value)
        {
            m_stageMaterial2.zoneId = (byte)m_currentZone.fromZoneId.Value;
            m_stageMaterial2.ApplyStage();
        }

        // Crossfade by progress through the transition zone. Example: at 0.25 the new stage gets
        // alpha 0.125 and the previous stage 0.375.
        float m = m_currentZone.GetProgress(m_carDist);

        m_stageMaterial1.SetAlpha(m);

        m_stageMaterial2.SetAlpha(1f-m);
    }

    private void UpdateScrollPosition()
    {
        if (m_car == null)
        {
            return;
        }

        var carTransform = m_car.getTransform;

        // Map the world to the screen
        var boundsOrigin = Minimap.instance.boundsCenter;
        var boundsSize = Minimap.instance.boundsSize*0.5f;
        var pt = carTransform.position;
        var worldPt = new Vector2(pt.x, pt.z);
        Vector2 unit = worldPt - boundsOrigin;
        Vector2 pivot = Vector2.zero;
        // Each axis works out to offset/boundsSize, then 0.5 is added below. Example: a car at the
        // bounds centre gives pivot (0.5, 0.5), and one at the +x edge gives x = 1.
        pivot.x = unit.x * 0.5f / boundsSize.x;
        pivot.y = unit.y * 0.5f / boundsSize.y;

        m_root.sizeDelta = m_mapImage.rectTransform.sizeDelta;
        m_root.pivot = pivot + Vector2.one * 0.5f;

        var forward = m_car.GetDirectionForMinimap();
        // Cross(up, forward) is +x, so headings toward +x get a negative sign; together with Angle
        // this gives a signed heading in -180..180.
        var crossY = Vector3.Dot(forward, Vector3.Cross(Vector3.up, Vector3.forward)) <= 0 ? 1 : -1;
        var angle = crossY * Vector3.Angle(forward, Vector3.forward);

        // Smoothed over about 0.25 seconds; a NaN or infinite result resets the angle and velocity
        // so the map does not stay broken.
        m_currentMapAngle = Mathf.SmoothDampAngle(m_currentMapAngle, angle, ref m_mapAngleVelocity, 0.25f);
        if (float.IsNaN(m_currentMapAngle) || float.IsInfinity(m_currentMapAngle))
        {
            m_currentMapAngle = 0f;
            m_mapAngleVelocity = 0f;
        }

        m_root.localEulerAngles = Vector3.back * m_currentMapAngle;
    }

    private void UpdateIcons()
    {
        // Children of the pool are reused by index, missing ones are instantiated and extras are
        // disabled. Example: 5 icons and 8 children leave children 5 to 7 inactive; 10 icons and 8
        // children instantiate two.
        if (MinimapIcon.dirtyList)
        {
            MinimapIcon.dirtyList = false;
            MinimapIcon.SortList();

            m_iconsList.Clear();

            int count = MinimapIcon.list.Count;
            // Computed once before the loop, so children instantiated inside it do not extend the
            // iteration.
            int iconsCount = Mathf.Max(count, m_poolIcons.childCount);

            for (int i= 0; i<iconsCount; i++)
            {
                UIMinimapItem item;

                if (m_poolIcons.childCount <= i)
                {
                    item = Instantiate(m_itemPrefab, m_poolIcons);
                }
                else
                {
                    item = m_poolIcons.GetChild(i).GetComponent<UIMinimapItem>();
                }

                item.gameObject.SetActive(i<count);

                if (i < count)
                {
                    item.Init(MinimapIcon.list[i]);

                    m_iconsList.Add(item);
                }
            }
        }

        for (int i = 0, iCount = m_iconsList.Count; i < iCount; ++i)
        {
            UpdateIcon(m_iconsList[i]);
        }
    }

    /// <summary>
    /// Position is written even when the icon falls outside the map; color, size and angle are then
    /// left unchanged.
    /// </summary>
    private void UpdateIcon(UIMinimapItem uiIcon)
    {
        MinimapIcon icon = uiIcon.icon;

        var pos = WorldToMap(icon.cachedTransform.position);
        uiIcon.position = pos;

        var mapHalfSize = m_mapImage.rectTransform.sizeDelta*0.5f;

        if (pos.x < -mapHalfSize.x || pos.x > mapHalfSize.x || pos.y < -mapHalfSize.y || pos.y > mapHalfSize.y)
        {
            //out of map
            return;
        }

        uiIcon.color = icon.color;

        if (icon.isCheckpoint && m_car != null)
        {
            float startLineDist = m_checkpointManager.GetStartLineDistance();

            var cpDist = (icon.host as Checkpoint).distance;
            var carDist = m_carDist;

            // Checkpoint markers scale by closeness along the track. Example: with checkpointDist
            // 400 and a gap of 100, m is 0.75; a height gap of 1 with checkpointHeightDist 2 then
            // halves it to 0.375.
            float m = Mathf.Clamp01(1f-Mathf.Abs(startLineDist+carDist - cpDist)/checkpointDist);

            // The height factor applies only on multi-zone tracks, and only once the marker is
            // visible at all.
            if (m_zoneList != null && m > 0.01f)
            {
                float dh = Mathf.Abs(m_car.getTransform.position.y - icon.transform.position.y);
                m *= Mathf.Clamp01(1f-dh/checkpointHeightDist);
            }

            uiIcon.size = new Vector2(icon.size, 6);
            uiIcon.scale = Vector2.one*m;
        }
        else
        {
            uiIcon.size = new Vector2(icon.size, icon.size);
            uiIcon.scale = Vector2.one;
        }

        // Checkpoint icons never rotate; other icons turn opposite to their world yaw.
        if (icon.isCheckpoint)
        {
            return;
        }

        Vector3 eulerAngles = icon.cachedTransform.eulerAngles;
        uiIcon.angle = -eulerAngles.y;
    }

    /// <summary>
    /// Projects world XZ onto map pixels around the bounds centre, using the width ratio for both
    /// axes. Example: a 1024-wide image over 2048 world units gives 0.5 per unit.
    /// </summary>
    private Vector2 WorldToMap(Vector3 worldPos)
    {
        var boundsOrigin = Minimap.instance.boundsCenter;
        var boundsSize = Minimap.instance.boundsSize;

        var pt = new Vector2(worldPos.x, worldPos.z);
        float scale = m_mapImage.rectTransform.sizeDelta.x / boundsSize.x;
        return (pt - boundsOrigin) * scale;
    }

    private void SetupVisibility()
    {
        m_visible.value = m_globals.showMinimap;
    }

    /// <summary>
    /// Zone ids are reset so textures are reapplied after reactivation; the preference handler
    /// keeps m_visible in sync until OnDeactivate removes it.
    /// </summary>
    protected override void OnActivate()
    {
        base.OnActivate();
        m_globals = DependencyInjector.Resolve<GamePrefs>().globals;
        m_stageMaterial1.zoneId = -1;
        m_stageMaterial2.zoneId = -1;
        SetupVisibility();
        m_globals.onShowMinimapChanged += SetupVisibility;
    }

    protected override void OnDeactivate()
    {
        m_globals.onShowMinimapChanged -= SetupVisibility;
        m_stageMaterial1.Restore();
        m_stageMaterial2.Restore();
        base.OnDeactivate();
    }

    /// <summary>
    /// Does nothing until a Minimap instance exists.
    /// </summary>
    private void Update()
    {
        if (Minimap.instance == null) return;

        UpdateScrollPosition();
        UpdateMinimapTexture();
        UpdateIcons();
    }
}
