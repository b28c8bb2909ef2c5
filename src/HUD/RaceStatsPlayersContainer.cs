using System.Collections.Generic;
using SyncMultiplayer;
using UnityEngine;

namespace HUD
{
    // The room's players as the race stats screen and the spectator view list them: ranked by points (the local
    // player among them), the one selected, the next or previous one to watch; avatars loaded once per player.
    public class RaceStatsPlayersContainer
    {
        private readonly List<UIRaceStatsContext.PlayerStatsItem> m_items = new List<UIRaceStatsContext.PlayerStatsItem>();
        private readonly Dictionary<ulong, Texture> m_avatars = new Dictionary<ulong, Texture>();
        private readonly List<NetworkPlayer> m_listed = new List<NetworkPlayer>();
        private NetworkPlayer m_selected;

        public List<UIRaceStatsContext.PlayerStatsItem> playersList
        {
            get { return m_items; }
        }

        private static List<NetworkPlayer> players
        {
            get
            {
                NetworkGame game = NetworkController.InstanceGame;
                return game != null ? game.Players : new List<NetworkPlayer>();
            }
        }

        public void FillPlayersList()
        {
            var ranked = new List<NetworkPlayer>(players);
            ranked.Sort((a, b) => b.points.points.CompareTo(a.points.points));

            m_items.Clear();
            m_listed.Clear();
            for (int i = 0; i < ranked.Count; i++)
            {
                m_items.Add(new UIRaceStatsContext.PlayerStatsItem(this, ranked[i], i + 1));
                m_listed.Add(ranked[i]);
            }
        }

        // true when players came or went since the list was filled
        public bool UpdateListIfNeed()
        {
            List<NetworkPlayer> now = players;
            if (now.Count != m_listed.Count)
                return true;
            foreach (var player in now)
            {
                if (!m_listed.Contains(player))
                    return true;
            }
            return false;
        }

        public void RefreshListViewData()
        {
            foreach (var item in m_items)
                item.Refresh();
        }

        // Keeps the list current (refilled when players changed, else refreshed).
        public void Update()
        {
            if (UpdateListIfNeed())
                FillPlayersList();
            else
                RefreshListViewData();
        }

        // The item of the car the camera follows.
        public UIRaceStatsContext.PlayerStatsItem GetItemWithSelectedCar()
        {
            RaceCar watched = CameraSwitch.instance != null ? CameraSwitch.instance.GetCar() : null;
            foreach (var item in m_items)
            {
                if (watched != null && item.player.userCar == watched)
                    return item;
            }
            return GetSelectedItem();
        }

        public UIRaceStatsContext.PlayerStatsItem GetSelectedItem()
        {
            foreach (var item in m_items)
            {
                if (item.player == m_selected)
                    return item;
            }
            return null;
        }

        public void SetSelectedIndex(UIRaceStatsContext.PlayerStatsItem item)
        {
            if (item != null)
                m_selected = item.player;
        }

        // The next (or previous) player after the selected one whose car is on the track; it becomes the selected one.
        // With nobody else to watch, the local player's item.
        public UIRaceStatsContext.PlayerStatsItem GetNextTarget(bool next)
        {
            if (m_items.Count == 0 || UpdateListIfNeed())
                FillPlayersList();
            if (m_items.Count == 0)
                return null;

            int start = m_items.IndexOf(GetSelectedItem() ?? GetItemWithSelectedCar());
            int step = next ? 1 : -1;
            int count = m_items.Count;
            for (int i = 1; i <= count; i++)
            {
                int index = start < 0 ? (next ? i - 1 : count - i) : ((start + step * i) % count + count) % count;
                var item = m_items[index];
                RaceCar car = item.player.userCar;
                if (!item.player.IsLocal && car != null && car.gameObject.activeSelf)
                {
                    m_selected = item.player;
                    return item;
                }
            }

            foreach (var item in m_items)
            {
                if (item.player.IsLocal)
                    return item;
            }
            return m_items[0];
        }

        public bool ContainsAvatar(ulong uid)
        {
            return m_avatars.ContainsKey(uid);
        }

        public Texture GetCachedAvatar(ulong uid)
        {
            Texture texture;
            return m_avatars.TryGetValue(uid, out texture) ? texture : null;
        }

        public void CacheAvatar(ulong uid, Texture2D texture)
        {
            if (texture != null)
                m_avatars[uid] = texture;
        }

        public void ClearData()
        {
            m_items.Clear();
            m_listed.Clear();
            m_avatars.Clear();
            m_selected = null;
        }
    }
}
