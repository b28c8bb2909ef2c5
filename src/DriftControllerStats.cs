/*
 * Holds drift tuning data as one shared asset through ScriptableSingleton: timing limits, combo
 * bounds, per-step DP values, DP progress stages, quality speed thresholds and per-achievement
 * tables of Vector2 pairs. Most values sit in private serialized fields, so they are set in the
 * asset and read by code through getter-only properties or accessor methods. The two index-based
 * getters clamp an out-of-range index to the nearest end of their array rather than failing, and
 * GetAchievementTable picks one table by achievement type.
 */
using UnityEngine;

public class DriftControllerStats : ScriptableSingleton<DriftControllerStats>
{
    /// <summary>
    /// One stage of DP progress; because it is a struct, GetDpProgressInfo hands callers a copy,
    /// and editing that copy leaves the asset unchanged.
    /// </summary>
    [System.Serializable]
    public struct DpProgressInfo
    {
        public float thresholdDpSpeed;
        public float decreaseTime;
    }

    public float drBeginTimeLimit { get { return m_drBeginTimeLimit; } }
    public float drNoTimeLimit { get { return m_drNoTimeLimit; } }
    public float calcDpCoeff { get { return m_calcDpCoeff; } }
    public float comboDelta { get { return m_comboDelta; } }
    public int minCombo { get { return m_minCombo; } }
    public int maxCombo { get { return m_maxCombo; } }
    /// <summary>
    /// Reports the current length of m_sequenceDp, so callers can walk it through GetSequenceDp
    /// with indices from 0 to this value minus one.
    /// </summary>
    public int sequenceDpLength { get { return m_sequenceDp.Length; } }
    /// <summary>
    /// The three quality speeds are packed into one Vector3 field; _1, _2 and _3 read its x, y and
    /// z, which default to 25, 45 and 60.
    /// </summary>
    public float qualityDpSpeed_1 { get { return m_qualityDpSpeed.x; } }
    public float qualityDpSpeed_2 { get { return m_qualityDpSpeed.y; } }
    public float qualityDpSpeed_3 { get { return m_qualityDpSpeed.z; } }

    [SerializeField] private float m_drBeginTimeLimit = 1f;
    [SerializeField] private float m_drNoTimeLimit = 5f;
    [SerializeField] private float m_calcDpCoeff = 0.015f;
    [SerializeField] private float m_comboDelta = 0.2f;
    [SerializeField] private int m_minCombo = 1;
    [SerializeField] private int m_maxCombo = 5;
    /// <summary>
    /// One DP value per sequence step; the array can be resized in the asset, and GetSequenceDp
    /// reuses the last entry for any step past its end.
    /// </summary>
    [SerializeField] private int[] m_sequenceDp = new int[] { 50, 50, 50, 50, 50 };

    /// <summary>
    /// Unlike the other settings, these two are public fields, so any code can change them at run
    /// time on the shared instance.
    /// </summary>
    public float angleBackwardLimit = 120f;
    public float angleBackwardMin = 90f;
    /// <summary>
    /// Stages read through GetDpProgressInfo; the defaults share a threshold of 12 and shorten
    /// decreaseTime from 4 to 2 over the first three stages.
    /// </summary>
    [SerializeField] private DpProgressInfo[] m_dpProgressInfo = new DpProgressInfo[]
    {
        new DpProgressInfo()
        {
            thresholdDpSpeed = 12f,
            decreaseTime = 4f
        },
        new DpProgressInfo()
        {
            thresholdDpSpeed = 12f,
            decreaseTime = 3f
        },
        new DpProgressInfo()
        {
            thresholdDpSpeed = 12f,
            decreaseTime = 2f
        },
        new DpProgressInfo()
        {
            thresholdDpSpeed = 12f,
            decreaseTime = 2f
        }
    };
    [SerializeField] private Vector3 m_qualityDpSpeed = new Vector3(25f, 45f, 60f);

    /// <summary>
    /// Each achievement table is a list of Vector2 entries that GetAchievementTable returns whole;
    /// this class never reads their x or y itself.
    /// </summary>
    [SerializeField] private Vector2[] m_speedAchieveTable = new Vector2[]
    {
        new Vector2(95f, 500f),
        new Vector2(120f, 1000f)
    };
    [SerializeField] private Vector2[] m_changeAchieveTable = new Vector2[]
    {
        new Vector2(95f, 100f),
        new Vector2(120f, 300f)
    };
    [SerializeField] private Vector2[] m_angleAchieveTable = new Vector2[]
    {
        new Vector2(50f, 100f),
        new Vector2(60f, 200f)
    };
    [SerializeField] private Vector2[] m_accuracyAchieveTable = new Vector2[]
    {
        new Vector2(3f, 100f),
        new Vector2(4f, 300f)
    };
    [SerializeField] private Vector2[] m_qualityAchieveTable = new Vector2[]
    {
        new Vector2(45f, 100f),
        new Vector2(65f, 200f)
    };
    [SerializeField] private Vector2[] m_jumpAchieveTable = new Vector2[] { new Vector2(0.2f, 150f) };
    [SerializeField] private Vector2[] m_backwardAchieveTable = new Vector2[]
    {
        new Vector2(0.02f, 150f),
        new Vector2(0.2f, 1200f)
    };
    [SerializeField] private Vector2[] m_clippingZoneAchieveTable = new Vector2[]
    {
        new Vector2(0f, 1000f),
        new Vector2(1f, 1500f),
        new Vector2(2f, 2500f)
    };
    [SerializeField] private Vector2[] m_clippingPointAchieveTable = new Vector2[]
    {
        new Vector2(0f, 1500f),
        new Vector2(1f, 2500f),
        new Vector2(2f, 0f),
        new Vector2(3f, 0f)
    };
    [SerializeField] private Vector2[] m_clippingCustomAchieveTable = new Vector2[]
    {
        new Vector2(0f, 1000f),
        new Vector2(1f, 2000f),
        new Vector2(2f, 0f),
        new Vector2(3f, 0f)
    };

    /// <summary>
    /// Clamps the index into the array: a negative index gives the first entry and one past the end
    /// gives the last, so with the five defaults GetSequenceDp(7) returns m_sequenceDp[4], which is
    /// 50. On an empty array every path throws IndexOutOfRangeException.
    /// </summary>
    public int GetSequenceDp(int index)
    {
        if (index < 0)
        {
            return m_sequenceDp[0];
        }
        if (index >= 0 && index < m_sequenceDp.Length)
        {
            return m_sequenceDp[index];
        }
        return m_sequenceDp[m_sequenceDp.Length - 1];
    }

    /// <summary>
    /// Clamps the same way as GetSequenceDp: GetDpProgressInfo(-1) gives the first stage with
    /// decreaseTime 4, and any index of 4 or more gives the last stage with decreaseTime 2.
    /// </summary>
    public DpProgressInfo GetDpProgressInfo(int index)
    {
        if (index < 0)
        {
            return m_dpProgressInfo[0];
        }
        if (index >= 0 && index < m_dpProgressInfo.Length)
        {
            return m_dpProgressInfo[index];
        }
        return m_dpProgressInfo[m_dpProgressInfo.Length - 1];
    }

    /// <summary>
    /// Returns the stored array itself, not a copy, so a caller that edits its entries changes the
    /// shared asset's table.
    /// </summary>
    public Vector2[] GetAchievementTable(BaseDriftAchievement.AchievementType achType)
    {
        switch (achType)
        {
            case BaseDriftAchievement.AchievementType.Speed: return m_speedAchieveTable;
            case BaseDriftAchievement.AchievementType.SideChange: return m_changeAchieveTable;
            case BaseDriftAchievement.AchievementType.Angle: return m_angleAchieveTable;
            case BaseDriftAchievement.AchievementType.Accuracy: return m_accuracyAchieveTable;
            case BaseDriftAchievement.AchievementType.Quality: return m_qualityAchieveTable;
            case BaseDriftAchievement.AchievementType.Jump: return m_jumpAchieveTable;
            case BaseDriftAchievement.AchievementType.Backward: return m_backwardAchieveTable;
            case BaseDriftAchievement.AchievementType.ClippingZone: return m_clippingZoneAchieveTable;
            case BaseDriftAchievement.AchievementType.ClippingPoint: return m_clippingPointAchieveTable;
            case BaseDriftAchievement.AchievementType.CustomForEvent: return m_clippingCustomAchieveTable;
        }
        // Any achievement type without a case above yields null, so callers must check the result
        // before using it.
        return null;
    }
}
