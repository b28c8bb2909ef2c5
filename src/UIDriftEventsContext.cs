/*
 * Turns drift achievements into queued on-screen popups and keeps per-type point totals for them.
 * Static Show and ShowAddition add the points to countersEvents. When a live instance exists and
 * points display is on, they also build a hidden popup, which the instance queues. Update then
 * reveals one popup at a time, at least 0.7 s apart, skipping the one still shown. Only the most
 * recently awoken instance receives popups, and Release or Clear discards both the shown popup and
 * the queued ones.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using HUD;
using UnityEngine;
using UnityEngine.U2D;

public class UIDriftEventsContext : Binding.Base.BehaviourBindingTarget
{
	/// <summary>
	/// Label keys indexed as [type][achievement value]: four types of twelve entries each, where
	/// column 0 holds the same key in every row.
	/// </summary>
	private static readonly LocalizationKeys.Key[][] namesTypes = new LocalizationKeys.Key[4][]
	{
		new LocalizationKeys.Key[12]
		{
			LocalizationKeys.driftevent_failx1,
			LocalizationKeys.driftevent_speed_x1,
			LocalizationKeys.driftevent_sidechange_x1,
			LocalizationKeys.driftevent_angle_x1,
			LocalizationKeys.driftevent_accuracy_x1,
			LocalizationKeys.driftevent_quality_x1,
			LocalizationKeys.driftevent_jump_x1,
			LocalizationKeys.driftevent_backward_x1,
			LocalizationKeys.driftevent_clippingzone_x1,
			LocalizationKeys.driftevent_clippingpoint_x1,
			LocalizationKeys.driftevent_customClippingEvent_x1,
			LocalizationKeys.driftevent_customClippingEvent_x1
		},
		new LocalizationKeys.Key[12]
		{
			LocalizationKeys.driftevent_failx1,
			LocalizationKeys.driftevent_speed_x2,
			LocalizationKeys.driftevent_sidechange_x2,
			LocalizationKeys.driftevent_angle_x2,
			LocalizationKeys.driftevent_accuracy_x2,
			LocalizationKeys.driftevent_quality_x2,
			LocalizationKeys.driftevent_jump_x2,
			LocalizationKeys.driftevent_backward_x2,
			LocalizationKeys.driftevent_clippingzone_x2,
			LocalizationKeys.driftevent_clippingpoint_x2,
			LocalizationKeys.driftevent_customClippingEvent_x2,
			LocalizationKeys.driftevent_customClippingEvent_x2
		},
		new LocalizationKeys.Key[12]
		{
			LocalizationKeys.driftevent_failx1,
			LocalizationKeys.driftevent_speed_x2,
			LocalizationKeys.driftevent_sidechange_x2,
			LocalizationKeys.driftevent_angle_x2,
			LocalizationKeys.driftevent_accuracy_x2,
			LocalizationKeys.driftevent_quality_x2,
			LocalizationKeys.driftevent_jump_x2,
			LocalizationKeys.driftevent_backward_x2,
			LocalizationKeys.driftevent_clippingzone_x2,
			LocalizationKeys.driftevent_clippingpoint_x3,
			LocalizationKeys.driftevent_customClippingEvent_x2,
			LocalizationKeys.driftevent_customClippingEvent_x2
		},
		new LocalizationKeys.Key[12]
		{
			LocalizationKeys.driftevent_failx1,
			LocalizationKeys.driftevent_speed_x2,
			LocalizationKeys.driftevent_sidechange_x2,
			LocalizationKeys.driftevent_angle_x2,
			LocalizationKeys.driftevent_accuracy_x2,
			LocalizationKeys.driftevent_quality_x2,
			LocalizationKeys.driftevent_jump_x2,
			LocalizationKeys.driftevent_backward_x2,
			LocalizationKeys.driftevent_clippingzone_x2,
			LocalizationKeys.driftevent_clippingpoint_x4,
			LocalizationKeys.driftevent_customClippingEvent_x2,
			LocalizationKeys.driftevent_customClippingEvent_x2
		}
	};

	/// <summary>
	/// Point totals per [type][achievement value], six rows of twelve. The array is sized from
	/// NamesTypes, so namesTypes must stay declared above it, or the static initialiser reads null.
	/// </summary>
	public static readonly ObscuredInt[][] countersEvents = new ObscuredInt[][]
	{
		new ObscuredInt[NamesTypes[0].Length],
		new ObscuredInt[NamesTypes[0].Length],
		new ObscuredInt[NamesTypes[0].Length],
		new ObscuredInt[NamesTypes[0].Length],
		new ObscuredInt[NamesTypes[0].Length],
		new ObscuredInt[NamesTypes[0].Length]
	};

	public UIDriftEvent DriftEventPrefab;

	[SerializeField]
	private SpriteAtlas m_icons;

	private static UIDriftEventsContext m_current = null;

	/// <summary>
	/// Set from the r_points console value on enable. When true, no popups are created, but totals
	/// still accumulate.
	/// </summary>
	public static bool silenceByPointsOptions = false;

	private Queue<UIDriftEvent> m_queueEvents = new Queue<UIDriftEvent>();

	private UIDriftEvent m_showingEvent;

	private float m_timeLastAdded = 0f;

	private const float m_timePauseStart = 0.7f;

	public static LocalizationKeys.Key[][] NamesTypes => namesTypes;

	private void Awake()
	{
		m_current = this;
	}

	private void OnDestroy()
	{
		m_current = null;
	}

	private void OnEnable()
	{
		silenceByPointsOptions = !GameConsole.Bool["r_points"];
	}

	private void OnDisable()
	{
		Release();
	}

	public void Release()
	{
		if ((bool)m_showingEvent)
		{
			m_showingEvent.Release();
			m_showingEvent = null;
		}
		foreach (UIDriftEvent queueEvent in m_queueEvents)
		{
			queueEvent.Release();
		}
		m_queueEvents.Clear();
	}

	private void AddEvent(BaseDriftAchievement.AchievementType driftEvent, LocalizationKeys.Key key, int type, int points)
	{
		if (DriftEventPrefab == null)
		{
			return;
		}
		// Achievement values of 8 or more are passed to Init as special, and they set its third
		// argument just as a type above 0 does.
		bool isCitySpecial = (int)driftEvent >= 8;
		Sprite image = null;
		// The icon is the atlas sprite named after the lowercased enum name. It is looked up only
		// for a type above 0 or for achievement value 0.
		if ((bool)m_icons && (type > 0 || (int)driftEvent == 0))
		{
			image = m_icons.GetSprite(driftEvent.ToString().ToLower());
		}
		UIDriftEvent uIDriftEvent = Object.Instantiate(DriftEventPrefab, base.transform);
		// The points follow two spaces inside the formatted key, so 150 becomes "  150".
		string raw = key.LocalizedFormat("  " + points);
		uIDriftEvent.Init(driftEvent, UIUtils.ConvertNGUIColorToRich(raw), type > 0 || isCitySpecial, image, isCitySpecial);
		// Popups start inactive and wait in the queue until Update shows them.
		uIDriftEvent.gameObject.SetActive(value: false);
		m_queueEvents.Enqueue(uIDriftEvent);
	}

	private void StartEvent(UIDriftEvent ev)
	{
		if ((bool)m_showingEvent)
		{
			m_showingEvent.Skip();
		}
		ev.Show();
		m_showingEvent = ev;
		m_timeLastAdded = Time.time;
	}

	private void Update()
	{
		// m_timeLastAdded starts at 0, so the first popup cannot appear before 0.7 s of game time.
		if (Time.time >= m_timeLastAdded + 0.7f && m_queueEvents.Count > 0)
		{
			StartEvent(m_queueEvents.Dequeue());
		}
	}

	private static bool IsNotValid()
	{
		return !m_current || silenceByPointsOptions;
	}

	public static bool HaveShowing()
	{
		return m_current && m_current.m_showingEvent;
	}

	public static void ShowAddition(BaseDriftAchievement.AchievementType driftEvent, LocalizationKeys.Key key, int type, int points)
	{
		// Totals are counted before the display check, so a silenced or absent UI does not lose
		// points.
		countersEvents[type][(int)driftEvent] += points;
		if (!IsNotValid())
		{
			m_current.AddEvent(driftEvent, key, type, points);
		}
	}

	public static void Show(BaseDriftAchievement.AchievementType driftEvent, int type, int points)
	{
		countersEvents[type][(int)driftEvent] += points;
		if (!IsNotValid())
		{
			// The key lookup covers types 0 to 3 only; ShowAddition takes the key from the caller
			// instead.
			LocalizationKeys.Key key = NamesTypes[type][(int)driftEvent];
			m_current.AddEvent(driftEvent, key, type, points);
		}
	}

	public static void ResetStatsEvents()
	{
		ObscuredInt[][] array = countersEvents;
		foreach (ObscuredInt[] array2 in array)
		{
			for (int j = 0; j < array2.Length; j++)
			{
				array2[j] = 0;
			}
		}
	}

	public static void ResetDriftFail()
	{
		if (m_current == null)
		{
			return;
		}
		// Only a shown popup whose achievement value is 0 is removed; queued ones stay.
		if ((bool)m_current.m_showingEvent && (int)m_current.m_showingEvent.typeAchiev == 0)
		{
			m_current.m_showingEvent.Skip();
			m_current.m_showingEvent = null;
		}
	}

	public static void Clear()
	{
		if (!(m_current == null))
		{
			m_current.Release();
		}
	}
}
