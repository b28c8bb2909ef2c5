/*
 * Controls which pairs of player cars can physically collide by toggling Physics.IgnoreCollision
 * between their colliders. Each player holds one of 16 slots, and every unordered slot pair maps
 * to one bit of a triangular index. m_collisionMap holds the wanted state and m_commitedMap the
 * state actually applied. Collide groups set the wanted state (players in the same group collide),
 * and LateUpdate applies any differences, delaying the re-enabling of collision until a per-pair
 * time in m_stopList has passed. LateUpdate and group changes do nothing unless the Car and
 * LocalCar layers collide with each other, which is checked on connect and on reconnect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SyncMultiplayer
{
    public class NetGameCollisionManager : BaseNetGameSystem
    {
        public enum CollideState
        {
            On,
            Off,
            TurningOn
        }
        
        public const int MAX_SIZE = 16;

        /// <summary>
        /// The pair (i, j) with i &lt; j is stored at j*(j-1)/2 + i, so 16 slots need 120 bits. For
        /// example, slots 2 and 5 map to 10 + 2 = 12.
        /// </summary>
        BitArray m_collisionMap = new BitArray(MAX_SIZE * (MAX_SIZE - 1) / 2, true);
        BitArray m_commitedMap = new BitArray(MAX_SIZE * (MAX_SIZE - 1) / 2, true);
        NetworkPlayer[] m_slots = new NetworkPlayer[MAX_SIZE];
        Dictionary<string, List<NetworkPlayer>> m_collideGroups = new Dictionary<string, List<NetworkPlayer>>();
        /// <summary>
        /// Maps a pair's bit index to the unscaled time after which collision for that pair may be
        /// switched back on.
        /// </summary>
        Dictionary<int, float> m_stopList = new Dictionary<int, float>();
        NetworkGame m_game;
        private bool m_enabled;

        public override void Attach(NetGameSystemsManager owner)
        {
            base.Attach(owner);
            m_game = owner.host;
        }
        public override void LateUpdate()
        {
            if (!m_enabled)
                return;

            // k counts pairs in the same j-then-i order as the triangular formula, so at always
            // equals j*(j-1)/2 + i.
            int k = 0;
            int at = 0;
            float time = 0;
            // When there are more players than slots, nothing is applied this frame.
            if (m_game.Players.Count > MAX_SIZE)
                return;

            for (int j = 1; j < m_slots.Length; j++)
            {
                for (int i = 0; i < j; i++)
                {
                    at = k++;
                    if (at >= m_collisionMap.Length)
                    {
                        GUICommonGodVoice.ShowText(
                            "FatalError: collision manager is broken. Reconnection is needed.",
                            showTime: 10
                        );
                        return;
                    }
                    bool needToSet = m_collisionMap[at];
                    if (m_commitedMap[at] != needToSet)
                    {
                        var state = needToSet;
                        // Turning a pair on first registers a 5 second wait and skips the pair
                        // until that time has passed. Turning a pair off happens at once and
                        // cancels any pending wait.
                        if (state)
                        {
                            if (m_stopList.TryGetValue(at, out time))
                            {
                                if (!(Time.unscaledTime > time))
                                    continue;
                                m_stopList.Remove(at);
                            }else
                            {
                                m_stopList.Add(at, Time.unscaledTime + 5);
                                continue;
                            }
                        }else
                        {
                            m_stopList.Remove(at);
                        }
                        var left = m_slots[i];
                        var right = m_slots[j];
                        // The committed bit changes only once the colliders were actually updated,
                        // so a pair with an empty slot or a missing car is retried on the next
                        // frame.
                        if(left != null && right != null && ApplyColliderState(left.userCar, right.userCar, state))
                        {
                            m_commitedMap[at] = needToSet;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports the pair formed by the local player and the given car's player. time receives
        /// the seconds left before a pending re-enable, and the state is TurningOn while that time
        /// is positive. When the system is disabled, every pair reports On.
        /// </summary>
        public CollideState GetPlayerCollideState(RaceCar car, out float time)
        {
            time = 0f;
            if (!m_enabled)
                return CollideState.On;

            var a = m_game.LocalPlayer.SlotID;
            var b = car.networkPlayer.SlotID;

            // Orders the two slots so that a <= b, as the triangular index requires.
            if (a > b)
            {
                b = a; a = car.networkPlayer.SlotID;
            }

            int k = (b * (b - 1) >> 1) + a;
            if (m_stopList.ContainsKey(k))
            {
                time = m_stopList[k] - Time.unscaledTime;
                if (time < 0)
                {
                    if (!m_commitedMap.Get(k))
                        return CollideState.Off;
                    return CollideState.On;
                }
                return CollideState.TurningOn;
            }
            if (!m_commitedMap.Get(k))
                return CollideState.Off;
            return CollideState.On;
        }

        private bool ApplyColliderState(RaceCar left, RaceCar right, bool value)
        {
            if (left == null || right == null)
                return false;

            Collider[] lefts = left.GetComponentsInChildren<Collider>();
            Collider[] rights = right.GetComponentsInChildren<Collider>();
            foreach (Collider l in lefts)
            {
                foreach (Collider r in rights)
                {
                    // The ignore flag is the inverse of value, so true lets every collider of one
                    // car hit every collider of the other.
                    Physics.IgnoreCollision(l, r, !value);
                }
            }

            return true;
        }

        /// <summary>
        /// Resets every pair that involves this player's slot, pairing lower slots first and higher
        /// slots second.
        /// </summary>
        private void FlushCollideMap(NetworkPlayer player)
        {
            var selfId = player.SlotID;
            for (int i = 0; i < selfId; i++)
                FlushFor(i, selfId);
            for (int j = selfId + 1; j < m_slots.Length; j++)
                FlushFor(selfId, j);
        }


        private void FlushFor(int i, int j)
        {
            if (i < 0 || j < 0 || i >= m_slots.Length || j >= m_slots.Length)
                return;

            var left = m_slots[i];
            var right = m_slots[j];
            if (left != null && right != null)
            {
                // The colliders are disabled and the committed bit cleared right away. The wanted
                // bit is set from whether both players share a collide group. If they do,
                // LateUpdate waits 15 seconds for the empty default group and 5 seconds for a
                // named group before turning collision back on.
                int index = (j * (j - 1) >> 1) + i;
                ApplyColliderState(left.userCar, right.userCar, false);
                if (index >= 0 && index < m_commitedMap.Length)
                {
                    m_commitedMap[index] = false;
                    bool state = right.collideGroup == left.collideGroup;
                    m_collisionMap[index] = state;
                    if (state)
                    {
                        m_stopList[index] = string.IsNullOrEmpty(right.collideGroup) ? Time.unscaledTime + 15 : Time.unscaledTime + 5;
                    }
                    else
                    {
                        m_stopList.Remove(index);
                    }
                }
            }
        }

        public void PlayerSpawned(NetworkPlayer player)
        {
            FlushCollideMap(player);
        }

        /// <summary>
        /// Moves the player into the named group, creating the group when needed. The player is
        /// then marked as colliding with each member of its new group and as not colliding with
        /// members of any other group. Empty groups are collected first and removed only after the
        /// loop, so the dictionary is never changed while it is being enumerated. The call is
        /// ignored when the system is disabled, for a null player, or when NetworkID is -1.
        /// </summary>
        public void MovePlayerToColliderGroup(string group, NetworkPlayer player)
        {
            if (!m_enabled)
                return;

            if (player == null)
                return;

            if (player.NetworkID == -1)
                return;

            player.collideGroup = group;
            List<string> needToRemove = new List<string>();
            //remove from groups
            foreach (List<NetworkPlayer> itr in m_collideGroups.Values)
            {
                itr.RemoveAll(
                    p => player.PlayerId == p.PlayerId
                );
            }

            if (!m_collideGroups.TryGetValue(group, out List<NetworkPlayer> ls))
            {
                ls = new List<NetworkPlayer>();
                m_collideGroups.Add(group, ls);
            }
            ls.Add(player);
            //reset collide
            foreach (KeyValuePair<string, List<NetworkPlayer>> itr in m_collideGroups)
            {
                if (itr.Value.Count == 0)
                    needToRemove.Add(itr.Key);
                foreach (NetworkPlayer itr2 in itr.Value)
                {
                    SetCollideState(player, itr2, itr.Key == player.collideGroup);
                }
            }

            foreach (string itr in needToRemove)
            {
                m_collideGroups.Remove(itr);
            }
        }
        void SetCollideState(NetworkPlayer lhs, NetworkPlayer rhs, bool state)
        {
            if (lhs == rhs)
                return;

            byte a = lhs.SlotID;
            byte b = rhs.SlotID;

            if (a == b)
                return;

            if (a > b)
            {
                a = rhs.SlotID;
                b = lhs.SlotID;
            }

            // Uses the same triangular index as LateUpdate; the equal-slot check above keeps b at
            // 1 or more.
            int index = (b * (b - 1) >> 1) + a;
            m_collisionMap.Set(index, state);
        }

        public override void OnGameConnect()
        {
            OnReconnect();
        }
        /// <summary>
        /// Reassigns slots in the order of Players, so slot IDs can change after a reconnect, and
        /// players beyond the 16th get no slot. The wanted map is reset to all true before each
        /// player is flushed and placed in the empty default group.
        /// </summary>
        public override void OnReconnect()
        {
            var tca = LayerMask.NameToLayer("Car");
            var tcb = LayerMask.NameToLayer("LocalCar");
            m_enabled = !Physics.GetIgnoreLayerCollision(tca, tcb);

            m_collisionMap.SetAll(true);
            for (int i = 0; i < m_slots.Length; i++)
                m_slots[i] = null;


            int count_passed = 0;
            foreach (NetworkPlayer itr in m_game.Players)
            {
                if (count_passed >= m_slots.Length)
                    break;
                m_slots[count_passed] = itr;
                itr.SlotID = (byte)count_passed;
                FlushCollideMap(itr);
                MovePlayerToColliderGroup("", itr);
                count_passed++;
            }
        }

        /// <summary>
        /// Takes the lowest free slot. If all 16 slots are in use, the player gets none and its
        /// SlotID is left unchanged.
        /// </summary>
        public override void DoPlayerEnter(NetworkPlayer player)
        {
            for (var i = 0; i < m_slots.Length; i++)
            {
                if (m_slots[i] == null)
                {
                    m_slots[i] = player;
                    player.SlotID = (byte)i;
                    FlushCollideMap(player);
                    MovePlayerToColliderGroup("", player);
                    return;
                }
            }
        }

        public override void DoPlayerLeave(NetworkPlayer player)
        {
            List<string> needToRemove = new List<string>();
            foreach (KeyValuePair<string, List<NetworkPlayer>> itr in m_collideGroups)
            {
                itr.Value.RemoveAll(p => player.PlayerId == p.PlayerId);
                if (itr.Value.Count == 0)
                    needToRemove.Add(itr.Key);
            }

            foreach (string itr in needToRemove)
            {
                m_collideGroups.Remove(itr);
            }

            // The slot is freed only if it still holds this player.
            if (m_slots[player.SlotID] == player)
                m_slots[player.SlotID] = null;
        }
    }
}
