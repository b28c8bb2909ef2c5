/*
 * Base race HUD shared by the per-mode subclasses; GetContext preloads the subclass matching the
 * race mode. On activation, Init takes the user car from the main race state, hands its
 * DriftController to the combo and angle widgets, and points the speedometer, minimap and mirror
 * at the car. Camera car switches retarget those three views. Each frame the mouse code toggles a
 * steering lock, feeds the bound steering value while locked, and shows the cursor only for five
 * real-time seconds after mouse activity; deactivation, destruction and escape restore a visible,
 * unlocked cursor.
 */
using Binding.Base;
using GameInput;
using Rewired;
using UnityEngine;
using Binding;
using DB;

namespace HUD
{
	public class UIRaceModeContext : BaseBindingBehaviourTarget
	{
		[System.NonSerialized]
		private readonly StringProperty m_timer = new StringProperty();

		[System.NonSerialized]
		private readonly IntProperty m_driftPoints = new IntProperty(0);

		[System.NonSerialized]
		private readonly BoolProperty m_wrongWay = new BoolProperty(false);

		public bool wrongWay
		{
			get {  return m_wrongWay.value; }
			set {  m_wrongWay.value = value; }
		}

		[DI.Dependency]
		protected GamePrefs m_gamePrefs;

		[DI.Dependency]
		protected BaseModel m_model;

		protected RaceCar m_userCar;
		public RaceCar userCar => m_userCar;

		protected DriftController m_driftController;
		public UIRaceSpeedometerContext speedometr { get; private set; }
		public UIRacePointsComboContext raceDpAction { get; private set; }
		public UIHUDDriftAnglesContext driftAngles { get; private set; }


		/// <summary> Блокировка курсора за игровым экраном</summary>
		private readonly BoolProperty mouseLocked = new BoolProperty();
		/// <summary>
		/// Bound steering value in -1..1, written only while the mouse is locked, with
		/// mouseDeadZone alongside it.
		/// </summary>
		private readonly FloatProperty mouse = new FloatProperty();
		private readonly FloatProperty mouseDeadZone = new FloatProperty(0f);

		public UIRearviewMirrorContext rearviewMirror { get; private set; }

		/// <summary> Таймер, что курсор еще виден (в реал тайме) </summary>
		private float m_cursorMoveTime;
		private Mouse m_mouse;
		InputSettings.Parameters m_inputParams = null;

		/// <summary> Время, после которого курсор будет охотиться на пользователя (в реал тайме) </summary>
		const float m_cursorHideTime = 5.0f;

		public void SetTimer(float? timer)
		{
			m_timer.value = UIUtils.TimeToHMSMString(timer);
		}


		public void SetDriftPoints(int points)
		{
			m_driftPoints.value = points;
		}

		public void UpdateWrongWay()
		{
			// With no user car, the last wrong-way value stays.
			if (m_userCar != null)
			{
				wrongWay = m_userCar.wrongWay;
			}
		}

		public void RefreshDriftPointAction(int dp)
		{
			if (raceDpAction)
			{
				raceDpAction.Refresh(dp);
			}
		}

		protected virtual void Awake()
		{
			// Child widgets are looked up once. Any of them may be missing, so the methods in this
			// class check them before use.
			speedometr = GetComponentInChildren<UIRaceSpeedometerContext>();
			raceDpAction = GetComponentInChildren<UIRacePointsComboContext>();
			driftAngles = GetComponentInChildren<UIHUDDriftAnglesContext>();
			rearviewMirror = GetComponentInChildren<UIRearviewMirrorContext>();
		}

		protected virtual void Start()
		{
			if (CameraSwitch.instance)
			{
				// Subscribed here and removed in OnDestroy, so a destroyed HUD no longer receives
				// car switches.
				CameraSwitch.instance.onSwitchCar += OnSwitchCar;
			}
		}

		protected override void OnDestroy()
		{
			if (CameraSwitch.instance)
			{
				CameraSwitch.instance.onSwitchCar -= OnSwitchCar;
			}
			// Destruction leaves the cursor visible and unlocked.
			SetCursor(true);
			base.OnDestroy();
		}

		protected virtual void OnSwitchCar(RaceCar raceCar)
		{
			if (speedometr)
			{
				speedometr.SetCar(raceCar);
			}

			// The minimap is fetched from the owner on every switch rather than cached.
			var mapContext = owner.Get<UIHUDMiniMapContext>();
			if (mapContext)
			{
				mapContext.SetCar(raceCar);
			}

			if (rearviewMirror)
			{
				rearviewMirror.SetRaceCar(raceCar);
			}
		}
		
		protected virtual void Update()
		{
			MouseUpdate();
		}

		protected virtual void FixedUpdate()
		{
			MouseFixedUpdate();
		}

		/// <summary>
		/// Needs a state whose userCar is set, since the car's components are read right away. The
		/// final OnSwitchCar makes the views follow the user car before any camera switch happens.
		/// </summary>
		public void Init(BaseRaceState state)
		{
			m_userCar = state.userCar;
			m_driftController = m_userCar.GetComponent<DriftController>();
			if (raceDpAction)
			{
				raceDpAction.Init(m_driftController);
			}

			if (driftAngles)
			{
				driftAngles.Init(m_gamePrefs.globals, m_driftController);
			}

			OnSwitchCar(m_userCar);
		}
		
		protected override void OnActivate()
		{
			base.OnActivate();
			Init(States.mainCurrent as BaseRaceState);
			// m_mouse is assigned after Init; IsMouseActive reads it every frame from Update.
			m_mouse = ReInput.controllers.Mouse;
		}

		protected override void OnDeactivate()
		{
			SetCursor(true);
			base.OnDeactivate();
		}

		protected override bool OnEscape()
		{
			// The cursor is shown first; because it is visible, SetCursor picks an unlocked state
			// even while the lock is on. If the mouse was locked, this escape only unlocks it and
			// reports the escape as handled.
			SetCursor(true);
			if (mouseLocked.value)
			{
				mouseLocked.value = false;
				return true;
			}
			return false;
		}

		[GameHotkey(ActionType.NavBack)]
		public void ShowPauseMenu()
		{
			// The pause menu opens only when neither the owner nor this context handled escape. So
			// with the mouse locked, the first press just unlocks it.
			if (!owner.HandleEscape() && !OnEscape())
			{
				InGameMenuState.Show();
			}
		}

		public static UIRaceModeContext GetContext(ContextOwner contextOwner, BaseRaceModeState state)
		{
			// Freeride and Dyno share one context, and any mode not listed gets the base class.
			switch (state.raceMode)
			{
				case RaceMode.Drift:
					return contextOwner.Preload<UIRaceDriftModeContext>();
				case RaceMode.TimeAttack:
					return contextOwner.Preload<UIRaceTimeModeContext>();
				case RaceMode.XDS:
					return contextOwner.Preload<UIRaceXDSModeContext>();
				case RaceMode.NetworkFreeride:
					return contextOwner.Preload<UIRaceNetworkModeContext>();
				case RaceMode.Freeride:
				case RaceMode.Dyno:
					return contextOwner.Preload<UIRaceFreerideModeContext>();
				case RaceMode.HalloweenEvent:
					return contextOwner.Preload<UIRaceCustomEventModeContext>();
				default:
					return contextOwner.Preload<UIRaceModeContext>();
			}
		}

		private void MouseFixedUpdate()
		{
			var manager = InputManager.instance;
			// In polling mode the lock toggle is skipped.
			if (manager.pollingMode)
			{
				return;
			}
			if (manager.IsActionPressed(ActionType.HideMouse))
			{
				// Each time the HideMouse action is reported pressed, the lock flips.
				mouseLocked.value = !mouseLocked.value;
			}
		}

		private void MouseUpdate()
		{
			// Input parameters are fetched once, on the first update.
			if (m_inputParams == null)
			{
				m_inputParams = InputManager.settings.Params;
			}

			// The steering value and dead zone are written only while locked. When unlocked they
			// keep their last values.
			if (mouseLocked.value)
			{
				var bindInfo = InputManager.instance.GetActionActiveBind(ActionType.Turn);
				if (bindInfo != null)
				{
					// A mouse bind's 0..1 value is stretched to -1..1, so 0.75 becomes 0.5 and 0
					// becomes -1. Other devices pass their raw value.
					mouse.value = bindInfo.deviceInfo.type == ControllerType.Mouse
						? 2 * bindInfo.GetValueAsFloat() - 1
						: bindInfo.GetRAWValueAsFloat();
					mouseDeadZone.value = m_inputParams.steeringDeadzone;
				}
				else
				{
					mouse.value = 0;
					mouseDeadZone.value = 0;
				}
			}


			if (IsMouseActive())
			{
				ResetCursorTime();
			}

			// The cursor is visible only when unlocked and activity happened within
			// m_cursorHideTime real seconds. Activity at 100.0 keeps it visible at 104.9 and hides
			// it at 105.0. Before any activity the reference time is 0.
			SetCursor(!mouseLocked.value && Time.realtimeSinceStartup - m_cursorMoveTime < m_cursorHideTime);
		}

		private void ResetCursorTime()
		{
			m_cursorMoveTime = Time.realtimeSinceStartup;
		}

		private void SetCursor(bool newVisibleStatus)
		{
			// The cursor is locked only when the steering lock is on and the cursor is being
			// hidden.
			var newLockState = (mouseLocked.value && !newVisibleStatus) ? CursorLockMode.Locked : CursorLockMode.None;
			// Skips writing Cursor state when nothing would change.
			if (Cursor.visible == newVisibleStatus && Cursor.lockState == newLockState)
			{
				return;
			}

			Cursor.visible = newVisibleStatus;
			Cursor.lockState = newLockState;
		}

		private bool IsMouseActive()
		{
			// При блокировке мыши в пределах окна - у нас всегда ее движения нулевые.
			if (mouseLocked.value)
			{
				return false;
			}

			// Нажатая кнопка - активность.
			if (m_mouse.GetAnyButton())
			{
				return true;
			}

			// Любое значительное движение мыши - активность.
			float squareScreenDelta = m_mouse.screenPositionDelta.sqrMagnitude;
			// Compares squared lengths to avoid a square root. A delta of (2, 2) gives 8 and is
			// ignored, while (3, 0) gives 9 and counts as activity.
			float squareThreshold = 8.99f;
			if (squareScreenDelta > squareThreshold)
			{
				return true;
			}

			// Нет активных действий - неактивность.
			return false;
		}
	}
}
