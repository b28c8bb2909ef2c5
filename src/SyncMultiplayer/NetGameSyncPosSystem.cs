/*
 * Replicates car positions and inputs between clients. Once clock sync is established, Update
 * sends about 30 times a second the local car's spawn generation, its send time in shared fixed
 * model time and its serialized controls, and every 100 ms it adds points and ping.
 * PH_Controls.Handle stores each incoming frame in the sender's PosSyncInfo interpolator and
 * spawns or hides that car. Before every physics step, each PosSyncInfo samples its interpolator
 * in Sync, either teleporting on respawn or turning the gap into position and rotation errors that
 * its per-frame Update bleeds into the rigidbody.
 */
using PelvaLix;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SyncMultiplayer {
    public class NetGameSyncPosSystem : BaseNetGameSystem {
        private const int SYNC_HZ = 30;

        private NetworkGame m_game;
        /// <summary>
        /// A 33 ms period between control packets gives the roughly 30 Hz of SYNC_HZ; player info
        /// goes out every 100 ms.
        /// </summary>
        private TimeKeeper m_syncPlayer = new TimeKeeper(33);
        private TimeKeeper m_syncPlayerInfo = new TimeKeeper(100);

        private Dictionary<int, PosSyncInfo> m_SyncInfos = new Dictionary<int, PosSyncInfo>();

        /// <summary>
        /// Static so the nested packet handler and PosSyncInfo can reach them; each Attach
        /// overwrites them.
        /// </summary>
        private static NetGameCollisionManager m_collisions;
        private static NetGameSyncPointsSystem m_points;
        private static NetGameSubroomsSystem m_subrooms;
        private static NetGameSyncTimeSystem m_syncTime;
        /// <summary>
        /// Seconds subtracted from the sample time in Sync, set by the cl_timebiass console
        /// command; e.g. 0.1 shows remote cars 100 ms further in the past.
        /// </summary>
        private static float timeBiass = 0f;

        public override void Attach(NetGameSystemsManager owner) {
            base.Attach(owner);
            m_game = owner.host;
            m_points = owner.Get<NetGameSyncPointsSystem>();
            m_subrooms = owner.Get<NetGameSubroomsSystem>();
            m_collisions = owner.Get<NetGameCollisionManager>();
            m_syncTime = owner.Get<NetGameSyncTimeSystem>();
            m_game.packetHandler.Subscribe(PacketId.Controls, new PH_Controls(this).Handle);
            GameConsole.SetCmd("cl_timebiass", delegate () {
                // The command needs its name plus one value; a missing or unparsable value leaves
                // the bias unchanged.
                if (GameConsole.cmdArgs.Length < 2)
                    return;
                var result = 0.0f;
                if (!float.TryParse(GameConsole.cmdArgs[1], out result))
                    return;
                timeBiass = result;
            }, GameConsole.Flags.None);
        }

        public override void OnReconnect() {
            // Rebuilt from the current player list, so every previous interpolator and stored
            // error is dropped.
            m_SyncInfos.Clear();
            foreach (var player in m_game.Players)
                m_SyncInfos.Add(player.NetworkID, new PosSyncInfo(player));
        }

        public override void DoPlayerEnter(NetworkPlayer player) {
            // A duplicate entry is logged and the existing info is kept.
            if (m_SyncInfos.ContainsKey(player.NetworkID)) {
                GameLog.Print(AlertLevel.Error, "Multiplayer", string.Format("player:{0} already exists!", (object)player.NetworkID), null);
            } else {
                m_SyncInfos.Add(player.NetworkID, new PosSyncInfo(player));
            }
        }

        public override void DoPlayerLeave(NetworkPlayer player) {
            m_SyncInfos.Remove(player.NetworkID);
        }

        public override void Update() {
            // Nothing is sent until the time system is in sync, because send times are stamped in
            // model time.
            if (m_syncPlayer.ShouldExecute && m_syncTime.inSync) {
                var mainCurrent = States.mainCurrent as SyncNetFreerideRaceModeState;
                var localPlayer = m_game.LocalPlayer;
                var data = PH_Controls.ConstructData(this, localPlayer, mainCurrent.userCar);
                if (m_syncPlayerInfo.ShouldExecute) {
                    // Ping in milliseconds comes from the clock system's last accepted half round
                    // trip; e.g. 0.045 s becomes 45.
                    localPlayer.ping = Mathf.FloorToInt(m_syncTime.GetError() * 1000f);
                    data.AddSFSArray(PH_Controls.Code.PointsData, m_points.GetPacketData());
                    data.Add(PH_Controls.Code.PingData, localPlayer.ping);
                    m_syncPlayerInfo.Reset();
                }
                m_game.SendRealtimeData(data);
                m_syncPlayer.Reset();
            }

            // Every player's info is smoothed, including the local one, whose Update returns at
            // once.
            foreach (KeyValuePair<int, PosSyncInfo> keyValuePair in m_SyncInfos)
                keyValuePair.Value.Update();
        }

        public override void OnDrawGizmos() {
            if (m_SyncInfos == null)
                return;
            foreach (var posSyncInfo in m_SyncInfos.Values)
                posSyncInfo.OnDrawGizmos();
        }

        /// <summary>
        /// Handles Controls packets: it builds outgoing ones and applies incoming ones to the
        /// sender's sync info.
        /// </summary>
        private class PH_Controls {
            public const PacketId ID = PacketId.Controls;
            private NetGameSyncPosSystem m_syncPos;

            public PH_Controls(NetGameSyncPosSystem syncPos) {
                m_syncPos = syncPos;
            }

            private static SmartfoxDataPackage m_dataSmartfoxDataPackage;

            /// <summary>
            /// The package is created once, and the same instance is returned on every call, so
            /// every send uses one shared object.
            /// </summary>
            public static SmartfoxDataPackage ConstructData(
            NetGameSyncPosSystem syncPos,
            NetworkPlayer player,
            RaceCar car) {
                if (m_dataSmartfoxDataPackage == null)
                    m_dataSmartfoxDataPackage = new SmartfoxDataPackage(PacketId.Controls);
                var arr = new SFSArray();
                // This layout matches Code: index 0 holds the spawn generation, 1 the send time
                // converted to fixed model time, and 2 the serialized controls.
                arr.AddByte(player.spawnGeneration);
                arr.AddFloat(m_syncTime.ConvertToFixedModel(Time.fixedTime));
                if (car == null)
                    arr.AddByteArray(new ByteArray(CustomTypes.SerializeCarxInputControls(null)));
                else
                    arr.AddByteArray(new ByteArray(CustomTypes.SerializeCarxInputControls(car)));
                m_dataSmartfoxDataPackage.AddSFSArray(Code.PosData, arr);
                return m_dataSmartfoxDataPackage;
            }

            public void Handle(NetworkPlayer player, SmartfoxDataPackage data) {
                // Needs an entry for the sender, added by DoPlayerEnter or OnReconnect; a missing
                // one throws from the dictionary indexer.
                var posInfo = m_syncPos.GetRAWInfo(player.NetworkID);
                var sfsArray = data.Data.GetSFSArray(Code.PosData);
                player.spawnGeneration = sfsArray.GetByte((int) Code.PosGeneration);
                var actionTime = sfsArray.GetFloat((int) Code.SentTime);
                // Frames older than the newest stored one are dropped, so out-of-order packets
                // cannot move the car backwards. Before sync, times cannot be compared, so the
                // whole packet, including points and ping, is ignored.
                if (!m_syncTime.inSync || posInfo.lastTimeUpdated > actionTime)
                    return;

                if (data.Data.ContainsKey(Code.PointsData))
                    m_points.ApplyPackedData(player, data.Data.GetSFSArray(Code.PointsData));

                if (data.Data.ContainsKey(Code.PingData))
                    player.ping = data.Data.GetInt(Code.PingData);

                // A car whose physics component is disabled is hidden, and its frame is not
                // stored.
                if (player.userCar != null && !player.userCar.carX.enabled) {
                    player.userCar.gameObject.SetActive(false);
                    return;
                }

                var frame = CustomTypes.DeserializeCarxInputControls(sfsArray.GetByteArray((int) Code.Position).Bytes);
                // Only the x coordinate is checked; a NaN or infinite x discards the frame.
                if (float.IsNaN(frame.position.x) || float.IsInfinity(frame.position.x))
                    return;
                frame.modelTime = actionTime;
                frame.posGeneration = player.spawnGeneration;
                posInfo.interpolator.AddData(ref frame);
                posInfo.lastTimeUpdated = actionTime;

                if (m_subrooms.IsPlayerInRoom(true)) {
                    var myRoom = m_subrooms.myRoom;
                    // Hides the sender when the local player leads an XDS tandem in a room without
                    // the XDS collide flag.
                    var flag = (myRoom.settings.xdsFlags & SubroomFlags.XDSCollide) == 0
                        && (myRoom.settings.subroomMode == SubroomMode.XDS && myRoom.tandemLeadId == m_syncPos.m_game.LocalPlayer.PlayerId);

                    // Frames from players outside the local player's room, or hidden by the rule
                    // above, are stored but flagged Inactive, so Sync disables their car.
                    if (!player.isInMyRoom || flag) {
                        posInfo.interpolator.MarkLastWithFlags(DataFrameFlags.Inactive);
                        return;
                    }
                }

                if (player.ugcCarReadyForConstruction)
                    player.ConstructUGCCar();

                // With no car yet, this waits while the car loads and otherwise spawns it; the
                // spawn callback wires up syncing.
                if (player.userCar == null) {
                    if (player.IsCarLoading())
                        return;
                    player.NetworkSpawn(delegate {
                        m_collisions.PlayerSpawned(player);
                        posInfo.fwdPosError = Vector3.zero;
                        posInfo.sidePosError = Vector3.zero;
                        posInfo.syncRotError = Quaternion.identity;
                        // Removing before adding keeps a respawn from hooking UpdateSync twice.
                        Singletone<Simulator>.instance.OnPreSimulationEvent -= posInfo.UpdateSync;
                        Singletone<Simulator>.instance.OnPreSimulationEvent += posInfo.UpdateSync;
                        player.userCar.OnCollisionEnterEvent += posInfo.HandleCollision;
                        // Starts the car at the newest received pose rather than wherever it
                        // spawned.
                        player.userCar.transform.position = posInfo.interpolator.GetLast().position;
                        player.userCar.transform.rotation = posInfo.interpolator.GetLast().rotation;
                        GameOverlay.Overlay.NotifyMPFeature(NetworkController.InstanceGame.Players.Count > 1);
                    });
                }

                // A finished room member gets a Finished frame, which Sync turns into a handbrake
                // stop. Anyone else is marked dirty, so the next Sync also copies velocities.
                if (m_subrooms.IsPlayerInRoom(false) && player.isInMyRoom && player.isFinished) {
                    posInfo.interpolator.MarkLastWithFlags(DataFrameFlags.Finished);
                } else {
                    posInfo.isSyncDirty = true;
                }
            }

            /// <summary>
            /// Indices into the position array and keys in the package, shared by the sending and
            /// the receiving side.
            /// </summary>
            public class Code {
                public static byte PosGeneration = 0;
                public static byte SentTime = 1;
                public static byte Position = 2;
                public static string PosData = "d";
                public static string PointsData = "p";
                public static string PingData = "s";
            }
        }

        public PosSyncInfo GetRAWInfo(int actorID) {
            // Throws KeyNotFoundException for an unknown ID.
            return m_SyncInfos[actorID];
        }

        /// <summary>
        /// Runs on first show and on a generation change. It refreshes camera tracking if the
        /// camera follows this car, clears skid and smoke effects, shows the car and zeroes the
        /// smoothing errors, so Update does not pull the car after the teleport.
        /// </summary>
        private static void InstantRepositionCar(RaceCar car, PosSyncInfo posInfo) {
            if (car == null)
                return;
            if (CameraSwitch.instance.GetCar() == car)
                CameraSwitch.instance.UpdateNetworkTrack();
            car.ClearSkidmark();
            car.ClearSmoke();
            car.gameObject.SetActive(true);
            posInfo.fwdPosError = Vector3.zero;
            posInfo.sidePosError = Vector3.zero;
            posInfo.syncRotError = Quaternion.identity;
        }

        /// <summary>
        /// Per-player sync state: the interpolator of received frames, the remaining position and
        /// rotation error, and the flags that tell Sync whether to teleport, copy velocity or stop.
        /// </summary>
        public class PosSyncInfo {
            public NetGameCircularInterpolator interpolator;
            public float lastTimeUpdated;
            public float lockedByCollision;

            public bool isSyncDirty;
            public float syncSteer;
            public Quaternion syncRotError;
            public Vector3 fwdPosError;
            public Vector3 sidePosError;
            public int syncGeneration;
            private RaceCarFromCollderCache m_raceCarCollderCache = new RaceCarFromCollderCache();
            private Vector3 m_debugSyncPosition;
            public NetworkPlayer host;

            public PosSyncInfo(NetworkPlayer host) {
                this.host = host;
                isSyncDirty = false;
                // MinValue means no collision lock, and it lets the first packet's time pass the
                // staleness check.
                lockedByCollision = float.MinValue;
                lastTimeUpdated = float.MinValue;
                // The interpolator holds 20 frames.
                interpolator = new NetGameCircularInterpolator(host, 20);
            }

            public void HandleCollision(Collision collInfo) {
                // Ignores contacts with a relative speed under about 7.07 (a square of 50) and
                // contacts whose collider maps to no car.
                if (collInfo.relativeVelocity.sqrMagnitude < 50.0f)
                    return;
                if (m_raceCarCollderCache.GetCar(collInfo) == null)
                    return;
                // After a hard contact with a car, Sync stops correcting the pose for twice the
                // current one-way delay, e.g. 2 × 0.05 = 0.1 s, and the leftover error is dropped.
                lockedByCollision = Time.unscaledTime + 2f * m_syncTime.GetError();
                fwdPosError = Vector3.zero;
                sidePosError = Vector3.zero;
                syncRotError = Quaternion.identity;
            }

            /// <summary>
            /// Each frame moves the remote car part of the way toward its synced pose. Steering
            /// eases toward syncSteer, the sideways error shrinks by 2·dt of itself, the forward
            /// error by dt of itself, and the rotation by a 4·dt lerp. E.g. with side 1 m, forward
            /// 0.5 m and dt 0.02, the car moves 0.04 m and 0.01 m, leaving 0.96 and 0.49.
            /// </summary>
            public void Update() {
                if (host.IsLocal || host.userCar == null)
                    return;
                Car carX = host.userCar.carX;
                Rigidbody getRigidbody = carX.getRigidbody;
                carX.SetSteer(Mathf.Lerp(carX.GetSteer(), syncSteer, Time.deltaTime * 10f), false);
                float magnitude1 = sidePosError.magnitude;
                float magnitude2 = fwdPosError.magnitude;
                var vector3_1 =
                    Vector3.MoveTowards(Vector3.zero, sidePosError, 2.0f * Time.deltaTime * magnitude1);
                var vector3_2 = Vector3.MoveTowards(Vector3.zero, fwdPosError, Time.deltaTime * magnitude2);
                var from = vector3_1 + vector3_2;
                var quaternion = Quaternion.Lerp(Quaternion.identity, syncRotError, 4f * Time.deltaTime);
                var f = magnitude1 + magnitude2;
                // When the combined error exceeds 6 or the step is longer than the errors, the
                // whole remaining correction is applied at once and the errors are cleared.
                if (f > 6.0f || from.sqrMagnitude > f * f) {
                    from = fwdPosError + sidePosError;
                    quaternion = syncRotError;
                    fwdPosError = Vector3.zero;
                    sidePosError = Vector3.zero;
                    syncRotError = Quaternion.identity;
                } else {
                    fwdPosError -= vector3_2;
                    sidePosError -= vector3_1;
                    // Removes the part of the rotation just applied from what is left.
                    syncRotError *= Quaternion.Inverse(quaternion);
                }

                getRigidbody.MovePosition(getRigidbody.position + from);
                getRigidbody.MoveRotation(getRigidbody.rotation * quaternion);
            }

            public void OnDrawGizmos() {
                if (host.IsLocal || host.userCar == null)
                    return;
                Gizmos.color = Color.red;
                Gizmos.DrawSphere(m_debugSyncPosition + Vector3.up * 0.5f, 0.5f);
            }

            /// <summary>
            /// Once subscribed in the spawn callback, this runs before each simulation step.
            /// </summary>
            public void UpdateSync() {
                if (host.userCar == null)
                    return;
                Sync(host.userCar.carX);
            }

            private void Sync(Car car) {
                // Samples the interpolator at shared fixed model time minus the bias, so every
                // client looks up the same moment.
                PosDataFrame dataFrame = interpolator.GetDataFrame(m_syncTime.GetModelFixedTime() - timeBiass);
                m_debugSyncPosition = dataFrame.position;
                // An Inactive frame hides the car until a later active frame arrives.
                if (dataFrame.IsFlaged(DataFrameFlags.Inactive)) {
                    if (host.userCar != null)
                        host.userCar.gameObject.SetActive(false);
                    return;
                }

                if (dataFrame.IsFlaged(DataFrameFlags.Finished)) {
                    if (host.userCar == null)
                        return;
                    car.handbrake = 1f;
                    car.accelerate = 0.0f;
                    car.brake = 0.0f;
                    fwdPosError = Vector3.zero;
                    sidePosError = Vector3.zero;
                    syncRotError = Quaternion.identity;
                    isSyncDirty = false;
                    return;
                }

                var getRigidbody = car.getRigidbody;
                // A hidden car, or one whose spawn generation changed, is teleported to the
                // frame's pose instead of smoothed. It is marked dirty so velocities are copied on
                // the next pass.
                if (!host.userCar.gameObject.activeSelf) {
                    syncGeneration = dataFrame.posGeneration;
                    InstantRepositionCar(host.userCar, this);
                    getRigidbody.position = dataFrame.position;
                    getRigidbody.rotation = dataFrame.rotation;
                    m_collisions.PlayerSpawned(host);
                    isSyncDirty = true;
                } else if (syncGeneration != dataFrame.posGeneration) {
                    syncGeneration = dataFrame.posGeneration;
                    InstantRepositionCar(host.userCar, this);
                    getRigidbody.position = dataFrame.position;
                    getRigidbody.rotation = dataFrame.rotation;
                    m_collisions.PlayerSpawned(host);
                    isSyncDirty = true;
                } else {
                    // Skips the step when the interpolator had to extrapolate and no fresh packet
                    // has arrived since the last sync; the two conditions reduce to that.
                    if (interpolator.lastExtrapolated && (!interpolator.lastExtrapolated || !isSyncDirty))
                        return;
                    syncSteer = dataFrame.steer;
                    car.accelerate = dataFrame.accelerate;
                    // The cast through sbyte makes a stored value above 127 read as a negative
                    // gear.
                    car.gear = (int) (sbyte) dataFrame.gear;
                    car.brake = dataFrame.brake;
                    car.handbrake = dataFrame.handbrake;
                    if (host.userCar.flares)
                        host.userCar.flares.flares.SetActive(dataFrame.flares);
                    // Inputs still apply during the collision lock; only pose correction waits.
                    if (Time.unscaledTime < (double) lockedByCollision)
                        return;
                    if (isSyncDirty) {
                        // Velocities are copied only once per new packet, not on every step.
                        getRigidbody.velocity = dataFrame.velocity;
                        getRigidbody.angularVelocity = dataFrame.angularVelocity;
                    }

                    isSyncDirty = false;
                    var vector3 = dataFrame.position - getRigidbody.position;
                    // The gap is split along the frame's velocity: the part along it becomes the
                    // forward error and the rest the side error, which Update corrects twice as
                    // fast. With zero velocity, Vector3.Project yields zero, so the whole gap
                    // becomes side error.
                    fwdPosError = Vector3.Project(vector3, dataFrame.velocity.normalized);
                    sidePosError = vector3 - fwdPosError;
                    syncRotError = Quaternion.Inverse(getRigidbody.rotation) * dataFrame.rotation;
                }
            }
        }
    }
}
