using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace SyncMultiplayer
{
    // Brings a player who enters the room up to date with state the others keep (e.g. the open sub-rooms): systems
    // register a snapshot maker and an applier under a key; when a player enters, the master client sends it every
    // snapshot (PacketId.DataSync, "k" key, "d" data) and the newcomer's appliers take them.
    public class DataSyncManager : BaseNetGameSystem
    {
        private const string KEY = "k";
        private const string DATA = "d";

        private class Entry
        {
            public Func<ISFSObject> snapshot;
            public Action<NetworkPlayer, ISFSObject> apply;
        }

        private readonly Dictionary<string, Entry> m_entries = new Dictionary<string, Entry>();
        private NetworkGame m_game;

        public override void Attach(NetGameSystemsManager owner)
        {
            base.Attach(owner);
            m_game = owner.host;
            m_game.packetHandler.Subscribe(PacketId.DataSync, Handle);
        }

        public void Register(string key, Func<ISFSObject> snapshot, Action<NetworkPlayer, ISFSObject> apply)
        {
            m_entries[key] = new Entry { snapshot = snapshot, apply = apply };
        }

        public override void DoPlayerEnter(NetworkPlayer player)
        {
            if (player.IsLocal || !m_game.LocalPlayer.IsMasterClient)
                return;
            foreach (var kv in m_entries)
            {
                ISFSObject data = kv.Value.snapshot != null ? kv.Value.snapshot() : null;
                if (data == null)
                    continue;
                var package = new SmartfoxDataPackage(PacketId.DataSync);
                package.Add(KEY, kv.Key);
                package.Data.PutSFSObject(DATA, data);
                m_game.SendOthers(package, true, new int[] { player.NetworkID });
            }
        }

        private void Handle(NetworkPlayer sender, SmartfoxDataPackage data)
        {
            if (!data.Data.ContainsKey(KEY) || !data.Data.ContainsKey(DATA))
                return;
            Entry entry;
            if (m_entries.TryGetValue(data.Data.GetText(KEY), out entry) && entry.apply != null)
                entry.apply(sender, data.Data.GetSFSObject(DATA));
        }
    }
}
