/*
 * Mirrors a drift-scoring controller's per-frame output into UI binding properties: the points
 * text and bar, the angle markers, the tandem bar, the sector list, the clip-zone states and
 * several timed message slots. Init must run first, because Update returns at once while the
 * controller is null. After that, Update polls the controller every frame. It rebuilds the sector
 * and clip-zone lists when the controller's sector count stops matching the rows, then refreshes
 * angles and points, clip zones, the tandem colour and events, and finally the sector rows. Each
 * timed message is a text plus a hide time, where zero means nothing is pending, and
 * HideDepletedEvents clears the text once Time.time passes that time. m_prevData holds the
 * previous frame's output so changes can be detected, and setting its drift_cur_sector to -1
 * forces the next sector refresh.
 */
using Binding.Base;
using PelvaLix.Gameplay.ClippingZone;
using PelvaLix.Points;
using System.Collections.Generic;
using UnityEngine;

public class UIXDSInfoContext : BehaviourBindingTarget
{
	/// <summary>
	/// One clip-zone row: state is 0 when idle, 1 when activated and -1 for any other state; color
	/// is white, green or red to match.
	/// </summary>
	private class ClipZoneBindingsItem : Binding.BaseListElementData
	{
		public Binding.IntProperty state = new Binding.IntProperty();

		public Binding.ColorProperty color = new Binding.ColorProperty();

		public bool failedInCurrentFrame;

		private BaseClipping m_host;

		private BaseClipping.State m_oldState;

		/// <summary>
		/// Builds an item with no host, green for true and red for false; state keeps its default
		/// value.
		/// </summary>
		public ClipZoneBindingsItem(bool state)
		{
			ApplyState(state);
		}

		public ClipZoneBindingsItem(BaseClipping host)
		{
			m_host = host;
			// Adding 1 makes the stored state differ from the current one, so the Update call
			// below always sees a change and fills state and color.
			m_oldState = host.state + 1;
			Update();
		}

		public void Update()
		{
			// Cleared on every call, so it is true only on the call where the host has just turned
			// Failed; UIXDSInfoContext.Update reads it right after calling this.
			failedInCurrentFrame = false;
			if (m_oldState != m_host.state)
			{
				m_oldState = m_host.state;
				if (m_host.state == BaseClipping.State.Idle)
				{
					state.value = 0;
					color.value = Color.white;
				}
				else
				{
					// For example, Activated gives 1 and green, while Failed gives -1 and red.
					state.value = ((m_host.state == BaseClipping.State.Activated) ? 1 : (-1));
					ApplyState(state.value == 1);
				}
				if (m_host.state == BaseClipping.State.Failed)
				{
					failedInCurrentFrame = true;
				}
			}
		}

		private void ApplyState(bool state)
		{
			color.value = (state ? Color.green : Color.red);
		}
	}

	/// <summary>
	/// One row of the sector list; ResetUI makes the last row a total row with an empty name.
	/// </summary>
	private class SectorBindingsItem : Binding.BaseListElementData
	{
		public readonly Binding.BoolProperty active = new Binding.BoolProperty();

		public readonly Binding.StringProperty sector = new Binding.StringProperty();

		public readonly Binding.StringProperty points = new Binding.StringProperty("0");

		public readonly Binding.ColorProperty color = new Binding.ColorProperty();

		public readonly Binding.ColorProperty pointsColor = new Binding.ColorProperty();

		public readonly Binding.ListProperty clipzonesInfo = new Binding.ListProperty();

		public SectorBindingsItem(string name)
		{
			color.value = Color.white;
			pointsColor.value = Color.white;
			sector.value = name;
		}

		/// <summary>
		/// Replaces this row's clip zones with the elements of source; FillSectorsInfo uses it to
		/// give the total row every clip zone.
		/// </summary>
		public void SetClipzonesInfo(Binding.ListProperty source)
		{
			clipzonesInfo.Clear();
			foreach (Binding.BaseListElementData item in source.value)
			{
				clipzonesInfo.Add(item);
			}
		}
	}

	/// <summary>
	/// Selects which of the three text slots ShowEvent writes and times.
	/// </summary>
	public enum DriftTextEvent
	{
		Start,
		SideChange,
		SectorChange
	}

	public Binding.StringProperty syncSCValue = new Binding.StringProperty();

	public Binding.ColorProperty syncSCColor = new Binding.ColorProperty();

	/// <summary>
	/// Hide-time fields hold the Time.time at which their text is cleared; 0 means no clear is
	/// pending.
	/// </summary>
	private float m_eventSyncSCHideTime;

	public Binding.StringProperty startText = new Binding.StringProperty();

	private float m_eventStartHideTime;

	public Binding.StringProperty changeText = new Binding.StringProperty();

	private float m_eventChangeHideTime;

	public Binding.StringProperty sectorText = new Binding.StringProperty();

	private float m_sectorHideTime;

	public Binding.StringProperty badEventText = new Binding.StringProperty();

	public Binding.ColorProperty badEventColor = new Binding.ColorProperty();

	private float m_badEventHideTime;

	private Binding.BoolProperty isXDSActive = new Binding.BoolProperty();

	public Binding.BoolProperty isTandemMode = new Binding.BoolProperty();

	public Binding.BoolProperty isResultMode = new Binding.BoolProperty();

	public Binding.BoolProperty isSectorsVisible = new Binding.BoolProperty();

	public Binding.StringProperty driftPoints = new Binding.StringProperty();

	public Binding.ColorProperty driftPointsColor = new Binding.ColorProperty();

	public Binding.FloatProperty driftPointsNormalized = new Binding.FloatProperty();

	public Binding.FloatProperty posAngle = new Binding.FloatProperty();

	public Binding.FloatProperty negAngle = new Binding.FloatProperty();

	public Binding.FloatProperty tarAngle = new Binding.FloatProperty();

	public Binding.BoolProperty isTarAngleVisible = new Binding.BoolProperty(startValue: false);

	public Binding.FloatProperty danAngle = new Binding.FloatProperty();

	public Binding.BoolProperty isDanAngleVisible = new Binding.BoolProperty(startValue: false);

	public Binding.FloatProperty tandemFactor = new Binding.FloatProperty();

	public Binding.ColorProperty tandemExtraColor = new Binding.ColorProperty();

	public Binding.ColorProperty tandemBarColor = new Binding.ColorProperty();

	/// <summary>
	/// The previous frame's controller output, used for change detection; OnSectorDiscard and
	/// PrepareForStart set drift_cur_sector to -1 to force a sector refresh.
	/// </summary>
	private sRaceXDS_Output m_prevData;

	/// <summary>
	/// The last Left or Right direction seen; PrepareForStart resets it to NotActive.
	/// </summary>
	private DriftControllerXDS.TargetSide lastTurn;

	public Binding.ListProperty sectorsInfo = new Binding.ListProperty();

	public Binding.ListProperty clipzonesInfo = new Binding.ListProperty();

	/// <summary>
	/// drift_state values for which the points text becomes an arrow; the right-hand set below
	/// works the same way.
	/// </summary>
	private readonly HashSet<int> m_xdsLeftStates = new HashSet<int>
	{
		8,
		1,
		5
	};

	private readonly HashSet<int> m_xdsRightStates = new HashSet<int>
	{
		7,
		0,
		6
	};

	public static UIXDSInfoContext instance { get; private set; }

	public DriftControllerXDS controller { get; private set; }

	public bool inRace => controller.inRace;

	public bool awaitingStart => controller.awaitingStart;

	public float scores => controller.score;

	public RaceCar tandemLeader => controller.tandemLeader;

	/// <summary>
	/// True only when the last ResetUI found sectors and this component is active and enabled.
	/// </summary>
	public bool activeXDS => isXDSActive.value && base.isActiveAndEnabled;

	/// <summary>
	/// Subscribes to the controller's discard and disqualify events, and to traction-control
	/// changes, which show an on or off text in the Start slot for 2 s.
	/// </summary>
	public void Init(DriftControllerXDS xds)
	{
		controller = xds;
		controller.Init();
		controller.onSectorDiscard += OnSectorDiscard;
		controller.onRaceDisqualify += OnRaceDisqualify;
		GameEvents.OnCarTCChanged.Subscribe(GameEventFlag.Race, delegate(GameEvents.CarTCInfo e)
		{
			ShowEvent(DriftTextEvent.Start, e.currentState ? LocalizationKeys.xds_esp_on.Localized() : LocalizationKeys.xds_esp_off.Localized(), 2f);
		});
	}

	private void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Unsubscribes from the controller, clears the static instance and discards the race through
	/// the controller.
	/// </summary>
	private void OnDestroy()
	{
		controller.onSectorDiscard -= OnSectorDiscard;
		controller.onRaceDisqualify -= OnRaceDisqualify;
		instance = null;
		DiscardRace();
	}

	protected void Update()
	{
		if (controller == null)
		{
			return;
		}
		// Runs before the race checks, so pending texts still expire outside a race.
		HideDepletedEvents();
		isResultMode.value = controller.resultMode;
		isSectorsVisible.value = sectorsInfo.count > 0 && controller.output.drift_cur_sector > 0;
		if (!controller.inRace && !controller.resultMode)
		{
			return;
		}
		// A count mismatch, for example on the first race frame after PrepareForStart cleared the
		// list, rebuilds the rows and clip zones.
		if (controller.sectors.Length != sectorsInfo.count)
		{
			ResetUI();
		}
		if (sectorsInfo.count == 0)
		{
			return;
		}
		sRaceXDS_Output output = controller.output;
		controller.IsSectorDiscarded(output.drift_cur_sector - 1);
		float driftAngle = controller.driftAngle;
		// Maps the drift angle onto -1..1 over ±80 degrees, so 40 gives 0.5 and -100 gives -1;
		// angles within ±3 degrees leave both bars at 0.
		float num = Mathf.Clamp(driftAngle / 80f, -1f, 1f);
		posAngle.value = ((driftAngle > 3f) ? num : 0f);
		negAngle.value = ((driftAngle < -3f) ? (0f - num) : 0f);
		UpdatePointsAndTargetAngleUI(ref output, num);
		// An exactly zero tandem factor shows the overtake warning for 0.5 s, but does not replace
		// a message that is still showing.
		if (controller.tandemFactor == 0f)
		{
			ShowBadEvent(Color.red, LocalizationKeys.xds_warn_overtake.Localized(), canOverrideMessage: false, 0.5f);
		}
		// All zones are updated before any failure is checked; each zone that failed this frame
		// then shows the clip message, overriding the current one.
		for (int i = 0; i < clipzonesInfo.count; i++)
		{
			((ClipZoneBindingsItem)clipzonesInfo.GetByIndex(i)).Update();
		}
		for (int j = 0; j < clipzonesInfo.count; j++)
		{
			if (((ClipZoneBindingsItem)clipzonesInfo.GetByIndex(j)).failedInCurrentFrame)
			{
				ShowBadEvent(Color.red, LocalizationKeys.xds_rsn_clip.Localized(), canOverrideMessage: true);
			}
		}
		// Maps tandemFactor 0.8..1 onto 0..1, so 0.9 gives about 0.5; anything below 0.8 clamps to
		// 0.
		float num2 = Mathf.Clamp01((controller.tandemFactor - 0.8f) / 0.19999999f);
		Color color;
		// A zero factor shows a full red bar.
		if (controller.tandemFactor == 0f)
		{
			color = Color.red;
			tandemFactor.value = 1f;
			tandemExtraColor.value = Color.Lerp(tandemExtraColor.value, Color.clear, Time.deltaTime * 10f);
		}
		else
		{
			tandemFactor.value = num2;
			// Quarter steps blend red to yellow to cyan to dark green to green; for example, 0.6
			// blends cyan toward dark green at t = 0.4.
			if (num2 < 0.25f)
			{
				color = Color.Lerp(Color.red, Color.yellow, num2 * 4f);
			}
			else if (num2 < 0.5f)
			{
				color = Color.Lerp(Color.yellow, Color.cyan, (num2 - 0.25f) * 4f);
			}
			else if (num2 < 0.75f)
			{
				color = Color.Lerp(Color.cyan, new Color(0f, 0.75f, 0f), (num2 - 0.5f) * 4f);
			}
			else
			{
				color = Color.Lerp(new Color(0f, 0.75f, 0f), new Color(0f, 1f, 0f), (num2 - 0.75f) * 4f);
			}
			tandemExtraColor.value = Color.Lerp(tandemExtraColor.value, Color.clear, Time.deltaTime * 10f);
		}
		// The factor deltaTime * 10 eases the bar colour toward its target instead of snapping to
		// it.
		tandemBarColor.value = Color.Lerp(tandemBarColor.value, color, Time.deltaTime * 10f);
		// Must run before m_prevData is overwritten, since it compares the current output with the
		// previous frame.
		GenerateEvents(ref output);
		bool updateGrid = output.drift_cur_sector != m_prevData.drift_cur_sector;
		m_prevData = output;
		FillSectorsInfo(updateGrid);
	}

	/// <summary>
	/// Sets the points text and colour, the target-angle marker (0..1, with 0.5 at centre) and its
	/// visibility, and the danger marker.
	/// </summary>
	private void UpdatePointsAndTargetAngleUI(ref sRaceXDS_Output output, float phaseAngle)
	{
		string text = "";
		bool flag = controller.IsSectorDiscarded(output.drift_cur_sector - 1);
		// By default the marker mirrors the current angle: phaseAngle 0.5 gives 0.25.
		float num = 0.5f * (1f - phaseAngle);
		bool flag2 = controller.driftAngleAbs > 3f;
		bool flag3 = false;
		// flag3 is true for left-hand target sides; lastTurn records Left or Right for both the
		// normal and the strict sides.
		if (controller.targetSide == DriftControllerXDS.TargetSide.Left || controller.targetSide == DriftControllerXDS.TargetSide.Right)
		{
			flag3 = controller.targetSide == DriftControllerXDS.TargetSide.Left;
			lastTurn = (flag3 ? DriftControllerXDS.TargetSide.Left : DriftControllerXDS.TargetSide.Right);
		}
		else if (controller.targetSide == DriftControllerXDS.TargetSide.StrictLeft || controller.targetSide == DriftControllerXDS.TargetSide.StrictRight)
		{
			flag3 = controller.targetSide == DriftControllerXDS.TargetSide.StrictLeft;
			lastTurn = (flag3 ? DriftControllerXDS.TargetSide.Left : DriftControllerXDS.TargetSide.Right);
		}
		else
		{
			flag3 = false;
		}
		DriftControllerXDS.TargetSide targetSide = DriftControllerXDS.TargetSide.NotActive;
		// Text priority: a blank sector gives empty text, a discarded sector gives "0", left or
		// right drift states give an arrow, a zero score gives empty text, and anything else gives
		// the rounded score.
		if (output.drift_cur_sector_blank)
		{
			text = "";
		}
		else if (flag)
		{
			text = "0";
		}
		else if (m_xdsLeftStates.Contains(output.drift_state))
		{
			// The arrow follows lastTurn once it is set, so a left-set state shows " >> " if
			// lastTurn is Right.
			targetSide = ((lastTurn == DriftControllerXDS.TargetSide.NotActive) ? DriftControllerXDS.TargetSide.Left : lastTurn);
		}
		else if (m_xdsRightStates.Contains(output.drift_state))
		{
			targetSide = ((lastTurn == DriftControllerXDS.TargetSide.NotActive) ? DriftControllerXDS.TargetSide.Right : lastTurn);
		}
		else if (output.drift_cur_scores == 0f)
		{
			text = "";
		}
		else
		{
			text = Mathf.RoundToInt(output.drift_cur_scores).ToString();
		}
		if (targetSide != DriftControllerXDS.TargetSide.NotActive)
		{
			float num2 = output.driftang_tar;
			// Past sector 0 the marker uses at least 20 degrees, but visibility still tests the
			// raw driftang_tar against 3.
			if (output.drift_cur_sector > 0 && num2 < 20f)
			{
				num2 = 20f;
			}
			flag2 = output.driftang_tar > 3f;
			if (targetSide == DriftControllerXDS.TargetSide.Left)
			{
				text = " << ";
				// For example, a 40 degree target puts the marker at 0.25 for Left and 0.75 for
				// Right.
				num = 0.5f * (1f - Mathf.Abs(num2) / 80f);
			}
			else
			{
				text = " >> ";
				num = 0.5f * (1f + Mathf.Abs(num2) / 80f);
			}
		}
		// A Left or Right target side overrides the marker, placing it at 0.375 for left or 0.625
		// for right, always visible.
		if (controller.targetSide == DriftControllerXDS.TargetSide.Left || controller.targetSide == DriftControllerXDS.TargetSide.Right)
		{
			num = (flag3 ? 0.375f : 0.625f);
			flag2 = true;
		}
		driftPoints.value = text;
		// The bar eases toward drift_cur_scores / 100.
		driftPointsNormalized.value = Mathf.Lerp(driftPointsNormalized.value, output.drift_cur_scores * 0.01f, Time.deltaTime * 5f);
		Color value;
		if (flag)
		{
			value = Color.red;
		}
		else
		{
			value = new Color(0.93f, 0.78f, 0.36f);
			// A positive bonusSign blends the gold colour toward green, and a negative one toward
			// red by -bonusSign; zero leaves it gold.
			value = ((!(controller.bonusSign > 0f)) ? Color.Lerp(value, Color.red, 0f - controller.bonusSign) : Color.Lerp(value, Color.green, controller.bonusSign));
		}
		driftPointsColor.value = value;
		tarAngle.value = num;
		isTarAngleVisible.value = flag2;
		bool flag4 = false;
		// The danger marker is hidden for discarded sectors; Depleted places it by lastTurn (Left
		// gives 0.625, otherwise 0.375), StrictLeft gives 0.625 and StrictRight gives 0.375.
		if (!flag)
		{
			if (controller.targetSide == DriftControllerXDS.TargetSide.Depleted)
			{
				flag4 = true;
				danAngle.value = ((lastTurn != DriftControllerXDS.TargetSide.Left) ? 0.375f : 0.625f);
			}
			else if (controller.targetSide == DriftControllerXDS.TargetSide.StrictLeft)
			{
				flag4 = true;
				danAngle.value = 0.625f;
			}
			else if (controller.targetSide == DriftControllerXDS.TargetSide.StrictRight)
			{
				flag4 = true;
				danAngle.value = 0.375f;
			}
		}
		isDanAngleVisible.value = flag4;
	}

	private string GetLastTurnString()
	{
		// NotActive and Right both give " >> ".
		return (lastTurn != DriftControllerXDS.TargetSide.Left) ? " >> " : " << ";
	}

	protected void OnRaceDisqualify(SyncMultiplayer.DisqualifyReason reason)
	{
	}

	/// <summary>
	/// Writes the discard reason directly for 2 s, bypassing ShowBadEvent's override rule, and
	/// forces the next Update to treat the sector as changed so the rows are recoloured.
	/// </summary>
	protected void OnSectorDiscard(SyncMultiplayer.DisqualifyReason reason)
	{
		badEventText.value = LocalizationKeys.xds_rsn_.AddLocalized(reason.ToString().ToLower());
		badEventColor.value = new Color(1f, 0f, 0f);
		m_badEventHideTime = Time.time + 2f;
		m_prevData.drift_cur_sector = -1;
	}

	/// <summary>
	/// Called after Update has stored the current output in m_prevData; rows before the last are
	/// sectors, and the last row shows the total.
	/// </summary>
	private void FillSectorsInfo(bool updateGrid)
	{
		_ = controller.xds;
		for (int i = 0; i < m_prevData.num_drift_sectors - 1; i++)
		{
			SectorBindingsItem sectorBindingsItem = (SectorBindingsItem)sectorsInfo.GetByIndex(i);
			// drift_cur_sector counts from 1: a value of 2 marks rows 0 and 1 as active.
			sectorBindingsItem.active.value = i < m_prevData.drift_cur_sector;
			sRaceXDS_DriftSector info = controller.sectors[i].info;
			float mid_score = info.mid_score;
			sectorBindingsItem.sector.value = "S" + (i + 1);
			if (info.isblank)
			{
				sectorBindingsItem.points.value = " - BLANK -";
				continue;
			}
			Binding.StringProperty stringProperty = sectorBindingsItem.points;
			// Text is mid_score × max_scores over 100 × max_scores; for example, 50 and 0.2 give
			// "10.0/20.0", and a discarded sector shows 0.0 earned.
			float num = (controller.IsSectorDiscarded(i) ? 0f : (mid_score * info.max_scores));
			string text = num.ToString("0.0") + "/";
			num = 100f * info.max_scores;
			stringProperty.value = text + num.ToString("0.0");
		}
		SectorBindingsItem sectorBindingsItem2 = (SectorBindingsItem)sectorsInfo.GetByIndex(m_prevData.num_drift_sectors - 1);
		sectorBindingsItem2.active.value = m_prevData.drift_cur_sector == m_prevData.num_drift_sectors;
		sectorBindingsItem2.points.value = DriftControllerXDS.ConvertScoresToResultString(scores);
		if (updateGrid)
		{
			// The zero-based current sector; when it is the total row, that row takes a copy of
			// every clip zone.
			int num2 = m_prevData.drift_cur_sector - 1;
			if (num2 == sectorsInfo.count - 1)
			{
				sectorBindingsItem2.SetClipzonesInfo(clipzonesInfo);
			}
			if (num2 >= 0 && num2 < sectorsInfo.count)
			{
				SectorBindingsItem sectorBindingsItem3 = (SectorBindingsItem)sectorsInfo.GetByIndex(num2);
				sRaceXDS_DriftSector info2 = controller.sectors[num2].info;
				string text2 = ((num2 == sectorsInfo.count - 1) ? LocalizationKeys.xds_finish.Localized() : sectorBindingsItem3.sector.value);
				// The sector-change text is the row name, or the finish label for the last row,
				// with " Blank" added when the sector's max_scores is 0.
				ShowEvent(DriftTextEvent.SectorChange, text2 + ((info2.max_scores == 0f) ? " Blank" : ""));
			}
			for (int j = 0; j < m_prevData.num_drift_sectors - 1; j++)
			{
				SectorBindingsItem sectorBindingsItem4 = (SectorBindingsItem)sectorsInfo.GetByIndex(j);
				// The current sector gets full alpha and the others 0.65; discarded sectors show
				// red points.
				float num3 = ((j == m_prevData.drift_cur_sector - 1) ? 1f : 0.65f);
				Color value = (controller.IsSectorDiscarded(j) ? Color.red : Color.white);
				value.a = num3;
				sectorBindingsItem4.pointsColor.value = value;
				value = Color.white;
				value.a = num3;
				sectorBindingsItem4.color.value = value;
			}
			return;
		}
		// Without a sector change, only the current sector's points colour is refreshed, at full
		// alpha, and the total row is skipped.
		int num4 = m_prevData.drift_cur_sector - 1;
		if (num4 >= 0 && num4 < sectorsInfo.count - 1)
		{
			SectorBindingsItem sectorBindingsItem5 = (SectorBindingsItem)sectorsInfo.GetByIndex(num4);
			Color value2 = (controller.IsSectorDiscarded(num4) ? Color.red : Color.white);
			sectorBindingsItem5.pointsColor.value = value2;
		}
	}

	/// <summary>
	/// Rebuilds one row per sector except the last, plus an unnamed total row, and seeds m_prevData
	/// with the current output. It must run before UpdateClipzonesUI, which attaches zones to rows
	/// by index.
	/// </summary>
	private void ResetUI()
	{
		sectorsInfo.Clear();
		sRaceXDS_Output output = controller.output;
		m_prevData = output;
		for (int i = 0; i < controller.sectors.Length - 1; i++)
		{
			sectorsInfo.Add(new SectorBindingsItem("S" + (i + 1)));
		}
		sectorsInfo.Add(new SectorBindingsItem(""));
		isXDSActive.value = controller.sectors.Length != 0;
		isTandemMode.value = controller.tandemLeader != null;
		ShowEvent(DriftTextEvent.Start, LocalizationKeys.xds_esp_on.Localized());
		UpdateClipzonesUI();
	}

	/// <summary>
	/// Each item object is shared by the flat list and its sector's row, so updating the flat list
	/// also updates the row's bindings; zones with an out-of-range sector appear only in the flat
	/// list.
	/// </summary>
	public void UpdateClipzonesUI()
	{
		clipzonesInfo.Clear();
		for (int i = 0; i < controller.clippingObjects.Count; i++)
		{
			ClipZoneBindingsItem clipZoneBindingsItem = new ClipZoneBindingsItem(controller.clippingObjects[i]);
			clipzonesInfo.Add(clipZoneBindingsItem);
			int sector = controller.clippingObjects[i].sector;
			if (sector >= 0 && sector < sectorsInfo.count)
			{
				((SectorBindingsItem)sectorsInfo.GetByIndex(sector)).clipzonesInfo.Add(clipZoneBindingsItem);
			}
		}
	}

	public void SetupTandemLead(RaceCar leadCar)
	{
		controller.SetupTandemLead(leadCar);
	}

	protected void GenerateEvents(ref sRaceXDS_Output output)
	{
		// Clearing the contact flag here stops the contact warning from replacing this message in
		// the same frame.
		if (controller.bonusSign < 0f)
		{
			ShowBadEvent(Color.Lerp(Color.red, Color.yellow, 0.5f), LocalizationKeys.xds_rsn_badclipzone.Localized(), canOverrideMessage: true, 0.1f);
			controller.isContactDetected = false;
		}
		if (controller.isContactDetected)
		{
			ShowBadEvent(Color.Lerp(Color.red, Color.yellow, 0.5f), LocalizationKeys.xds_warn_contact.Localized(), canOverrideMessage: true, 1f);
			controller.isContactDetected = false;
		}
		bool flag = controller.IsSectorDiscarded(output.drift_cur_sector - 1);
		// Warnings apply only inside a current, non-blank, non-discarded sector; a hide time of
		// 0.001 s lets them vanish on the next frame unless they are shown again.
		if (!flag && !output.drift_cur_sector_blank && output.drift_cur_sector >= 0)
		{
			if (output.correction_factor > 0f)
			{
				ShowBadEvent(new Color(1f, 0f, 0f, output.correction_factor), LocalizationKeys.xds_warn_correction.Localized(), canOverrideMessage: false, 0.001f);
			}
			float currentMinSpeed = controller.GetCurrentMinSpeed();
			if (controller.car.carX.speedKMH < currentMinSpeed + 20f)
			{
				// Within 20 km/h above the minimum speed, the colour goes from red to yellow; 10
				// km/h above gives t = 0.5, and a speed below the minimum clamps to red.
				float t = (controller.car.carX.speedKMH - currentMinSpeed) / 20f;
				ShowBadEvent(Color.Lerp(Color.red, Color.yellow, t), LocalizationKeys.xds_warn_lowspeed.Localized(), canOverrideMessage: false, 0.001f);
			}
		}
		if (output.drift_init_time != 0f)
		{
			if (m_prevData.drift_init_time != output.drift_init_time)
			{
				ShowEvent(DriftTextEvent.SideChange, LocalizationKeys.xds_initiation_time.LocalizedFormat(output.drift_init_time.ToString("0.00")));
			}
			if (m_prevData.drift_init_max_spd != output.drift_init_max_spd)
			{
				ShowEvent(DriftTextEvent.Start, LocalizationKeys.xds_initiation_speed.LocalizedFormat(output.drift_init_max_spd.ToString("0")));
				// Only a follower shows the sync score; a factor of 0.85 shows "85".
				if (!controller.isSelfTandemLeader)
				{
					syncSCValue.value = (output.last_init_syncfactor * 100f).ToString("0");
					syncSCColor.value = Color.Lerp(Color.yellow, Color.green, output.last_init_syncfactor);
					m_eventSyncSCHideTime = Time.time + 2f;
				}
			}
		}
		if (m_prevData.drift_transfer_time_last != output.drift_transfer_time_last)
		{
			ShowEvent(DriftTextEvent.SideChange, LocalizationKeys.xds_initiation_time.LocalizedFormat(output.drift_transfer_time_last.ToString("0.00")));
		}
		// isSideChanged is consumed here, so each side change shows its sync score once.
		if (!controller.isSelfTandemLeader && controller.isSideChanged)
		{
			controller.isSideChanged = false;
			syncSCValue.value = (output.last_transfer_syncfactor * 100f).ToString("0");
			syncSCColor.value = Color.Lerp(Color.yellow, Color.green, output.last_transfer_syncfactor);
			m_eventSyncSCHideTime = Time.time + 2f;
		}
	}

	/// <summary>
	/// Clears each slot's text once its time has passed and sets the time back to 0; badEventColor
	/// keeps its value.
	/// </summary>
	protected void HideDepletedEvents()
	{
		if (m_eventStartHideTime != 0f && Time.time > m_eventStartHideTime)
		{
			startText.value = "";
			m_eventStartHideTime = 0f;
		}
		if (m_eventSyncSCHideTime != 0f && Time.time > m_eventSyncSCHideTime)
		{
			syncSCValue.value = "";
			m_eventSyncSCHideTime = 0f;
		}
		if (m_eventChangeHideTime != 0f && Time.time > m_eventChangeHideTime)
		{
			changeText.value = "";
			m_eventChangeHideTime = 0f;
		}
		if (m_badEventHideTime != 0f && Time.time > m_badEventHideTime)
		{
			badEventText.value = "";
			m_badEventHideTime = 0f;
		}
		if (m_sectorHideTime != 0f && Time.time > m_sectorHideTime)
		{
			sectorText.value = "";
			m_sectorHideTime = 0f;
		}
	}

	/// <summary>
	/// A pending message blocks any message that cannot override it. A time of 0 sets the text
	/// without touching the hide time, so the text stays until a pending timer expires or another
	/// message replaces it.
	/// </summary>
	public void ShowBadEvent(Color color, string text, bool canOverrideMessage, float time = 2f)
	{
		if (m_badEventHideTime == 0f || canOverrideMessage)
		{
			if (time != 0f)
			{
				m_badEventHideTime = Time.time + time;
			}
			badEventText.value = text;
			badEventColor.value = color;
		}
	}

	/// <summary>
	/// Always overwrites the chosen slot and restarts its timer, 2 s by default.
	/// </summary>
	protected void ShowEvent(DriftTextEvent evt, string text, float time = 2f)
	{
		switch (evt)
		{
		case DriftTextEvent.Start:
			startText.value = text;
			m_eventStartHideTime = Time.time + time;
			break;
		case DriftTextEvent.SideChange:
			changeText.value = text;
			m_eventChangeHideTime = Time.time + time;
			break;
		case DriftTextEvent.SectorChange:
			sectorText.value = text;
			m_sectorHideTime = Time.time + time;
			break;
		}
	}

	/// <summary>
	/// Clearing the lists makes the next in-race Update see a count mismatch and call ResetUI; -1
	/// forces the first sector comparison to register a change.
	/// </summary>
	public void PrepareForStart(float startCountdownTime = 0f)
	{
		sectorsInfo.Clear();
		clipzonesInfo.Clear();
		controller.PrepareForStart(startCountdownTime);
		m_prevData.drift_cur_sector = -1;
		isXDSActive.value = false;
		driftPointsNormalized.value = 0f;
		driftPoints.value = string.Empty;
		isTarAngleVisible.value = false;
		isDanAngleVisible.value = false;
		lastTurn = DriftControllerXDS.TargetSide.NotActive;
	}

	/// <summary>
	/// Finishes the race in the controller and marks XDS inactive; the result can still be shown
	/// while controller.resultMode is set.
	/// </summary>
	public void HoldResult()
	{
		controller.FinishRace();
		isXDSActive.value = false;
	}

	public void DiscardRace()
	{
		controller.DiscardRace();
		isXDSActive.value = false;
	}
}
