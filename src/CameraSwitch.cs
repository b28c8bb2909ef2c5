using System;
using System.Collections.Generic;
using Binding.Base;
using GameInput;
using PelvaLix;
using UnityEngine;

// The race camera rig: one object holding the views (BaseCamera components) and, below it, the main camera. Exactly
// one view is enabled; all of them look at the same car. Views are grouped: race views the player cycles
// (NextCamera), the TV follow view, replay views, the photo camera and the free camera. A bare rig (no views placed)
// gets the standard set, as the rig prefab holds them.
public class CameraSwitch : MonoBehaviour
{
    public enum ECameraType
    {
        Race,
        Follow,
        Replay,
        PhotoSession,
        Free
    }

    private const string BumperPointTag = "CameraBumper";

    public static CameraSwitch instance { get; private set; }

    public event Action<ECameraType> onCameraChanged;
    public event Action<RaceCar> onSwitchCar;

    [SerializeField]
    private List<BaseCamera> m_raceCameras = new List<BaseCamera>();
    [SerializeField]
    private List<BaseCamera> m_replayCameras = new List<BaseCamera>();
    [SerializeField]
    private BaseCamera m_followCamera;
    [SerializeField]
    private BaseCamera m_photoSessionCamera;
    [SerializeField]
    private BaseCamera m_freeCamera;

    private readonly List<BaseCamera> m_all = new List<BaseCamera>();
    // main cameras of the scenes the race replaced (the garage's, kept loaded here), off while the rig is there
    private readonly List<Camera> m_replacedMainCameras = new List<Camera>();
    // what callers said about a car's view (InformChangeCameraView) while the camera is not on that car: {outside, front}
    private readonly Dictionary<Car, bool[]> m_informedViews = new Dictionary<Car, bool[]>();
    private readonly List<BaseBindingBehaviourTarget> m_hiddenByFreeCamera = new List<BaseBindingBehaviourTarget>();

    private ECameraType m_type = ECameraType.Race;
    private int m_index;
    private BaseCamera m_current;
    private RaceCar m_car;
    private PlayerCarControl m_control;
    private UIFreeCamContext m_freeCamUI;
    private bool m_controlBlockedByFreeCamera;
    private GamePrefs m_prefs;

    public ECameraType cameraType => m_type;
    public int cameraIndex => m_index;
    public BaseCamera currentCamera => m_current;
    public bool isFreeCamera => m_type == ECameraType.Free;

    private void Awake()
    {
        instance = this;
        m_prefs = DI.DependencyInjector.Resolve<GamePrefs>();

        // before the views wake: they take Camera.main as theirs
        EnsureMainCamera();
        ReplaceMainCamera();
        CollectCameras();
        if (m_all.Count == 0)
        {
            BuildStandardRig();
            CollectCameras();
        }
        foreach (BaseCamera cam in m_all)
            cam.enabled = false;
        ActivateCamera(ECameraType.Race, SavedRaceCamera());
    }

    private void OnDestroy()
    {
        foreach (Camera cam in m_replacedMainCameras)
        {
            if (cam != null)
                cam.enabled = true;
        }
        if (m_control != null)
            m_control.onNextCameraRequested -= NextCamera;
        if (instance == this)
            instance = null;
    }

    private void Update()
    {
        HookPlayerControl();
        if (m_car == null && m_control != null && m_control.car != null)
            SetCar(m_control.car, true);

        if (m_type == ECameraType.Free && m_freeCamUI != null && UnityEngine.Input.GetKeyDown(KeyCode.Space))
            m_freeCamUI.AddCameraPoint();

        // the game is paused: the input actions are updated per frame then
        if (Time.timeScale == 0f)
            ReadFreeCameraToggle();
    }

    private void FixedUpdate()
    {
        ReadFreeCameraToggle();
    }

    // ---- car ----

    public RaceCar GetCar()
    {
        return m_car;
    }

    // All views follow car; with resetCamera they jump to it instead of easing over.
    public void SetCar(RaceCar car, bool resetCamera = true)
    {
        m_car = car;
        EnsureBumperPoint(car);
        foreach (BaseCamera cam in m_all)
            cam.SetTarget(car);
        if (resetCamera && m_current != null)
            m_current.ResetInterpolation();
        if (car != null && car.carX != null)
            m_informedViews.Remove(car.carX);

        onSwitchCar?.Invoke(car);
        onCameraChanged?.Invoke(m_type);
    }

    // The followed car was moved to another place (network resync): jump there.
    public void UpdateNetworkTrack()
    {
        if (m_current != null)
            m_current.ResetInterpolation();
    }

    // A caller (spectating) tells what the view of car is now; its sounds re-read their camera parameters.
    public void InformChangeCameraView(Car car, bool outsideView, bool frontStaticView)
    {
        if (car != null)
            m_informedViews[car] = new[] { outsideView, frontStaticView };
        onCameraChanged?.Invoke(m_type);
    }

    // Is car seen from outside (anything but the cockpit of that car)?
    public bool CheckForOutsideView(Car car)
    {
        if (!IsCameraOn(car) && car != null && m_informedViews.TryGetValue(car, out bool[] view))
            return view[0];
        return !(IsCameraOn(car) && m_current is CARXCockpitCamera);
    }

    // Is car seen from a fixed point on its front (bumper view)?
    public bool CheckForFrontStaticView(Car car)
    {
        if (!IsCameraOn(car) && car != null && m_informedViews.TryGetValue(car, out bool[] view))
            return view[1];
        return IsCameraOn(car) && m_current is StaticCamera;
    }

    // ---- views ----

    // The player's next race view (NextCamera action, through PlayerCarControl).
    public void NextCamera()
    {
        if (m_type != ECameraType.Race)
            return;
        ActivateCamera(ECameraType.Race, m_index + 1);
    }

    public void ActivateFollowCamera()
    {
        ActivateCamera(ECameraType.Follow, 0);
    }

    public void ActivateReplayCamera()
    {
        ActivateCamera(ECameraType.Replay, m_type == ECameraType.Replay ? m_index : 0);
    }

    public void NextReplayCamera()
    {
        ActivateCamera(ECameraType.Replay, m_type == ECameraType.Replay ? m_index + 1 : 0);
    }

    public void ActivatePhotoSessionCamera()
    {
        ActivateCamera(ECameraType.PhotoSession, 0);
    }

    // Back to the player's race view.
    public void ResetCamera()
    {
        ActivateCamera(ECameraType.Race, SavedRaceCamera());
    }

    public void ActivateCamera(ECameraType type, int index)
    {
        List<BaseCamera> list = CamerasOf(type);
        if (list.Count == 0)
        {
            type = ECameraType.Race;
            list = CamerasOf(type);
            if (list.Count == 0)
                return;
        }
        index = ((index % list.Count) + list.Count) % list.Count;

        if (m_type == ECameraType.Free && type != ECameraType.Free)
            LeaveFreeMode();

        BaseCamera cam = list[index];
        m_type = type;
        m_index = index;
        if (cam != m_current)
        {
            if (m_current != null)
                m_current.enabled = false;
            m_current = cam;
            cam.enabled = true;
            cam.ResetInterpolation();
        }

        if (type == ECameraType.Race && m_prefs != null && m_prefs.globals != null && m_prefs.globals.lastCameraId != index)
        {
            m_prefs.globals.lastCameraId = index;
            m_prefs.globals.Save();
        }

        onCameraChanged?.Invoke(type);
    }

    // ---- free camera ----

    public void AttachUI(UIFreeCamContext ui)
    {
        m_freeCamUI = ui;
    }

    // Leaves the free camera: back on the car.
    public void AttachCam()
    {
        if (m_type == ECameraType.Free)
            ResetCamera();
    }

    public void ToggleFreeCamera()
    {
        if (m_type == ECameraType.Free)
        {
            ResetCamera();
            return;
        }
        if (m_freeCamera == null || m_car == null)
            return;

        ContextOwner owner = (States.mainCurrent as BaseGameState)?.contextOwner;
        if (m_freeCamUI == null && owner != null)
            owner.Add<UIFreeCamContext>(); // it attaches itself (UIFreeCamContext.OnEnable)

        ActivateCamera(ECameraType.Free, 0);

        PlayerCarControl control = PlayerCarControl.instance;
        if (control != null && !control.isBlocked)
        {
            control.SetBlockControl(true);
            m_controlBlockedByFreeCamera = true;
        }

        if (m_freeCamUI != null)
        {
            if (owner != null)
            {
                // shown again in this order when the free camera ends: the HUD last, on top
                SubscribeHud(owner.Get<UIHUDMiniMapContext>());
                SubscribeHud(owner.Get<HUD.UIRaceModeContext>());
            }
            m_freeCamUI.ShowUI();
        }
    }

    private void SubscribeHud(BaseBindingBehaviourTarget context)
    {
        if (context == null || !context.isActive || m_hiddenByFreeCamera.Contains(context))
            return;
        m_hiddenByFreeCamera.Add(context);
        m_freeCamUI.SubscribeContextUI(context);
    }

    private void LeaveFreeMode()
    {
        if (m_freeCamUI != null && m_freeCamUI.isActive)
            m_freeCamUI.HideUI();
        if (m_controlBlockedByFreeCamera)
        {
            m_controlBlockedByFreeCamera = false;
            if (PlayerCarControl.instance != null)
                PlayerCarControl.instance.SetBlockControl(false);
        }
    }

    private void ReadFreeCameraToggle()
    {
        InputManager input = InputManager.instance;
        if (input != null && !input.pollingMode && input.IsActionPressed(ActionType.FreeCamView))
            ToggleFreeCamera();
    }

    // ---- rig ----

    private void HookPlayerControl()
    {
        PlayerCarControl control = PlayerCarControl.instance;
        if (control == m_control)
            return;
        if (m_control != null)
            m_control.onNextCameraRequested -= NextCamera;
        m_control = control;
        if (m_control != null)
            m_control.onNextCameraRequested += NextCamera;
    }

    // The rig's camera is Camera.main while the rig is there: other main cameras are switched off.
    private void ReplaceMainCamera()
    {
        foreach (Camera cam in Camera.allCameras)
        {
            if (cam.CompareTag("MainCamera") && !cam.transform.IsChildOf(transform))
            {
                cam.enabled = false;
                m_replacedMainCameras.Add(cam);
            }
        }
    }

    // The bumper view's point on the car (cars carry it; one without gets it on its front bumper).
    private static void EnsureBumperPoint(RaceCar car)
    {
        if (car == null || car.carX == null || BaseCamera.FindTagged(car.transform, BumperPointTag) != null)
            return;
        Bounds b = car.carX.bodyBounds;
        GameObject point = new GameObject(BumperPointTag);
        point.tag = BumperPointTag;
        point.transform.SetParent(car.transform, false);
        point.transform.localPosition = new Vector3(b.center.x, b.min.y + b.size.y * 0.5f, b.max.z + 0.05f);
    }

    private bool IsCameraOn(Car car)
    {
        return car != null && m_car != null && m_car.carX == car;
    }

    private int SavedRaceCamera()
    {
        return m_prefs != null && m_prefs.globals != null ? m_prefs.globals.lastCameraId : 0;
    }

    private List<BaseCamera> CamerasOf(ECameraType type)
    {
        switch (type)
        {
            case ECameraType.Race:
                return m_raceCameras;
            case ECameraType.Replay:
                return m_replayCameras;
            case ECameraType.Follow:
                return Single(m_followCamera);
            case ECameraType.PhotoSession:
                return Single(m_photoSessionCamera);
            default:
                return Single(m_freeCamera);
        }
    }

    private static List<BaseCamera> Single(BaseCamera cam)
    {
        List<BaseCamera> list = new List<BaseCamera>(1);
        if (cam != null)
            list.Add(cam);
        return list;
    }

    // The views placed on the rig, sorted into their groups unless the rig lists them already.
    private void CollectCameras()
    {
        m_all.Clear();
        m_all.AddRange(GetComponentsInChildren<BaseCamera>(true));
        m_raceCameras.RemoveAll(c => c == null);
        m_replayCameras.RemoveAll(c => c == null);
        bool sortRace = m_raceCameras.Count == 0;
        bool sortReplay = m_replayCameras.Count == 0;

        foreach (BaseCamera cam in m_all)
        {
            if (cam is CameraPhotoSession)
            {
                if (m_photoSessionCamera == null)
                    m_photoSessionCamera = cam;
            }
            else if (cam is FreeCamera)
            {
                if (m_freeCamera == null)
                    m_freeCamera = cam;
            }
            else if (cam is CARXFollowCamera)
            {
                if (m_followCamera == null)
                    m_followCamera = cam;
                if (sortReplay)
                    m_replayCameras.Insert(0, cam);
            }
            else
            {
                if (sortRace)
                    m_raceCameras.Add(cam);
                if (sortReplay)
                    m_replayCameras.Add(cam);
            }
        }
    }

    // The rig prefab's main camera below the views.
    private void EnsureMainCamera()
    {
        if (GetComponentInChildren<Camera>(true) != null)
            return;
        GameObject camObject = new GameObject("Main Camera");
        camObject.tag = "MainCamera";
        camObject.transform.SetParent(transform, false);
        camObject.AddComponent<Camera>();
        camObject.AddComponent<UnityEngine.Experimental.Rendering.HDPipeline.HDAdditionalCameraData>();
    }

    // The rig prefab's views: chase, bumper and cockpit, the TV camera, photo and free cameras.
    private void BuildStandardRig()
    {
        PrefsModels.GlobalModel globals = m_prefs != null ? m_prefs.globals : null;

        CARXRearCamera chase = gameObject.AddComponent<CARXRearCamera>();
        PrefabRecipes.SetField(chase, "m_allowEffects", true);
        PrefabRecipes.SetField(chase, "m_detectCollision", true);
        PrefabRecipes.SetField(chase, "m_calcFocusPointOffset", true);
        PrefabRecipes.SetField(chase, "m_collisionLayers", (LayerMask)(Physics.DefaultRaycastLayers & ~Car.CarLayersMask));
        chase.effectIsOn = globals == null || globals.camDynamic;

        StaticCamera bumper = gameObject.AddComponent<StaticCamera>();
        bumper.staticPointTag = BumperPointTag;

        CARXCockpitCamera cockpit = gameObject.AddComponent<CARXCockpitCamera>();
        cockpit.dynamicCockpit = globals != null && globals.camCockpit;
        cockpit.velocityScale = cockpit.dynamicCockpit ? 0.7f : 0f;

        gameObject.AddComponent<CARXFollowCamera>();
        gameObject.AddComponent<CameraPhotoSession>();
        gameObject.AddComponent<FreeCamera>();
    }
}
