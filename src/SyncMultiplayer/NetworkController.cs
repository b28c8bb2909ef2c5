/*
 * Keeps one NetworkGame alive for the session, forwards Unity's Update, LateUpdate and FixedUpdate
 * to it, and exposes static helpers for the lobby, rooms and connection. While the lobby is
 * active, Update retries the connection at most once every five seconds when the client is
 * disconnected, and gives up after a fixed number of attempts by switching to the multiplayer
 * state. An invitation stored by SaveInvitation waits until no loading state is current, then
 * becomes the auto-join target. The auto-join coroutine waits up to fifteen seconds for the lobby,
 * checks that the room exists, has space and has an allowed platform flag (asking the player if
 * needed), then joins it or returns to the garage.
 */
using System.Collections;
using DI;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SyncMultiplayer
{
    public class NetworkController : MonoBehaviour
    {
        private const string HOST = "127.0.0.1";
        private const int PORT = 9933;
        /// <summary>
        /// Set once by the first Awake; any later component finds it non-null and removes itself,
        /// so all static members share this one game.
        /// </summary>
        public static NetworkGame InstanceGame { get; private set; }
        /// <summary>
        /// True from LobbyEnter until LobbyExit or engine stop; both Reconnect and TryReconnect do
        /// nothing while it is false.
        /// </summary>
        public static bool IsActive { get; private set; }
        public const int MAX_RECONNECT_TIMES = 5;
        /// <summary>
        /// Read and reset by LobbyExit: when set, exit prepares the game for a map change instead
        /// of leaving the chat room.
        /// </summary>
        public static bool IsMapChanging = false;
        private GamePrefs m_prefs;
        /// <summary>
        /// Lets static StartAutoJoin run coroutines, which need a MonoBehaviour instance.
        /// </summary>
        private static NetworkController m_LocalInstance = null;

        #region Unity Callbacks Time Ordered

        void Awake()
        {
            if (InstanceGame != null)
            {
                // Destroy(this) removes only this component, not its GameObject.
                Destroy(this);
                return;
            }

            m_prefs = DependencyInjector.Resolve<GamePrefs>();

            InstanceGame = new NetworkGame();
            m_LocalInstance = this;

            GameOverlay.Overlay.OnReady += OnOverlayReady;

            GameConsole.SetCmd("disconnect", () => InstanceGame.Disconnect());
        }

        private void OnOverlayReady()
        {
        }

        /// <summary>
        /// Starting at float.MinValue makes the first five-second check in Reconnect pass at once.
        /// </summary>
        private static float m_LastConnectionTime = float.MinValue;


        /// <summary>
        /// Counts attempts since the last LobbyEnter, the only place it is reset.
        /// </summary>
        static int m_curReconnectCounter = 0;

        void Update()
        {
            Reconnect();
            InstanceGame.Update();
            UpdateInvitation();
        }

        void UpdateInvitation()
        {
            // Null or empty means no invitation is pending.
            if (string.IsNullOrEmpty(m_savedInvitation))
                return;

            // The invitation stays saved until no loading state is current, then it is handled on
            // a later frame.
            if (States.mainCurrent is LoadRaceState || States.current is LoadRaceState || States.current is LoadSceneState)
                return;

            BaseRaceState raceState = States.mainCurrent as BaseRaceState;
            // A race still waiting for the start button is pushed on before the invitation is
            // processed.
            if (raceState != null && !raceState.startPlayPressed)
                raceState.ForceContinuePlay();

            ProceedInvitation(m_savedInvitation);
            // Cleared so each saved invitation is handled only once.
            m_savedInvitation = string.Empty;
        }

        void LateUpdate()
        {
            InstanceGame.LateUpdate();
        }

        void FixedUpdate()
        {
            InstanceGame.FixedUpdate();
        }

        void Reconnect()
        {
            if (!IsActive)
                return;

            // The default ClientState is treated like Disconnected, meaning never connected.
            if (InstanceGame.State == ClientState.Disconnected || InstanceGame.State == default(ClientState))
            {
                // Unscaled time keeps the throttle running while the time scale is zero.
                if (Time.unscaledTime > m_LastConnectionTime + 5.0f)
                {
                    m_LastConnectionTime = Time.unscaledTime;
                    TryReconnect();
                }
            }
        }

        public static void TryReconnect()
        {
            if (IsActive)
            {
                // Example: calls 1 to 5 each call Connect; call 6 logs the error, shows the
                // message and changes to MultiplayerPCState; call 7 and later return silently
                // until LobbyEnter resets the counter.
                ++m_curReconnectCounter;

                if (m_curReconnectCounter > MAX_RECONNECT_TIMES)
                {
                    if (m_curReconnectCounter == MAX_RECONNECT_TIMES + 1)
                    {
                        GameLog.Print(AlertLevel.Error, "Multiplayer", "Reached max reconnection counter: " + MAX_RECONNECT_TIMES);
                        GUICommonGodVoice.ShowText(LocalizationKeys.no_server_connection.Localized(), 10f);
                        States.Change<MultiplayerPCState>();
                    }

                    return;
                }

                GameLog.Print(AlertLevel.Warning, "Multiplayer", "Trying reconnection #" + m_curReconnectCounter);
                Connect();
            }
        }

        public static void LobbyEnter()
        {
            // Only a client that has never connected is connected here; a Disconnected client is
            // left to the reconnect loop once IsActive is set.
            if (NetworkController.InstanceGame.State == default(ClientState))
            {
                Connect();
            }

            IsActive = true;
            m_curReconnectCounter = 0;
        }

        private static void Connect()
        {
            InstanceGame.Connect();
        }

        public static string GetCurrentRoomName()
        {
            // A user-created room name takes precedence over the current room's caption.
            if (!string.IsNullOrEmpty(NetworkGame.USER_CREATED_ROOM_NAME))
                return NetworkGame.USER_CREATED_ROOM_NAME;
            if (InstanceGame != null && InstanceGame.CurrentRoomOptions != null)
                return InstanceGame.CurrentRoomOptions.Caption;
            return string.Empty;
        }

        public static void LobbyExit()
        {
            IsActive = false;
            if (IsMapChanging)
            {
                InstanceGame.PrepareForChangeMap();
            }
            else
            {
                // The chat room is cleared only on a real exit, not during a map change.
                NetworkChat.ChangeRoom("");
            }

            InstanceGame.Disconnect();
            IsMapChanging = false;
        }

        public static bool JoinRoom(string roomID)
        {
            // Short-circuiting means the game's JoinRoom is only called in the lobby; otherwise
            // false is returned.
            return InstanceGame != null
                && InstanceGame.State == ClientState.JoinedLobby
                && InstanceGame.JoinRoom(roomID);
        }

        public static void JointByMeta(string roomId, string host, int port, bool matchmaking)
        {

            // Outside the lobby the request is dropped without feedback.
            if (InstanceGame != null && InstanceGame.State == ClientState.JoinedLobby)
            {
                InstanceGame.JoinByMeta(roomId, host, port, matchmaking);
            }
        }

        public string GenerateRoomCode()
        {
            if (InstanceGame == null)
                return "";

            // The digit count of the room count sets the code length. Example: 37 rooms make the
            // loop run twice, dec is 100, and the code is drawn from 1000 to 9999; with no rooms,
            // n is 1, dec is 10, and codes are 100 to 999.
            int n = Mathf.Max(1, InstanceGame.GetRooms().Count);

            int dec = 1;
            while (n > 0)
            {
                dec *= 10;
                n /= 10;
            }

            int maxTries = 0;
            string code = "";
            // Starting with an empty code forces at least one draw; after 100 tries the last
            // candidate is returned whether or not it is free.
            while (!IsCodeValid(code) && maxTries < 100)
            {
                ++maxTries;
                // Unity's integer Random.Range excludes its upper bound, so every code has the
                // same number of digits.
                code = Random.Range(dec * 10, dec * 100).ToString();
            }

            return code;
        }

        bool IsCodeValid(string code)
        {
            if (string.IsNullOrEmpty(code))
                return false;

            // Rooms are looked up by the decorated form, the code prefixed with "@".
            return !InstanceGame.IsRoomExist(DecorateRoomCode(code));
        }

        public static string DecorateRoomCode(string code)
        {
            return string.IsNullOrEmpty(code) ? "" : "@" + code;
        }

        public static void CreateRoom(int trackID, string password, string roomName, byte flags)
        {
            if (InstanceGame != null && InstanceGame.State == ClientState.JoinedLobby)
            {
                InstanceGame.CreateRoom(trackID, password, roomName, flags);
            }
            else
            {
                // On failure the input lock is released so the UI does not stay blocked.
                UILockInputContext.DisableLock();
                GUICommonGodVoice.ShowText(LocalizationKeys.unknown_error.Localized(), 3f);
            }
        }

        public void OnApplicationPause(bool willPause)
        {
            if (InstanceGame == null)
                return;

            if (!willPause)
            {
                // Service is called only on resume, not when pausing.
                InstanceGame.Service();
            }
        }
        #endregion

        #region Event Handlers
        private void OnEnable()
        {
            GameEvents.OnGameEngineStop += OnGameEngineStop;
        }

        private void OnDisable()
        {
            GameEvents.OnGameEngineStop -= OnGameEngineStop;
        }

        private void OnGameEngineStop(GameEvents.EventInfo e)
        {
            // Clearing IsActive also stops the reconnect loop.
            IsActive = false;

            if (InstanceGame != null)
                InstanceGame.Disconnect();
        }
        #endregion

        #region Debug Info
        void OnGUI()
        {
            // The debug overlay shows only when the UI group's level is at least Warning and the
            // Multiplayer group's level is below Warning.
            if (GameLog.Group("UI").alertLevel < AlertLevel.Warning)
                return;

            var group = GameLog.Group("Multiplayer");
            if (group.alertLevel >= AlertLevel.Warning)
                return;

            GUILayout.Label("State: " + InstanceGame.State.ToString());

            switch (InstanceGame.State)
            {
                case ClientState.JoinedLobby:
                    OnGUILobby();
                    break;

                case ClientState.Joined:
                    OnGUIRace();
                    break;
            }
        }

        void OnGUILobby()
        {
            GUILayout.Label("Lobby Screen");
        }

        void OnGUIRace()
        {
            NetGameSyncTimeSystem tsys = InstanceGame.systems.Get<NetGameSyncTimeSystem>();

            GUILayout.Label("My sync: " + tsys.GetError() + " " + tsys.inSync);
            GUILayout.Label("Local Time: " + Time.unscaledTime);
            GUILayout.Label("Model Time: " + tsys.GetModelTime());
            GUILayout.Label("FxMdl Time: " + tsys.GetModelFixedTime());
        }

        void OnDrawGizmos()
        {
            if (InstanceGame != null)
                InstanceGame.OnDrawGizmos();
        }

        #endregion Debug Info
        #region Invitation by URL
        public static void SaveInvitation(string roomName)
        {
            GUICommonGodVoice.ShowText(LocalizationKeys.invite_description.Localized(), 3f);
            // Only stored here; UpdateInvitation applies it once loading has finished.
            m_savedInvitation = roomName;
        }

        static void ProceedInvitation(string roomName)
        {
            if (string.IsNullOrEmpty(roomName))
                return;

            if (InstanceGame != null && InstanceGame.CurrentRoom != null && roomName == InstanceGame.CurrentRoom.Name)
            {
                // I am here alredy !
                GUICommonGodVoice.ShowText(LocalizationKeys.god_voice_you_here.Localized(), 3f);
                return;
            }

            // Set before either branch so StartAutoJoin, or whatever runs after the restart, can
            // see it through NeedAutoJoin.
            m_autoJoinRoomIdOrName = roomName;

            if (States.current is MultiplayerPCState)
                StartAutoJoin();
            else
                GameManager.GameRestart();
        }

        #endregion
        #region AutoJoin

        private static string m_autoJoinRoomIdOrName = null;
        private static string m_savedInvitation = null;

        /// <summary>
        /// Guards against two auto-join coroutines overlapping; a second start is logged and
        /// ignored.
        /// </summary>
        private static bool m_isAutoJoinInProgress = false;

        public static void TryEnterToMultiplayer(ContextOwner owner, bool needLock = true)
        {
            if (needLock)
                UILockInputContext.SetLock(owner);

            // The first callback runs when entry is approved, the second with a message when it is
            // refused.
            GameSync.TryEnterToMPZone(ApprovedEnterToMultiplayer, DisabledEnterToMultiplayer);
        }

        private static void ApprovedEnterToMultiplayer()
        {
            UILockInputContext.DisableLock();
            States.Change<MultiplayerPCState>();
        }

        private static void DisabledEnterToMultiplayer(string msg)
        {
            // A refusal also drops any pending auto-join target.
            m_autoJoinRoomIdOrName = string.Empty;
            UILockInputContext.DisableLock();
            GUICommonGodVoice.ShowText(msg, 10f);
            GarageGUIState.ExitToGarage();
        }

        public static bool StartAutoJoin()
        {
            if (!NeedAutoJoin())
                return false;

            m_LocalInstance.StartCoroutine(m_LocalInstance.ProceedAutoJoin());
            return true;
        }

        public static bool NeedAutoJoin() { return !string.IsNullOrEmpty(m_autoJoinRoomIdOrName); }

        private IEnumerator ProceedAutoJoin()
        {
            if (m_isAutoJoinInProgress)
            {
                Debug.LogError("AutoJoin in progress. Ingored.");
                yield break;
            }

            m_isAutoJoinInProgress = true;
            GUICommonGodVoice.ShowText(LocalizationKeys.god_voice_autojoin_invitation.Localized() ?? "", 3f);

            string roomIdToJoin = default;
            // The coroutine reports its result through the callback; null means the room cannot be
            // joined.
            yield return CheckRoomAvailability(result => roomIdToJoin = result);

            // Cleared whatever the result, so a failed auto-join is not retried.
            m_autoJoinRoomIdOrName = string.Empty;

            // JoinRoom also fails outside the lobby, which likewise sends the player back to the
            // garage.
            if (string.IsNullOrEmpty(roomIdToJoin) || !JoinRoom(roomIdToJoin))
            {
                TryReturnToGarageFromJoinRoomError();
            }

            m_isAutoJoinInProgress = false;
        }

        public static void TryReturnToGarageFromJoinRoomError()
        {
            if (UIStartScreen.IsShow)
                GarageGUIState.ExitToGarage();
        }

        private IEnumerator CheckRoomAvailability(System.Action<string> onCanJoin)
        {
            float timeOutTime = Time.unscaledTime + 15.0f;
            // Waits until the lobby is joined or fifteen seconds of unscaled time pass.
            yield return new WaitUntil(() => InstanceGame.LobbyState == ClientState.JoinedLobby || Time.unscaledTime > timeOutTime);
            if (InstanceGame.LobbyState != ClientState.JoinedLobby)
            {
                GUICommonGodVoice.ShowText(LocalizationKeys.invite_parse_error.Localized(), 3f);
                onCanJoin(null);
                yield break;
            }

            if (InstanceGame.CurrentRoom != null && InstanceGame.CurrentRoom.Name == m_autoJoinRoomIdOrName)
            {
                GUICommonGodVoice.ShowText(LocalizationKeys.god_voice_you_here.Localized(), 10f);
                onCanJoin(null);
                yield break;
            }

            // Searches rooms that filtering may have hidden from the normal list.
            var room = InstanceGame.FindInUnfilteredRooms(m_autoJoinRoomIdOrName);
            if (room != null)
            {
                GUICommonGodVoice.ShowText(LocalizationKeys.god_voice_autojoin.Localized() + " " + room.options.Caption, 3f);
                var roomFlag = NetworkGame.GetJoinFlag(room.options);
                // A full room is rejected before its platform flag is checked.
                if (room.options.PlayerCount >= room.options.MaxPlayers)
                {
                    GUICommonGodVoice.ShowText(LocalizationKeys.network_game_room_full.Localized(), 3f);
                    onCanJoin(null);
                    yield break;
                }
                // Any flag other than ALLOW is rejected unless it is CROSS_DISABLE with
                // cross-platform play off and the player accepts enabling it.
                if (roomFlag != JOIN_FLAG.ALLOW)
                {
                    bool canGo = false;
                    if (roomFlag == JOIN_FLAG.CROSS_DISABLE && !m_prefs.globals.crossPlatformPlay)
                    {
                        bool processed = false;

                        // The callback given with the Cancel label refuses; the one given with the
                        // Ok label turns on cross-platform play and moves the room back into the
                        // normal list.
                        UIMessageBox.ShowQuestion(LocalizationKeys.autojoin_to_crossplatform_room.Localized(), () =>
                        {
                            processed = true;
                            canGo = false;
                        }, LocalizationKeys.Cancel.Localized(), () =>
                        {
                            processed = true;
                            canGo = true;
                            m_prefs.globals.crossPlatformPlay = true;
                            InstanceGame.RestoreFilteredRoomToNormalList(room);
                        }, LocalizationKeys.Ok.Localized());

                        // Suspends the coroutine until the player picks either button.
                        yield return new WaitUntil(() => processed);
                    }

                    if (!canGo)
                    {
                        GUICommonGodVoice.ShowText(LocalizationKeys.invite_parse_error.Localized(), 4f);
                        onCanJoin(null);
                        yield break;
                    }
                }

                // The room's own Name is returned, which can differ from the id or name that was
                // searched.
                onCanJoin(room.options.Name);
                yield break;
            }
            // One frame passes before the missing room is reported.
            yield return null;
            GUICommonGodVoice.ShowText(LocalizationKeys.network_room_not_exist.Localized(), 6f);
            onCanJoin(null);
        }

        #endregion AutoJoin
    }
}
