/*
 * Central input hub built on Rewired. It lists the connected controllers and names each one
 * hardwareName#n. It loads a binding profile per device from a JSON config and flattens the
 * profiles' button and axis binds into one array, then groups that array per action. Each tick
 * UpdateActions clears every action, updates every bind, lets button binds feed their actions and
 * then resolves axes, so GetActionValue and the IsAction queries read that tick's values. Any
 * change to controllers or binds goes through UpdateControllers and UpdateBinds, which rebuild the
 * bind arrays from settings. It also drives rumble and wheel force feedback for the device that
 * last steered, and holds UI input while a click effect plays.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using System.IO;
using System;
using DG.Tweening;
using UnityEngine.UI;
using Rewired;
using GameOverlay;
using DI;
using ArrayExtension;

namespace GameInput
{
    /// <summary>
    /// The single instance is published through the static instance property in Awake. The config
    /// (settings), the input lock object, the focus flag and the click-block frame are static, so
    /// they are shared by every caller.
    /// </summary>
    public class InputManager : MonoBehaviour
    {
        #region Private Params
        /// <summary>
        /// Holds every bind of every active controller. UpdateBinds rebuilds it from empty, and
        /// BindController appends to it one controller at a time. PreDisconnectController filters
        /// out a leaving controller's binds before the full rebuild.
        /// </summary>
        BindElement[] m_activeBinds = new BindElement[0];
        /// <summary>
        /// Holds the button binds from m_activeBinds and is recomputed by
        /// RecalculateButtonsAndAxises. Each tick UpdateActions applies every one of them to the
        /// action at its bindedAction index.
        /// </summary>
        BindButtonElement[] m_activeBindButtons = new BindButtonElement[0];
        /// <summary>
        /// Holds the axis binds from m_activeBinds, recomputed together with m_activeBindButtons.
        /// It is also scanned to set m_wheelDetected.
        /// </summary>
        BindAxisElement[] m_activeBindAxises = new BindAxisElement[0];
        /// <summary>
        /// Indexed by the numeric value of ActionType. UpdateActions, GetActionValue and every
        /// IsAction query read m_actions[(int)type], so each action from Action.GetActionDefines
        /// must sit at its own enum index.
        /// </summary>
        Action[] m_actions = new Action[0];
        /// <summary>
        /// Resolved through DependencyInjector near the end of Awake. Until then it is null, so
        /// UpdateControllers checks it before use.
        /// </summary>
        private WheelForceFeedbackSupport m_wheelFeedback;

        #endregion
        public bool dbgLogActions = false;
        public GameObject dbgInpugInfo = null;
        private GameObject m_dbgInpugInfoInstance = null;

        /// <summary>
        /// Maps an action index to a fallback action that the IsAction queries consult when the
        /// primary action reports nothing. Entries not set in InitActionDublicates keep the enum
        /// default, and a query follows an entry only when it differs from ActionType.None.
        /// </summary>
        private ActionType[] m_duplicateActions;

        /// <summary>
        /// The joystick that receives rumble. UpdateLastSteeringDevice chooses it from the steering
        /// device when that device supports vibration.
        /// </summary>
        Joystick m_currentVibroController;

        /// <summary>
        /// PlayImpactVibro multiplies its argument by this factor. An impact of 0.5 therefore
        /// starts an impulse of 1.0.
        /// </summary>
        const float VIBRO_IMPACT_IMPULSE_FACTOR = 2.0f;
        /// <summary>
        /// Impulse units removed per second in UpdateVibroEffects. An impulse of 1.0 drops below
        /// 0.05 after about 0.32 s ((1.0 - 0.05) / 3) and is then snapped to 0.
        /// </summary>
        const float VIBRO_IMPACT_IMPULSE_FADE = 3.0f;
        float m_impactVibroImpulse = 0.0f;
        float m_currentVibroValueL = 0, m_currentVibroValueR = 0;

        /// <summary>
        /// Meta info of the device whose bind last drove ActionType.Turn. Setting it to null makes
        /// the next UpdateLastSteeringDevice treat the current device as new and pick rumble and
        /// force feedback again.
        /// </summary>
        ControllerMetaInfo m_lastSteeringDevice = null;
        public DeviceType lastSteeringDeviceType { get; private set; }
        public bool isLastSteeringIsAxis { get; private set; }
        bool m_wheelDetected = false;
        /// <summary>
        /// UpdateControllers increments this on every call. Awake starts it at -1, so the first
        /// controller list has generation 0, and callers can compare generations to detect a
        /// changed list.
        /// </summary>
        public int controllersListGeneration { get; private set; }
        /// <summary>
        /// When true, the IsAction queries stop at the asked action and skip the fallback in
        /// m_duplicateActions.
        /// </summary>
        public bool ignoreDuplicateActions { get; set; }
        public InputManager()
        {
            m_wheelDetected = false;
        }

        public Action<Controller> onDeviceAdd;

        public Action<Controller> onDeviceRemove;

        /// <summary>
        /// Written by GetActionValue and the IsAction queries. It holds whether the last queried
        /// action was last driven by a button bind.
        /// </summary>
        public bool lastActionByButton = false;

        public Action<Controller> onChangeActiveDevice;

        /// <summary>
        /// Static so the static IsInputLocked can report input as locked while the application is
        /// out of focus.
        /// </summary>
        private static bool m_appLostFocus = false;

        void OnApplicationFocus(bool focusStatus)
        {
            m_appLostFocus = !focusStatus;
        }

        void OnEnable()
        {
            // UpdateActions is normally run by TickManager under the "input" group. Update also
            // calls it directly while Time.timeScale is 0.
            TickManager.Register(UpdateActions, 0, "input");
        }

        void OnDisable()
        {
            TickManager.Unregister(UpdateActions);
        }

        #region Resident Pattern

        public static InputManager instance { get; private set; }

        /// <summary>
        /// The order matters here. m_actions must exist before any bind work, because
        /// BindController and RecalculateButtonsAndAxises index into it. UpdateControllers must
        /// fill activeControllers before Load and UpdateBinds look profiles up by those names.
        /// m_wheelFeedback is still null during the first UpdateControllers, so it is told about
        /// the controller list explicitly at the end.
        /// </summary>
        void Awake()
        {
            controllersListGeneration = -1;
            instance = this;
            m_appLostFocus = false;
            InitActionDublicates();
            m_actions = Action.GetActionDefines();

            FilterPlatformActions();

            // Rewired connect and pre-disconnect events keep activeControllers and the bind arrays
            // in step with the hardware.
            ReInput.ControllerConnectedEvent += new Action<ControllerStatusChangedEventArgs>(AddController);
            ReInput.ControllerPreDisconnectEvent += new Action<ControllerStatusChangedEventArgs>(PreDisconnectController);

            UpdateControllers(null, null);

            Load();
            UpdateBinds();

            // When the game engine stops, the Rewired handlers are detached and the bindings are
            // written to the per-player config file.
            GameEvents.OnGameEngineStop += ((e) =>
            {
                ReInput.ControllerConnectedEvent -= new Action<ControllerStatusChangedEventArgs>(AddController);
                ReInput.ControllerPreDisconnectEvent -= new Action<ControllerStatusChangedEventArgs>(PreDisconnectController);

                Save();
            });

            // Seeds lastController before the change delegate is registered, so it is meaningful
            // even when no device change has fired yet.
            lastController = ReInput.controllers.GetLastActiveController();
            ReInput.controllers.AddLastActiveControllerChangedDelegate(OnDeviceChanged);

            m_wheelFeedback = DependencyInjector.Resolve<WheelForceFeedbackSupport>();
            m_wheelFeedback.Init(this);

            m_wheelFeedback.OnControllerListChanged(null, null);
        }

        private void FilterPlatformActions()
        {
        }

        void InitActionDublicates()
        {
            // Sized by the number of ActionType names so that it can be indexed by the enum's
            // numeric value, like m_actions.
            m_duplicateActions = new ActionType[Enum.GetNames(typeof(ActionType)).Length];
            // The four navigation directions fall back to their D-pad counterparts in the IsAction
            // queries.
            m_duplicateActions[(int)ActionType.NavUp] = ActionType.NavDPadUp;
            m_duplicateActions[(int)ActionType.NavDown] = ActionType.NavDPadDown;
            m_duplicateActions[(int)ActionType.NavLeft] = ActionType.NavDPadLeft;
            m_duplicateActions[(int)ActionType.NavRight] = ActionType.NavDPadRight;
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        void CheckActionsCorrectness()
        {
            for (int i = 0; i < m_actions.Length; i++)
            {
                var a = m_actions[i];
                // Reports any action whose type is neither its own index nor 0.
                if ((byte)a.actionType != i && (byte)a.actionType != 0)
                {
                    Debug.LogErrorFormat("Action {0} has invalid index in m_action (at position of {1})", a.actionType, (ActionType)i);
                }
            }
        }
        #endregion

        #region Configuration
        /// <summary>
        /// Static and shared by every caller. LoadConfig can replace this object with a fresh
        /// InputSettings when parsing fails.
        /// </summary>
        public static InputSettings settings = new InputSettings();        

        private string GetCfgFilePath()
        {
            // The config file is kept per player, keyed by the overlay's player hash string.
            return Path.Combine(Application.persistentDataPath, "input_" + Overlay.GetPlayerHashString() + ".cfg");
        }

        /// <summary>
        /// If no per-player file exists yet, the shared input.cfg is read instead. Save always
        /// writes the per-player path, so input.cfg is only ever read here.
        /// </summary>
        void Load()
        {
            var cfgFile = GetCfgFilePath();
            if (!File.Exists(cfgFile))
            {
                cfgFile = Path.Combine(Application.persistentDataPath, "input.cfg");
            }
            LoadConfig(cfgFile);
        }

        /// <summary>
        /// A missing file leaves settings as they are. A parse exception discards everything and
        /// starts from a new InputSettings. In every case where the file exists, the finally block
        /// ensures devices is non-null, because BindController and the bind editors index it
        /// directly.
        /// </summary>
        void LoadConfig(string fname)
        {
            if (File.Exists(fname))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(fname))
                    {
                        var s = sr.ReadToEnd();
                        // Parses into the existing static settings object rather than creating a
                        // new one.
                        JSON.Parse(s, settings, true);
                    }
                }
                catch
                {
                    GameLog.Print(AlertLevel.Error, "InputManager", "Loading input config is failed - loading default data");
                    settings = new InputSettings();
                }
                finally
                {
                    if (settings.devices == null)
                    {
                        settings.devices = new System.Collections.Generic.Dictionary<string, InputSettings.DeviceProfile>();
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the per-player file with the whole settings object serialized as JSON.
        /// </summary>
        public void Save()
        {
            string cfgFile = GetCfgFilePath();

            using (StreamWriter sw = new StreamWriter(cfgFile))
            {
                // This local named settings shadows the static field, which is why the field is
                // written with its full qualification.
                var settings = JSON.Serialize(GameInput.InputManager.settings);
                sw.WriteLine(settings);
                GameLog.Print(AlertLevel.Notify, "Input", "Bindings saved to " + cfgFile);                
            }
        }

        #endregion


        #region Control Devices routines
        /// <summary>
        /// Vibration-capable joysticks, rebuilt by UpdateControllers. StopAllVibro stops each one.
        /// </summary>
        List<Joystick> m_vibroControllers = new List<Joystick>();

        /// <summary>
        /// Cleared by StopAllInputFX and set by EnableAllInputFX. While it is false,
        /// UpdateLastSteeringDevice does not pick a rumble controller or change force feedback.
        /// </summary>
        bool m_isFXEnabled = true;

        /// <summary>
        /// Maps each connected controller to its profile key in settings.devices, for example
        /// "Pad#2". BindController, the bind editors and DeviceReset all look keys up here with the
        /// indexer, which throws for a controller that is not listed.
        /// </summary>
        public readonly Dictionary<Controller, string> activeControllers = new Dictionary<Controller, string>();
        public DeviceType lastActionDevice = DeviceType.Unknown;
        /// <summary>
        /// Sets deviceData to -1 on the meta info of every active controller and forgets the
        /// steering device, so the next tick reselects it.
        /// </summary>
        public void ResetMetaDeviceData()
        {
            foreach (var c in activeControllers.Keys)
            {
                ControllerMetaInfoManager.GetMetaInfo(c).deviceData = -1;
            }
            m_lastSteeringDevice = null;
        }
        /// <summary>
        /// Runs every frame, independent of TickManager. It releases a stuck click block and
        /// re-fetches lastController after OnControllerRelease has cleared it.
        /// </summary>
        void Update()
        {
            TryUnblockClickEffect();

            if (lastController == null)
            {
                lastController = ReInput.controllers.GetLastActiveController();
                if (lastController != null)
                    OnDeviceChanged(lastController);
            }
            if (Time.timeScale == 0)
            {
                UpdateActions();
            }
            UpdateLastSteeringDevice();
            UpdateVibroEffects();
        }

        /// <summary>
        /// Mixes the sustained motor levels from PlayVibro with the decaying impact impulse. For
        /// example, left 0.5 with impulse 0.4 gives 0.5 * 0.8 + 0.4 * 1.0 = 0.8, and each motor is
        /// clamped to 0..1. m_zeroVibroSetted makes StopVibration run only once per quiet period
        /// instead of every frame.
        /// </summary>
        void UpdateVibroEffects()
        {
            if (m_currentVibroController != null)
            {
                if (settings.Params.vibrationEnabled && (m_currentVibroValueL > 0 || m_currentVibroValueR > 0 || m_impactVibroImpulse > 0.0f))
                {
                    m_zeroVibroSetted = false;
                    float v2vf = 0.8f;
                    float L = Mathf.Clamp01(m_currentVibroValueL * v2vf + m_impactVibroImpulse * (v2vf + 0.2f));
                    float R = Mathf.Clamp01(m_currentVibroValueR * v2vf + m_impactVibroImpulse * (v2vf + 0.2f));

                    m_currentVibroController.SetVibration(L, R);
                    // The impulse decays only while this branch runs, that is, while vibration is
                    // enabled and some value is nonzero.
                    m_impactVibroImpulse -= Time.deltaTime * VIBRO_IMPACT_IMPULSE_FADE;

                    if (m_impactVibroImpulse < 0.05f)
                        m_impactVibroImpulse = 0.0f;
                }
                else if (!m_zeroVibroSetted)
                {
                    m_zeroVibroSetted = true;
                    m_currentVibroController.StopVibration();
                }
            }
        }
        public Controller lastController { get; private set; }

        /// <summary>
        /// A null controller is ignored, so lastController keeps its previous value and no event is
        /// raised.
        /// </summary>
        private void OnDeviceChanged(Controller controller)
        {
            if (controller == null)
                return;

            lastController = controller;
            GameLog.Print(AlertLevel.Notify, "Input", $"OnChangedDevice: {controller}:'{ControllerMetaInfoManager.Name(controller)}' id:{controller?.id}");
            onChangeActiveDevice.SafeCall(controller);
        }

        /// <summary>
        /// The order is required. Actions are cleared, then every bind samples its hardware. Button
        /// binds then push into the action at their bindedAction index, and only after that does
        /// each action resolve its axis value. It also counts pollingMode down by one per call,
        /// never below 0.
        /// </summary>
        void UpdateActions()
        {
            for (int i = 0; i < m_actions.Length; i++)
            {
                m_actions[i].Clear();
            }
            for (int i = 0; i < m_activeBinds.Length; i++)
            {
                m_activeBinds[i].Update();
            }
            for (int i = 0; i < m_activeBindButtons.Length; i++)
            {
                var bind = m_activeBindButtons[i];
                bind.Apply(m_actions[(int)bind.bindedAction]);
            }

            for (int i = 0; i < m_actions.Length; i++)
            {
                m_actions[i].ApplyAxis();
            }

            m_pollingCount--;
            if (m_pollingCount < 0)
                m_pollingCount = 0;
        }

        /// <summary>
        /// Real time at which steering last switched from a wheel to another device type.
        /// </summary>
        float m_lastTimeWheelDeviceLost = 0.0f;
        /// <summary>
        /// Window in seconds during which a return to the wheel is refused after the wheel stopped
        /// steering.
        /// </summary>
        private const float TIME_TO_WHEEL_RELAX = 3.0f;

        /// <summary>
        /// Follows the device of the last active bind of ActionType.Turn, and does nothing when
        /// that device is unchanged or null. A switch away from a wheel stamps the time. A switch
        /// back to a wheel within 3 s is undone each tick: FFB effects stop and the previous device
        /// is kept until the window passes. For example, if the wheel is lost at t = 10 and
        /// reported again at t = 12, the other device stays the steering device until t = 13.
        /// </summary>
        void UpdateLastSteeringDevice()
        {
            var prevDevice = m_lastSteeringDevice;
            var lastActionBind = m_actions[(byte)ActionType.Turn].lastActiveBind;
            m_lastSteeringDevice = lastActionBind?.deviceInfo;
            if (prevDevice == m_lastSteeringDevice)
                return;
            if (m_lastSteeringDevice == null)
                return;
            // Any bind that is not a button, such as an axis, counts as axis steering.
            isLastSteeringIsAxis = !(lastActionBind is BindButtonElement);
            lastSteeringDeviceType = m_lastSteeringDevice.carxDeviceType;

            if (prevDevice != null)
            {
                var prevSteeringDeviceType = prevDevice.carxDeviceType;
                if ((lastSteeringDeviceType != DeviceType.Wheel) && (prevSteeringDeviceType == DeviceType.Wheel))
                {
                    m_lastTimeWheelDeviceLost = Time.realtimeSinceStartup;
                }
                else if ((lastSteeringDeviceType == DeviceType.Wheel) && (prevSteeringDeviceType != DeviceType.Wheel) && (Time.realtimeSinceStartup - m_lastTimeWheelDeviceLost < TIME_TO_WHEEL_RELAX))
                {
                    m_wheelFeedback.StopFFBEffects(true);

                    m_lastSteeringDevice = prevDevice;
                    lastSteeringDeviceType = prevSteeringDeviceType;
                    return;
                }
            }

            if (m_isFXEnabled)
            {
                var enabled = settings.Params.feedbackEnabled;
                var prevVibroCtl = m_currentVibroController;
                // Rumble goes only to the steering device, and only when it supports vibration and
                // is a Rewired Joystick. Otherwise it is null.
                m_currentVibroController = m_lastSteeringDevice.isVibroSupport ? m_lastSteeringDevice.rewiredController as Joystick : null;
                if (prevVibroCtl != m_currentVibroController)
                {
                    // Stopping every motor on a change keeps the old device from rumbling on after
                    // the new one takes over.
                    StopAllVibro();
                }

                if (!enabled)
                {
                    if (m_wheelFeedback.FeedbackActive)
                    {
                        m_wheelFeedback.FeedbackActive = false;
                    }
                }
                else
                {
                    // Feedback is switched on only when the wheel feedback component reports that
                    // this controller currently supports FFB.
                    m_wheelFeedback.FeedbackActive = m_wheelFeedback.IsCurrentrlySupportFFB(m_lastSteeringDevice.rewiredController);
                }
            }
        }

        /// <summary>
        /// Drops the controller's saved profile. The rebuild in UpdateBinds then finds no entry and
        /// creates a default profile for it through BindController.
        /// </summary>
        public void DeviceReset(Controller controller)
        {
            var profileName = activeControllers[controller];
            settings.devices.Remove(profileName);
            UpdateBinds();
        }

        /// <summary>
        /// Dictionary.Add throws if the name already exists, so callers use this only when the key
        /// is absent. The catch path in BindController removes the key first.
        /// </summary>
        InputSettings.DeviceProfile AddDefaultProfile(Controller controller, string name)
        {
            InputSettings.DeviceProfile newProfile = new InputSettings.DeviceProfile();
            settings.devices.Add(name, newProfile);
            newProfile.ConstructDefault(ControllerMetaInfoManager.GetMetaInfo(controller));
            return newProfile;
        }

        /// <summary>
        /// Looks up the controller's profile by its activeControllers key, or creates a default
        /// one. If Bind throws, the profile is replaced by a fresh default and bound again; a
        /// second failure propagates. The profile's buttons and then its axes are written into
        /// slots after the existing entries of m_activeBinds.
        /// </summary>
        void BindController(Controller controller)
        {
            var controllerName = activeControllers[controller];
            InputSettings.DeviceProfile profile = null;
            if (!settings.devices.TryGetValue(controllerName, out profile))
            {
                profile = AddDefaultProfile(controller, controllerName);
            }

            try
            {
                profile.Bind(controller);
            }
            catch
            {
                settings.devices.Remove(controllerName);
                profile = AddDefaultProfile(controller, controllerName);
                profile.Bind(controller);
            }

            if (profile.buttons.Count > 0)
            {
                int offsetButtons = m_activeBinds.GetLength();
                int counterButton = 0;
                m_activeBinds = m_activeBinds.Resize(offsetButtons + profile.buttons.Count);
                foreach (var button in profile.buttons)
                {
                    m_activeBinds[offsetButtons + counterButton] = button;
                    counterButton++;
                }
            }
            if (profile.axises.Count > 0)
            {
                int offsetButtons = m_activeBinds.GetLength();
                int counter = 0;
                m_activeBinds = m_activeBinds.Resize(offsetButtons + profile.axises.Count);
                foreach (var axis in profile.axises)
                {
                    m_activeBinds[offsetButtons + counter] = axis;
                    counter++;
                }
            }
        }

        /// <summary>
        /// Called by Rewired on connection. The controller is looked up by type and id and
        /// registered under its Rewired name.
        /// </summary>
        void AddController(ControllerStatusChangedEventArgs e)
        {
            Controller controller = ReInput.controllers.GetController(e.controllerType, e.controllerId);
            OnAddedController(controller, controller.name);
        }

        /// <summary>
        /// Removes the leaving controller's binds first, then rebuilds everything through
        /// OnControllerRelease.
        /// </summary>
        void PreDisconnectController(ControllerStatusChangedEventArgs e)
        {
            Controller controller = ReInput.controllers.GetController(e.controllerType, e.controllerId);

            m_activeBinds = m_activeBinds.Filter((b) => { return b.deviceInfo.rewiredController != controller; });
            OnControllerRelease(controller);
        }

        /// <summary>
        /// Meta info is registered before UpdateControllers and UpdateBinds, because
        /// AddDefaultProfile and the binds read it. The new controller then becomes lastController
        /// and raises onChangeActiveDevice.
        /// </summary>
        void OnAddedController(Controller controller, string controllerName)
        {
            ControllerMetaInfoManager.RegisterDevice(controller, controllerName);
            UpdateControllers(controller, null);
            UpdateBinds();

            onDeviceAdd.Call(controller);

            lastController = controller;
            OnDeviceChanged(lastController);
        }

        /// <summary>
        /// Custom controllers take the same path as hardware ones, under a caller-chosen name.
        /// </summary>
        public void OnCustomControllerCreated(CustomController controller, string controllerName)
        {
            OnAddedController(controller, controllerName);
        }

        /// <summary>
        /// Public entry for removal. The controller's meta info is dropped, and it is excluded from
        /// the list while Rewired may still report it. lastController is cleared so that Update
        /// re-fetches it.
        /// </summary>
        public void OnControllerRelease(Controller controller)
        {
            ControllerMetaInfoManager.UnregisterDevice(controller);
            UpdateControllers(null, controller);
            UpdateBinds();

            onDeviceRemove.Call(controller);

            lastController = null;
        }

        /// <summary>
        /// Rebuilds the controller list and numbers devices per hardware name in Rewired's
        /// enumeration order. For example, two "Pad" devices and one "Wheel" become "Pad#1",
        /// "Pad#2" and "Wheel#1". The saved profile keys in settings.devices depend on this
        /// numbering.
        /// </summary>
        void UpdateControllers(Controller addedController, Controller removedController)
        {
            m_vibroControllers.Clear();
            ++controllersListGeneration;
            Dictionary<string, int> deviceTypeCounter = new Dictionary<string, int>();
            int counter = 0;
            activeControllers.Clear();
            foreach (var c in ReInput.controllers.Controllers)
            {
                if (c == removedController)
                    continue;

                var deviceName = c.hardwareName;
                if (!deviceTypeCounter.TryGetValue(deviceName, out counter))
                {
                    counter = 1;
                    deviceTypeCounter.Add(deviceName, 1);
                }
                else
                {
                    counter++;
                    deviceTypeCounter[deviceName] = counter;
                }
                activeControllers.Add(c, deviceName + "#" + counter);

                Joystick joy = c as Joystick;
                if (joy != null && joy.supportsVibration)
                {
                    m_vibroControllers.Add(joy);
                }
            }

            if (m_wheelFeedback != null)
            {
                m_wheelFeedback.OnControllerListChanged(addedController, removedController);
            }

            // The keyboard is re-enabled on every controller list change.
            ReInput.controllers.Keyboard.enabled = true;
        }

        /// <summary>
        /// Regroups binds per action and resets each action's lastActiveBind, then splits the binds
        /// into the button and axis arrays. m_wheelDetected becomes true when any axis element id
        /// contains "Wheel", a case-sensitive match.
        /// </summary>
        void RecalculateButtonsAndAxises()
        {
            foreach (var action in m_actions)
            {
                action.activeBinds.Clear();
                action.lastActiveBind = null;
            }

            foreach (BindElement item in m_activeBinds)
            {
                m_actions[(byte)item.bindedAction].activeBinds.Add(item);
            }
            m_activeBindButtons = m_activeBinds.Convert((b) => { return b is BindButtonElement; }, (b) => { return b as BindButtonElement; });
            m_activeBindAxises = m_activeBinds.Convert((a) => { return a is BindAxisElement; }, (a) => { return a as BindAxisElement; });
            m_wheelDetected = m_activeBindAxises.Find((a) => { return a.elementId.Contains("Wheel"); }) != null;
        }

        #endregion Control Devices routines

        #region Hardware Info
        /// <summary>
        /// Culture-invariant, case-insensitive equality of the two element names.
        /// </summary>
        public static bool CompareControlElementName(string elementName, string originalName)
        {
            if (String.Equals(elementName, originalName, StringComparison.InvariantCultureIgnoreCase))
                return true;
            return false;
        }
        /// <summary>
        /// Lowercases the name and removes spaces, so "Pad Pro" becomes "padpro".
        /// </summary>
        private static string PrepareNameToCompare(string s)
        {
            return s.ToLower().Replace(" ", string.Empty);
        }

        /// <summary>
        /// Matches when either prepared name is a prefix of the other. For example, "Pad Pro" and
        /// "pad" match because "padpro" starts with "pad".
        /// </summary>
        private static bool CheckNameToDeviceName(string paramName, string prepairedDeviceName)
        {
            paramName = PrepareNameToCompare(paramName);
            if (prepairedDeviceName.StartsWith(paramName))
                return true;

            if (paramName.StartsWith(prepairedDeviceName))
                return true;

            return false;
        }

        /// <summary>
        /// Tries the hardware name first, then the Rewired name, both with prefix matching that
        /// ignores case and spaces.
        /// </summary>
        public static bool CompareControllerName(Controller controller, string deviceName)
        {
            deviceName = PrepareNameToCompare(deviceName);
            if (CheckNameToDeviceName(controller.hardwareName, deviceName))
                return true;
            if (CheckNameToDeviceName(controller.name, deviceName))
                return true;

            return false;
        }

        /// <summary>
        /// A controller qualifies if it exposes the Rewired IDualShock4Extension, or if its element
        /// names include both "cross" and "triangle", ignoring case.
        /// </summary>
        public static bool IsPS4PadCompatible(Controller controller)
        {
            if (controller.GetExtension<Rewired.ControllerExtensions.IDualShock4Extension>() != null)
                return true;

            if (controller.ElementIdentifiers.HasAny((el) => { return el.name.ToLower().Contains("cross"); }))
            {
                if (controller.ElementIdentifiers.HasAny((el) => { return el.name.ToLower().Contains("triangle"); }))
                    return true;
            }

            return false;
        }

        #endregion

        #region Actions Routines
        /// <summary>
        /// Besides returning the value, this records in lastActionDevice and lastActionByButton
        /// which device type drove the action and whether a button did.
        /// </summary>
        public float GetActionValue(ActionType type)
        {
            var ti = (int)type;
            lastActionDevice = m_actions[ti].GetLastDeviceType();
            lastActionByButton = m_actions[ti].lastActiveBind is BindButtonElement;
            return m_actions[ti].value;
        }

        public static int GetUserId(Controller controller)
        {
            return 0;
        }

        public Action GetActionInfo(ActionType typeAction)
        {
            var ti = (int)typeAction;
            return m_actions[ti];
        }

        /// <summary>
        /// Picks one bind of the action for display or editing. A bind on the same hardware
        /// identifier returns at once. Otherwise the order is: prevBind if it is still bound, then
        /// the last bind of the same device type, then the last bind of the same Rewired controller
        /// type, then the first bind. It returns null when the action has no binds.
        /// </summary>
        public BindElement GetActionInfoByDevice(ActionType typeAction, Controller controller, BindElement prevBind)
        {
            bool hasPrevious = false;
            BindElement sameDevice = null;
            BindElement sameType = null;
            DeviceType carxDevice = ControllerMetaInfoManager.GetMetaInfo(controller).carxDeviceType;
            var action = GetActionInfo(typeAction);
            if (action == null)
                return null;
            if (controller != null)
            {
                foreach (var item in action.activeBinds)
                {
                    if (item.deviceInfo.hardwareIdentifier.Equals(controller.hardwareIdentifier))
                    {
                        return item; // exact device bound found!
                    }
                    if (item == prevBind)
                    {
                        hasPrevious = true;
                    }
                    if (item.deviceInfo.rewiredController.type == controller.type)
                    {
                        sameDevice = item;
                    }
                    if (item.deviceInfo.carxDeviceType == carxDevice)
                    {
                        sameType = item;
                    }
                }
            }
            if (action.activeBinds.Count > 0)
            {
                if (hasPrevious)
                {
                    return prevBind;
                }
                if (sameType != null)
                {
                    return sameType;
                }
                if (sameDevice != null)
                {
                    return sameDevice;
                }

                return action.activeBinds[0];
            }

            return null;
        }

        /// <summary>
        /// Reads a 2D stick from the last active controller only when it is a Joystick and the
        /// stick index is not negative. Otherwise it returns false with a zero vector.
        /// </summary>
        public bool IsLastActiveJoystickAxis2D(int cameraOrbitStick, out Vector2 axis)
        {
            var ctl = instance.lastController;
            if (ctl != null && ctl.type == ControllerType.Joystick && cameraOrbitStick > -1)
            {
                Joystick joy = ctl as Rewired.Joystick;
                if (joy != null)
                {
                    axis = joy.GetAxis2D(cameraOrbitStick);
                    return true;
                }
            }
            axis = Vector2.zero;
            return false;
        }

        /// <summary>
        /// Joins the element ids of the action's binds with ", ", for example "A, B". It returns
        /// "NONE" when the result is empty.
        /// </summary>
        public string GetActionBinds(ActionType typeAction)
        {
            var ti = (int)typeAction;
            var action = m_actions[ti];
            string res = "";
            for (int i = 0; i < action.activeBinds.Count - 1; i++)
            {
                var item = action.activeBinds[i];
                res += item.elementId + ", ";
            }
            if (action.activeBinds.Count > 0)
            {
                res += action.activeBinds[action.activeBinds.Count - 1].elementId;
            }
            return string.IsNullOrEmpty(res) ? "NONE" : res;
        }

        #endregion Actions Routines

        /// <summary>
        /// Returns false when there is no instance, no feedback component or no controller, and
        /// otherwise defers to the feedback component.
        /// </summary>
        public static bool IsSupportFFB(Controller controller)
        {
            return instance && instance.m_wheelFeedback && controller != null && instance.m_wheelFeedback.IsCurrentrlySupportFFB(controller);
        }

        public BindElement GetActionActiveBind(ActionType type)
        {
            var ti = (int)type;
            return m_actions[ti].lastActiveBind;
        }

        public DeviceType GetActionDeviceType(ActionType type)
        {
            return m_actions[(byte)type].GetLastDeviceType();
        }

        /// <summary>
        /// When the action is not held and duplicates are allowed, it asks its fallback, for
        /// example NavDPadUp for NavUp. Because each call records lastActionDevice and
        /// lastActionByButton, those fields end up describing the last action checked.
        /// </summary>
        public bool IsActionHold(ActionType type)
        {
            var ti = (int)type;
            lastActionDevice = m_actions[ti].GetLastDeviceType();
            lastActionByButton = m_actions[ti].lastActiveBind is BindButtonElement;
            bool res = m_actions[ti].lastActiveBind != null && m_actions[ti].lastActiveBind.IsHold();
            if (!res && !ignoreDuplicateActions)
            {
                type = m_duplicateActions[ti];
                if (type != ActionType.None)
                {
                    return IsActionHold(type);
                }
            }

            return res;
        }

        /// <summary>
        /// Same fallback rule as IsActionHold, applied to the press edge reported by the bind.
        /// </summary>
        public bool IsActionPressed(ActionType type)
        {
            var ti = (int)type;
            lastActionDevice = m_actions[ti].GetLastDeviceType();
            lastActionByButton = m_actions[ti].lastActiveBind is BindButtonElement;
            bool res = m_actions[ti].lastActiveBind != null && m_actions[ti].lastActiveBind.IsPressed();
            if (!res && !ignoreDuplicateActions)
            {
                type = m_duplicateActions[ti];
                if (type != ActionType.None)
                {
                    return IsActionPressed(type);
                }
            }

            return res;
        }

        /// <summary>
        /// Same fallback rule as IsActionHold, applied to the release edge reported by the bind.
        /// </summary>
        public bool IsActionReleased(ActionType type)
        {
            var ti = (int)type;
            lastActionDevice = m_actions[ti].GetLastDeviceType();
            lastActionByButton = m_actions[ti].lastActiveBind is BindButtonElement;
            bool res = m_actions[ti].lastActiveBind != null && m_actions[ti].lastActiveBind.IsReleased();
            if (!res && !ignoreDuplicateActions)
            {
                type = m_duplicateActions[ti];
                if (type != ActionType.None)
                {
                    return IsActionReleased(type);
                }
            }

            return res;
        }

        /// <summary>
        /// Returns the live array itself, so callers see the values of each tick.
        /// </summary>
        public Action[] GetActions()
        {
            return m_actions;
        }

        /// <summary>
        /// Searches the controller's saved profile rather than the active binds. It returns the
        /// first non-system button or axis bind matching the element name, or null when nothing
        /// matches or the arguments are empty.
        /// </summary>
        public BindElement GetBind(Controller controller, ControllerElementType elementType, string elementIdentifier, bool isNegative = false)
        {
            if (controller == null)
                return null;
            if (string.IsNullOrEmpty(elementIdentifier))
                return null;

            string controllerName = activeControllers[controller];
            var device = settings.devices[controllerName];
            BindElement res = null;
            if (elementType == ControllerElementType.Button)
            {
                res = device.buttons.Find((e) => { return !e.IsSystemAction() && e.IsBindElementName(elementIdentifier); });
            }
            else
            {
                res = device.axises.Find((e) => { return !e.IsSystemAction() && e.IsBindElementName(elementIdentifier); });
            }
            return res;
        }
        /// <summary>
        /// Removes from the controller's profile the non-system binds of that element for that
        /// action, then rebuilds the active binds.
        /// </summary>
        public void RemoveElement(Controller controller, ControllerElementType elementType, ActionType actionType, string elementIdentifier)
        {
            string controllerName = activeControllers[controller];
            var device = settings.devices[controllerName];
            if (elementType == ControllerElementType.Button)
            {
                device.buttons.RemoveAll((e) => { return e.IsBindElementName(elementIdentifier) && !e.IsSystemAction() && (e.bindedAction == actionType); });
            }
            else
            {
                device.axises.RemoveAll((e) => { return e.IsBindElementName(elementIdentifier) && !e.IsSystemAction() && (e.bindedAction == actionType); });
            }
            UpdateBinds();
        }

        /// <summary>
        /// Compares the lowercased name and hardware identifier against Logitec, so that constant
        /// must stay lowercase to match.
        /// </summary>
        public bool IsLogitechWheelLastSteeingDevice()
        {
            return (lastSteeringDeviceType == DeviceType.Wheel) && (m_lastSteeringDevice != null) && (m_lastSteeringDevice.name.ToLower().Contains(Logitec) || m_lastSteeringDevice.hardwareIdentifier.ToLower().Contains(Logitec));
        }

        const string Logitec = "logitec";

        public bool IsNativePlatformController(Controller controller)
        {
            return true;
        }

        /// <summary>
        /// Removes every button and axis bind of the action from this controller's profile, with no
        /// exception for system binds, then rebuilds.
        /// </summary>
        public void ClearAction(Controller controller, Action action)
        {
            string controllerName = activeControllers[controller];
            var device = settings.devices[controllerName];
            device.buttons.RemoveAll((e) => { return e.bindedAction == action.actionType; });
            device.axises.RemoveAll((e) => { return e.bindedAction == action.actionType; });
            UpdateBinds();
        }

        /// <summary>
        /// Edits one controller's profile and rebuilds the active binds. System actions are never
        /// changed. A null controller removes the action's axis binds from every profile, and an
        /// empty element id clears this controller's binds of the action. Rebinding the same
        /// element, action and polarity removes that bind and returns null, while a new element
        /// replaces the old bind and is returned.
        /// </summary>
        public BindElement SetBind(Controller controller, ControllerElementType elementType, Action action, string elementIdentifier, bool isNegative = false)
        {
            if (Action.IsSystemAction(action.actionType))
                return null;

            if (controller == null)
            {
                foreach (var profile in settings.devices.Values)
                {
                    profile.axises.RemoveAll((e) => { return e.bindedAction == action.actionType; });
                }
                UpdateBinds();
                return null;
            }

            if (string.IsNullOrEmpty(elementIdentifier))
            {
                // Only buttons of the chosen polarity are cleared; axis binds of the action are
                // cleared whatever their range.
                BindButtonType bType = isNegative ? BindButtonType.Negative : BindButtonType.Positive;
                string controllerName = activeControllers[controller];
                var device = settings.devices[controllerName];

                if (elementType == ControllerElementType.Button)
                {
                    device.buttons.RemoveAll((e) => { return e.bindedAction == action.actionType && e.bindType == bType; });
                }
                else
                {
                    device.axises.RemoveAll((e) => { return e.bindedAction == action.actionType; });
                }
                UpdateBinds();
                return null;
            }

            BindElement res = null;
            {
                BindButtonType bindType = isNegative ? BindButtonType.Negative : BindButtonType.Positive;

                string controllerName = activeControllers[controller];
                var device = settings.devices[controllerName];
                if (elementType == ControllerElementType.Button)
                {
                    res = device.buttons.Find((e) => { return (e.bindedAction == action.actionType) && (e.IsBindElementName(elementIdentifier)) && e.bindType == bindType; });

                    // A button element drives at most one non-system action, so the element is
                    // freed from any other action first.
                    device.buttons.RemoveAll((e) => { return e.IsBindElementName(elementIdentifier) && !e.IsSystemAction(); });


                    Func<BindButtonElement, bool> buttonRemPredicate = (e) =>
                    {
                        return (e.deviceInfo.rewiredController == controller) && (e.bindedAction == action.actionType) && (e.bindType == bindType);
                    };
                    Func<BindAxisElement, bool> axisRemPredicate = (e) =>
                    {
                        return (e.deviceInfo.rewiredController == controller) && e.bindedAction == action.actionType;
                    };

                    // Rewired can't handle the same actions for single device with different printed name
                    // and, therefore, can't find same actions. And, because of this we are once again make this routine.
                    for (int i = device.buttons.Count - 1; i >= 0; i--)
                    {
                        if (buttonRemPredicate(device.buttons[i]))
                        {
                            device.buttons.RemoveAt(i);
                        }
                    }

                    for (int i = device.axises.Count - 1; i >= 0; i--)
                    {
                        if (axisRemPredicate(device.axises[i]))
                        {
                            device.axises.RemoveAt(i);
                        }
                    }


                    if (res == null)
                    {
                        // The left mouse button cannot hide the UI. The message is shown and
                        // nothing is added.
                        if (controller.type == ControllerType.Mouse && action.actionType == ActionType.HideUI && elementIdentifier.ToLower() == "left mouse button")
                        {
                            GUICommonGodVoice.ShowText("UI Hide action cant be assigned to the LBM");
                            return null;
                        }
                        res = new BindButtonElement(elementIdentifier, action.actionType, bindType);
                        device.buttons.Add(res as BindButtonElement);
                    }
                    else
                        res = null;
                }
                else
                {
                    res = device.axises.Find((e) => { return e.bindedAction == action.actionType && e.IsBindElementName(elementIdentifier); });

                    Func<BindButtonElement, bool> buttonRemPredicate = (e) =>
                    {
                        return (e.deviceInfo.rewiredController == controller) && (e.bindedAction == action.actionType) && (e.bindType == bindType);
                    };
                    Func<BindAxisElement, bool> axisRemPredicate = (e) =>
                    {
                        return (e.deviceInfo.rewiredController == controller) && e.bindedAction == action.actionType;
                    };

                    // Rewired can't handle the same actions for single device with different printed name
                    // and, therefore, can't find same actions. And, because of this we are once again make this routine.
                    for (int i = device.buttons.Count - 1; i >= 0; i--)
                    {
                        if (buttonRemPredicate(device.buttons[i]))
                        {
                            device.buttons.RemoveAt(i);
                        }
                    }

                    for (int i = device.axises.Count - 1; i >= 0; i--)
                    {
                        if (axisRemPredicate(device.axises[i]))
                        {
                            device.axises.RemoveAt(i);
                        }
                    }

                    if (res == null)
                    {
                        // Dual actions get an axis range of -1..1, and all others 0..1.
                        res = new BindAxisElement(elementIdentifier, action.valueType == ActionValueType.Dual ? -1 : 0.0f, 1.0f, false, action.actionType);
                        device.axises.Add(res as BindAxisElement);
                    }
                    else
                        res = null;
                }
            }

            UpdateBinds();
            return res;
        }
        #region FrameWork

        /// <summary>
        /// Rebuilds everything from settings. Since IsNativePlatformController returns true, every
        /// active controller is bound, and any controller without a profile receives a default one.
        /// </summary>
        void UpdateBinds()
        {
            m_activeBinds = new BindElement[0];
            foreach (var controller in activeControllers.Keys)
            {
                if (IsNativePlatformController(controller))
                {
                    BindController(controller);
                }
            }
            RecalculateButtonsAndAxises();
        }

        /// <summary>
        /// Pairs a Rewired axis with its element identifier name for listing.
        /// </summary>
        public class AxisDescriptor
        {
            public string name;
            public Controller.Axis axis;
        }
        /// <summary>
        /// Matches each axis to the identifier at the same index. Controllers without axes, or that
        /// are not ControllerWithAxes, are left out.
        /// </summary>
        public Dictionary<Controller, List<AxisDescriptor>> GetAxises()
        {
            Dictionary<Controller, List<AxisDescriptor>> result = new Dictionary<Controller, List<AxisDescriptor>>();
            foreach (var controller in activeControllers)
            {
                var c = controller.Key as ControllerWithAxes;
                if (c != null)
                {
                    List<AxisDescriptor> axises = new List<AxisDescriptor>();
                    int index = 0;
                    foreach (var axis in c.Axes)
                    {
                        axises.Add(new AxisDescriptor() { axis = axis, name = c.AxisElementIdentifiers[index].name });
                        index++;
                    }
                    if (axises.Count > 0)
                    {
                        result.Add(controller.Key, axises);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Sets sustained motor levels that UpdateVibroEffects applies each frame until they are
        /// changed or StopAllVibro clears them.
        /// </summary>
        public void PlayVibro(float leftMotorValue, float rightMotorValue)
        {
            m_currentVibroValueL = leftMotorValue;
            m_currentVibroValueR = rightMotorValue;
        }

        /// <summary>
        /// Replaces any current impulse rather than adding to it.
        /// </summary>
        public void PlayImpactVibro(float value)
        {
            m_impactVibroImpulse = value * VIBRO_IMPACT_IMPULSE_FACTOR;
        }

        /// <summary>
        /// Disables effect selection, stops every motor and any force feedback, and turns FFB off
        /// on the feedback component.
        /// </summary>
        public void StopAllInputFX()
        {
            m_isFXEnabled = false;
            StopAllVibro();
            m_wheelFeedback.StopFFBEffects(true);
            m_wheelFeedback.SetEnabledFFB(false);
        }

        /// <summary>
        /// Clearing the steering device makes the next tick pick rumble and force feedback again
        /// for the device in use.
        /// </summary>
        public void EnableAllInputFX()
        {
            m_isFXEnabled = true;
            m_wheelFeedback.SetEnabledFFB(true);
            m_lastSteeringDevice = null;
        }

        /// <summary>
        /// Clears every rumble input and stops all vibration-capable joysticks, not only the
        /// current one.
        /// </summary>
        public void StopAllVibro()
        {
            m_impactVibroImpulse = 0.0f;
            m_currentVibroValueL = m_currentVibroValueR = 0;
            foreach (var v in m_vibroControllers)
            {
                v.StopVibration();
            }
        }

        public void SetCursorVisibility(bool showCursor)
        {
            Cursor.visible = showCursor;
            // A visible cursor is unlocked, and a hidden one is locked.
            Cursor.lockState = showCursor ? CursorLockMode.None : CursorLockMode.Locked;
        }
        #endregion FrameWork

        /// <summary>
        /// Timing and look of the click effect: delay before the action runs, tween length, final
        /// alpha and final scale.
        /// </summary>
        [HeaderAttribute("Input FX Params")]
        public float onClickActionTimeOut = 0.1f;
        public float fxEfffectTime = 0.2f;
        public float fxEndFade = 0.1f;
        public float fxEndScale = 1.5f;
        /// <summary>
        /// Only one object can hold the lock at a time.
        /// </summary>
        static MonoBehaviour m_inputLockedObject = null;
        /// <summary>
        /// Frame on which a click effect started. 0 means no click effect is blocking input.
        /// </summary>
        static int m_blockInputFrame = 0;

        /// <summary>
        /// Replaces any earlier lock holder. Passing null releases the lock.
        /// </summary>
        public static void LockInput(MonoBehaviour obj)
        {
            m_inputLockedObject = obj;
        }

        public static MonoBehaviour GetLockedInputObject()
        {
            return m_inputLockedObject;
        }

        /// <summary>
        /// Input is locked while the app is unfocused, while a click effect is pending, or while
        /// the lock object is active and enabled.
        /// </summary>
        public static bool IsInputLocked()
        {
            return m_appLostFocus || IsBlockedByClickEffect() || (m_inputLockedObject && m_inputLockedObject.isActiveAndEnabled);
        }

        /// <summary>
        /// True only for the object holding the lock, and only while it is active and enabled.
        /// </summary>
        public static bool IsInputLocked(MonoBehaviour obj)
        {
            return (obj == m_inputLockedObject) && (m_inputLockedObject != null) && m_inputLockedObject.isActiveAndEnabled;
        }

        /// <summary>
        /// Blocks input and plays the click sound. It then sets the image to full alpha, fading it
        /// to fxEndFade and scaling it to fxEndScale on unscaled time, and restores color and scale
        /// on completion. DOKill(true) completes earlier tweens first, so their restore runs before
        /// the old values are captured. With the defaults the action runs after 0.1 s real time
        /// while the 0.2 s effect continues.
        /// </summary>
        System.Collections.IEnumerator PlayClickEffectCoroutine(Image image, System.Action action, bool skipPauseToAction)
        {
            m_blockInputFrame = Time.frameCount;
            PlayClickSound();
            if (image != null)
            {
                float time = fxEfffectTime;
                image.DOKill(true);
                var oldColor = image.color;
                var fxColor = oldColor;
                fxColor.a = 1.0f;
                image.color = fxColor;
                image.DOFade(this.fxEndFade, time).OnComplete(() => { image.color = oldColor; }).SetUpdate(true);
                RectTransform rt = image.rectTransform;
                rt.DOKill(true);
                Vector3 oldScale = rt.localScale;
                rt.DOScale(this.fxEndScale, time).OnComplete(() => { rt.localScale = oldScale; }).SetUpdate(true);
            }
            if (!skipPauseToAction)
                yield return new WaitForSecondsRealtime(onClickActionTimeOut);
            else
                yield return null;
            m_blockInputFrame = 0;
            action.SafeCall();
        }

        public static void PlayClickSound()
        {
            SoundController.Play2DUISound(SoundSample.DefaultBtn, 0.0f);
        }

        /// <summary>
        /// Safety release: a block older than 100 frames is dropped with a warning.
        /// </summary>
        static void TryUnblockClickEffect()
        {
            if ((m_blockInputFrame != 0) && (Time.frameCount - m_blockInputFrame > 100))
            {
                Debug.LogWarning("Unblocking input effect");
                m_blockInputFrame = 0;
            }
        }

        static bool IsBlockedByClickEffect()
        {
            return m_blockInputFrame != 0;
        }

        /// <summary>
        /// Does nothing while the UI is hidden or another click is still pending, in which case the
        /// action is not invoked. Without an image there is nothing to animate, so the pause is
        /// skipped.
        /// </summary>
        public void PlayClickEffect(Image image, System.Action action, bool skipPauseToAction)
        {
            if (KeepAliveManager.isUIHidden)
                return;
            if (IsBlockedByClickEffect())
            {
                return;
            }
            StartCoroutine(PlayClickEffectCoroutine(image, action, skipPauseToAction || image == null));
        }
        /// <summary>
        /// Page navigation runs its action without the click pause.
        /// </summary>
        public void PlayActionElementBindingPressedEffect(Binding.Components.ActionElementBinding actionBinding, System.Action action, bool skipPauseToAction = false)
        {
            if ((actionBinding.actionType == ActionType.NavNextPage) || (actionBinding.actionType == ActionType.NavPrevPage))
                skipPauseToAction = true;
            PlayClickEffect(actionBinding.clickEffectImage, action, skipPauseToAction);
        }

        /// <summary>
        /// Navigation plays no image effect and does not pause, but it still blocks input for a
        /// frame and plays the click sound.
        /// </summary>
        public void PlayNavigateEffect(ElementNavigate navigate, ActionType actionType, System.Action action)
        {
            PlayClickEffect(null, action, true);
        }

        /// <summary>
        /// Hotkeys behave like navigation: sound and a one-frame block with no image and no pause.
        /// </summary>
        public void PlayHotkeyPressedEffect(ActionType actionType, System.Action action)
        {
            PlayClickEffect(null, action, true);
        }

        /// <summary>
        /// Set once motors have been stopped, so that StopVibration is not repeated every frame
        /// while idle.
        /// </summary>
        bool m_zeroVibroSetted = false;
        private int m_pollingCount = 0;
        /// <summary>
        /// Setting true keeps pollingMode true through the next two UpdateActions calls; the third
        /// call brings the count to 0. Setting false clears it at once.
        /// </summary>
        public bool pollingMode { get { return m_pollingCount > 0; } set { m_pollingCount = value ? 3 : 0; } }
    }
}
