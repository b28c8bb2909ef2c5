using GameInput;
using PelvaLix;
using UnityEngine;

// The local player's driving: each physics step reads the driving actions (Accelerate, Brake, HandBrake, Clutch,
// Turn, GearUp/GearDown, ResetCar) from the input manager and drives the car's physics (carX). It sits on the
// player's car. Blocked (spectating, result screens) it parks the car. It also feeds the wheel's force feedback and the
// pad's rumble from the car; disabled (menus, pause) or blocked, those effects stop.
public class PlayerCarControl : MonoBehaviour
{
    public static PlayerCarControl instance { get; private set; }

    private RaceCar m_car;
    private bool m_blocked;
    private SteeringMode? m_appliedMode;
    private int m_appliedAssist = -1;
    private GamePrefs m_prefs;
    private WheelForceFeedbackSupport m_ffb;

    private const float ImpactFullSpeed = 20f;     // closing speed (m/s) of a full-strength impact
    private const float SurfaceFullSpeed = 20f;    // speed (m/s) of full surface rumble

    // The player asked for the next camera view (NextCamera action); the camera switcher listens.
    public event System.Action onNextCameraRequested;
    // The player asked to be put back on the road (ResetCar action); the race state repositions the car.
    public event System.Action<RaceCar> onResetCarRequested;

    public RaceCar car
    {
        get { return m_car; }
    }

    public bool isBlocked => m_blocked;

    public void SetCar(RaceCar newCar)
    {
        m_car = newCar;
    }

    public void SetBlockControl(bool block)
    {
        m_blocked = block;
        if (block)
        {
            Park();
            if (InputManager.instance)
                InputManager.instance.StopAllVibro();
            if (feedback)
                feedback.StopFFBEffects();
        }
    }

    // Polled each physics step (by this control, and by the spectator's HUD while watching): a NextCamera press
    // asks the camera switcher for the next view, once a step.
    public void FixedUpdateCameraSwitch()
    {
        var input = InputManager.instance;
        if (m_cameraPollFrame == Time.frameCount)
            return;
        m_cameraPollFrame = Time.frameCount;
        if (input != null && input.IsActionPressed(ActionType.NextCamera))
            onNextCameraRequested?.Invoke();
    }

    private int m_cameraPollFrame = -1;

    private void Awake()
    {
        instance = this;
        if (m_car == null)
            m_car = GetComponent<RaceCar>();
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    private void OnEnable()
    {
        if (InputManager.instance)
            InputManager.instance.EnableAllInputFX();
    }

    private void OnDisable()
    {
        // the menus leave stopping the input effects to the control (BaseMenuState)
        if (InputManager.instance)
            InputManager.instance.StopAllInputFX();
        // menus disable the control: leave the car without pedals held
        Car carX = m_car != null ? m_car.carX : null;
        if (carX != null)
        {
            carX.accelerate = 0f;
            carX.brake = 0f;
            carX.clutch = 0f;
        }
    }

    private void FixedUpdate()
    {
        FixedUpdateCameraSwitch();
        Car carX = m_car != null ? m_car.carX : null;
        if (carX == null)
            return;
        if (m_blocked)
        {
            Park();
            return;
        }

        var input = InputManager.instance;
        if (input == null)
            return;

        ApplyControlsSetup(input);

        var settings = InputManager.settings != null ? InputManager.settings.Params : null;
        bool automatic = settings == null || settings.automaticGearboxEnabled;
        carX.gearShifting = automatic ? GearShiftType.Automatic : GearShiftType.Manual;
        carX.autoClutch = settings == null || settings.automaticClutchEnabled;

        carX.accelerate = input.GetActionValue(ActionType.Accelerate);
        carX.brake = input.GetActionValue(ActionType.Brake);
        carX.handbrake = input.GetActionValue(ActionType.HandBrake);
        carX.clutch = carX.autoClutch ? 0f : input.GetActionValue(ActionType.Clutch);
        carX.SetSteer(input.GetActionValue(ActionType.Turn));

        if (!automatic)
        {
            if (input.IsActionPressed(ActionType.GearUp))
                carX.gear = carX.gear + 1;
            if (input.IsActionPressed(ActionType.GearDown))
                carX.gear = carX.gear - 1;
        }

        if (input.IsActionPressed(ActionType.ResetCar))
            onResetCarRequested?.Invoke(m_car);
        FeedEffects(carX);
    }

    private WheelForceFeedbackSupport feedback => m_ffb ? m_ffb : (m_ffb = DI.DependencyInjector.Resolve<WheelForceFeedbackSupport>());

    // The self-aligning moment of the steering on the wheel, and the loose ground under the front wheels (grass, any
    // other off-track surface as gravel), stronger with speed.
    private void FeedEffects(Car carX)
    {
        if (!feedback)
            return;
        feedback.SetConstantForce(carX.steerAlignMom);
        float grass = 0f, gravel = 0f;
        float k = 0.5f * Mathf.Clamp01(carX.speedMPS / SurfaceFullSpeed);
        for (int i = 0; i < 2; i++)
        {
            CARXSurfaceTemplate surface = carX.GetWheel((WheelIndex)i).GetUserData(out int id) ? CarXSurfaceManager.Get(id) : null;
            if (surface == null || surface.isTrack)
                continue;
            if (surface.name == "Grass")
                grass += k;
            else
                gravel += k;
        }
        // every step: at 0 it also ends the pad's surface rumble
        feedback.PlayGrassSurfaceEffect(grass);
        if (gravel > 0f)
            feedback.PlayGravelSurfaceEffect(gravel);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!m_blocked && isActiveAndEnabled && feedback)
            feedback.PlayImpactEffect(Mathf.Clamp01(collision.relativeVelocity.magnitude / ImpactFullSpeed));
    }

    private void Park()
    {
        Car carX = m_car != null ? m_car.carX : null;
        if (carX == null)
            return;
        carX.accelerate = 0f;
        carX.brake = 0f;
        carX.handbrake = 1f;
        carX.SetSteer(0f);
    }

    // Steering help of the engine: the preset of the steering device (ControlsSetup) and the player's assist choice.
    private void ApplyControlsSetup(InputManager input)
    {
        SteeringMode mode;
        switch (input.lastSteeringDeviceType)
        {
            case GameInput.DeviceType.Wheel:
                mode = SteeringMode.SteeringWheel;
                break;
            case GameInput.DeviceType.Gamepad:
                mode = SteeringMode.Gamepad;
                break;
            default:
                mode = SteeringMode.Keyboard;
                break;
        }
        if (m_appliedMode != mode)
        {
            m_appliedMode = mode;
            m_appliedAssist = -1;
            var setup = ControlsSetup.instance;
            if (setup != null && setup.defaults != null)
                setup.SetCustom(mode);
        }

        if (m_prefs == null)
            m_prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        var prefs = m_prefs;
        if (prefs != null && prefs.globals != null)
        {
            int assist = prefs.globals.steeringAssistent == PrefsModels.GlobalModel.SteeringAssist.None ? 0 : 1;
            if (assist != m_appliedAssist)
            {
                m_appliedAssist = assist;
                Simulator.SetParamInt(ParamInt.SteeringAssist, assist);
            }
        }
    }
}
