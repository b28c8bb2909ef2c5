/*
 * Queues packets together with their senders so they can be replayed later, in the order they were
 * registered, through a handler the caller supplies. A player's entries can be dropped when that
 * player leaves. A lost game clears the whole queue, and Handle drains it.
 */
using System;
using System.Collections.Generic;

namespace SyncMultiplayer
{
    public class DelayedPacketManager
    {
        public class DelayedData
        {
            public NetworkPlayer sender;
            public SmartfoxDataPackage data;
        }
        readonly List<DelayedData> m_delayedPackets = new List<DelayedData>();

        public int count => m_delayedPackets.Count;



        public void RegisterPacket(NetworkPlayer sender, SmartfoxDataPackage data)
        {
            DelayedData d = new DelayedData();
            d.sender = sender;
            d.data = data;
            m_delayedPackets.Add(d);
        }


        public void PlayerLost(NetworkPlayer player)
        {
            m_delayedPackets.RemoveAll((itr) => itr.sender == player);
        }


        public void GameLost()
        {
            m_delayedPackets.Clear();
        }


        public void Handle(Action<NetworkPlayer, SmartfoxDataPackage> handler)
        {
            int i = 0;
            try
            {
                for (; i < m_delayedPackets.Count; i++)
                {
                    DelayedData d = m_delayedPackets[i];
                    handler(d.sender, d.data);
                }
                m_delayedPackets.Clear();
            }
            catch
            {
                // If the handler throws at index i, entries 0 through i are removed, the failing
                // one included, and the exception is swallowed. The next Handle call therefore
                // resumes with the entry after the one that failed.
                m_delayedPackets.RemoveRange(0, i + 1);
            }
        }
    }
}
