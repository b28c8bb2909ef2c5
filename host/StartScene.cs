using System;
using System.IO;
using System.Linq;
using DI;
using GameInput;
using SyncMultiplayer;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host
{
    // The start scene of the game, built by code as the engine would load it: the persistent services, the UI canvas
    // "Root"/"Contexts", the garage objects and the "States" object holding every game state. Tests build the same scene.
    public static class StartScene
    {
        // Forgets the previous scene and every engine and service stand-in state (a fresh process, as far as the game sees).
        public static void Reset(string persistentDataPath)
        {
            Engine.Reset();
            States.Reset();
            DependencyInjector.Clear();
            Rewired.ReInput.ResetStandIn();
            LogitechGSDK.ResetStandIn();
            Steamworks.SteamStandIn.Reset();
            FMODUnity.RuntimeManager.StandInReset();
            PelvaLix.Simulator.ResetAll();
            Customization.CarPartDatabase.externalDatabases.Clear();   // a new process has no workshop packages yet
            LocalizationService.ClearData();
            GameConsole.display.Clear();
            GameConsole.displayLineCounter.Clear();
            GameConsole.history.Clear();
            InputManager.settings = new InputSettings();
            HotkeyManager.Sleep(0f);
            Directory.CreateDirectory(persistentDataPath);
            Application.persistentDataPath = persistentDataPath;
        }

        public static void Build()
        {
            Persistent("EventSystem").AddComponent<EventSystem>();

            GameObject root = Persistent("Root");
            root.AddComponent<RectTransform>();
            // the canvas knows the scene's UI camera (screen <-> viewport: the race mirror saves its place with it)
            Camera uiCamera = Persistent("UICamera").AddComponent<Camera>();
            uiCamera.enabled = false;
            root.AddComponent<Canvas>().worldCamera = uiCamera;
            root.AddComponent<UICommon>();
            // the screens' node covers the canvas
            RectTransform contexts = new GameObject("Contexts", typeof(RectTransform)).GetComponent<RectTransform>();
            contexts.SetParent(root.transform, false);
            contexts.anchorMin = Vector2.zero;
            contexts.anchorMax = Vector2.one;
            contexts.sizeDelta = Vector2.zero;

            DependencyInjector.Register(Persistent("GameManager").AddComponent<GameManager>());

            GameObject services = Persistent("Services");
            services.AddComponent<TickManager>();
            services.AddComponent<TimeController>();
            services.AddComponent<SoundController>();
            services.AddComponent<KeepAliveManager>();
            services.AddComponent<NavigationInputModule>();

            // Steam is up before the scene wakes: InputManager.Awake loads input_<player hash>.cfg.
            GameOverlay.Overlay.Create();

            // InputManager.Awake resolves the force-feedback support, so both are registered before the object wakes.
            GameObject input = Persistent("InputManager");
            input.SetActive(false);
            DependencyInjector.Register(input.AddComponent<WheelForceFeedbackSupport>());
            DependencyInjector.Register(input.AddComponent<InputManager>());
            input.SetActive(true);

            DependencyInjector.Register(Persistent("NetworkController").AddComponent<NetworkController>());
            DependencyInjector.Register(Persistent("GameExpController").AddComponent<GameExpController>());

            Persistent("GarageCar3dView").AddComponent<GarageCar3dViewContext>();
            GameObject garageCamera = Persistent("GarageCamera");
            garageCamera.tag = "MainCamera";
            garageCamera.AddComponent<Camera>();
            garageCamera.AddComponent<CameraRotation>();
            garageCamera.AddComponent<MainMenuCamera>();
            new GameObject("ground").transform.SetParent(Persistent("GarageSurroundings").transform, false);

            // Every state of the game has its object under "States"; the driver enters StartState on its first frame.
            GameObject states = Persistent("States");
            states.AddComponent<StatesDriver>();
            foreach (Type type in typeof(BaseState).Assembly.GetTypes()
                .Where(t => typeof(BaseState).IsAssignableFrom(t) && !t.IsAbstract).OrderBy(t => t.Name))
            {
                GameObject state = new GameObject(type.Name);
                state.transform.SetParent(states.transform, false);
                state.AddComponent(type);
            }
        }

        private static GameObject Persistent(string name)
        {
            GameObject go = new GameObject(name);
            UnityEngine.Object.DontDestroyOnLoad(go);
            return go;
        }
    }
}
