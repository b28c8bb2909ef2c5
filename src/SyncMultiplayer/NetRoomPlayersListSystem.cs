using System.Collections.Generic;

namespace SyncMultiplayer
{
    // Keeps the room's player list (room variable "o": the players' ids) current, so the lobby can tell which rooms
    // friends are in (NetworkRoomItemController). The master client writes it when players come or go.
    public class NetRoomPlayersListSystem : BaseNetGameSystem
    {
        private const char SEPARATOR = ';';

        private NetworkGame m_game;
        private bool m_dirty;

        public override void Attach(NetGameSystemsManager owner)
        {
            base.Attach(owner);
            m_game = owner.host;
        }

        public override void OnReconnect()
        {
            m_dirty = true;
        }

        public override void ChangeMasterState(bool isMaster)
        {
            m_dirty |= isMaster;
        }

        public override void DoPlayerEnter(NetworkPlayer player)
        {
            m_dirty = true;
        }

        // The leaving player is still listed now; the list is written on the next update.
        public override void DoPlayerLeave(NetworkPlayer player)
        {
            m_dirty = true;
        }

        public override void Update()
        {
            if (!m_dirty || !m_game.LocalPlayer.IsMasterClient || m_game.CurrentRoomOptions == null)
                return;
            m_dirty = false;

            var ids = new List<string>();
            foreach (var player in m_game.Players)
                ids.Add(player.PlayerId.ToString());
            string list = string.Join(SEPARATOR.ToString(), ids);

            SmartfoxRoomOptions current = m_game.CurrentRoomOptions;
            if (current.RoomPlayersList == list)
                return;
            SmartfoxRoomOptions options = current.Clone();
            options.RoomPlayersList = list;
            m_game.SendChangedRoomOptions(options);
        }
    }
}
