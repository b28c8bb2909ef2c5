/*
 * Keeps the local player's score record current and carries it between clients. Drift events raise
 * the best score, and UpdatePoints folds the running race state into the record. GetPacketData
 * refreshes the record and packs it, and ApplyPackedData unpacks a remote copy into the sender's
 * record. The packing and unpacking methods must keep the same field order, because values are
 * read back by position.
 */
using Sfs2X.Entities.Data;

namespace SyncMultiplayer {
    public class NetGameSyncPointsSystem : BaseNetGameSystem
    {
        private NetworkGame m_game;
        private NetGameSubroomsSystem m_subrooms;

        public override void Attach(NetGameSystemsManager owner)
        {
            base.Attach(owner);
            m_game = owner.host;
            m_subrooms = owner.Get<NetGameSubroomsSystem>();
            // Unsubscribing before subscribing keeps a second Attach from registering the handler
            // twice.
            GameEvents.OnDriftPointsEarned -= OnDriftPointsEarned;
            GameEvents.OnDriftPointsEarned += OnDriftPointsEarned;
        }

        public override void OnGameConnect()
        {
            // A local player whose NetworkID is -1 is skipped, as the manager also does for
            // entering and leaving players.
            if (m_game.LocalPlayer.NetworkID == -1)
                return;
            m_game.LocalPlayer.points.Clear(true);
        }

        private void OnDriftPointsEarned(GameEvents.DriftPointsInfo e)
        {
            if (m_game.LocalPlayer.NetworkID == -1)
                return;
            var points = m_game.LocalPlayer.points;
            // Only a higher value is stored, so maxPoints holds the best drift score seen; e.g.
            // with 800 stored, 650 is ignored and 900 replaces it.
            if (e.curPoints <= points.maxPoints)
                return;
            points.maxPoints = (int)e.curPoints;
        }

        public void UpdatePoints()
        {
            var mainCurrent = States.mainCurrent as SyncNetFreerideRaceModeState;
            var localPlayer = m_game.LocalPlayer;
            var points = localPlayer.points;
            // Points grow by the change in raw drift points since the last call: going from 300 to
            // 450 adds 150. A drop such as 450 to 0 gives a negative change that is not added, and
            // the raw value still follows down to 0, so the next rise counts from there.
            var newDriftPoints = mainCurrent.currentDriftPoints - points.RAWDriftPoints;
            points.RAWDriftPoints = mainCurrent.currentDriftPoints;
            if (newDriftPoints > 0)
                points.points += newDriftPoints;
            if (m_subrooms.IsPlayerInRoom(false))
            {
                // Room states below 3 copy live values from the running race; higher states keep
                // the stored result.
                if ((int)m_subrooms.myRoom.state < 3)
                {
                    var activeUiXdsInfo = UIXDSInfoContext.instance;
                    // With an active XDS context the drift score comes from its converted scores,
                    // otherwise from the raw drift points.
                    points.driftPoints = !activeUiXdsInfo.activeXDS ? points.RAWDriftPoints : DriftControllerXDS.ConvertScoresToInt(activeUiXdsInfo.scores);
                    // Race time is penalty time plus current lap time, each taken as 0 when it has
                    // no value.
                    points.raceTime = mainCurrent.currentPenaltyTime.HasValue ? mainCurrent.currentPenaltyTime.Value : 0.0f;
                    points.raceTime += mainCurrent.currentLapTime.HasValue ? mainCurrent.currentLapTime.Value : 0.0f;
                    points.raceProgress = localPlayer.userCar == null ? 0 : (int)mainCurrent.checkpointManager.GetCompletedTrackPercent(localPlayer.userCar);
                }
                else
                {
                    if (m_subrooms.myRoom.settings.subroomMode == SubroomMode.TimeAttack)
                        points.raceTime = m_subrooms.myLastResult.time;
                    points.raceProgress = 100;
                }
            }
            else
                points.raceProgress = 100;
        }

        public SFSArray GetPacketData()
        {
            // Refreshing first makes the packet carry this frame's values.
            UpdatePoints();
            var points = m_game.LocalPlayer.points;
            var sfsArray = new SFSArray();
            // This order is the read order in ApplyPackedData: points, maxPoints, raceProgress,
            // driftPoints, raceTime.
            sfsArray.AddInt(points.points);
            sfsArray.AddInt(points.maxPoints);
            sfsArray.AddInt(points.raceProgress);
            sfsArray.AddInt(points.driftPoints);
            sfsArray.AddFloat(points.raceTime);
            return sfsArray;
        }

        public void ApplyPackedData(NetworkPlayer sender, ISFSArray array)
        {
            // Values are read by running position and overwrite all five fields of the sender's
            // record.
            var index = 0;
            sender.points.points = array.GetInt(index++);
            sender.points.maxPoints = array.GetInt(index++);
            sender.points.raceProgress = array.GetInt(index++);
            sender.points.driftPoints = array.GetInt(index++);
            sender.points.raceTime = array.GetFloat(index++);
        }
    }
}
