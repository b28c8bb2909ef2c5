using System;
using System.Collections.Generic;
using UnityEngine;

namespace CarX.StaffScripts
{
    // One trigger zone made of the trigger colliders of its child objects: each other collider enters once (when its
    // first overlap begins), stays once a physics step, and exits when its last overlap ends.
    public class CompositeTriggerZone : MonoBehaviour
    {
        private readonly Dictionary<Collider, int> m_overlaps = new Dictionary<Collider, int>();
        private readonly Dictionary<Collider, float> m_lastStay = new Dictionary<Collider, float>();

        public event Action<Collider> onTriggerEnter;
        public event Action<Collider> onTriggerStay;
        public event Action<Collider> onTriggerExit;

        protected virtual void Awake()
        {
            AttachRelays();
        }

        // Makes every child trigger collider report to this zone.
        public void AttachRelays()
        {
            foreach (var collider in GetComponentsInChildren<Collider>(true))
            {
                if (!collider.isTrigger || collider.gameObject == gameObject)
                    continue;
                var relay = collider.GetComponent<TriggerRelay>();
                if (relay == null)
                    relay = collider.gameObject.AddComponent<TriggerRelay>();
                relay.zone = this;
            }
        }

        internal void RelayEnter(Collider other)
        {
            m_overlaps.TryGetValue(other, out int count);
            m_overlaps[other] = count + 1;
            if (count == 0)
                onTriggerEnter?.Invoke(other);
        }

        internal void RelayStay(Collider other)
        {
            float now = Time.fixedTime;
            if (m_lastStay.TryGetValue(other, out float last) && last == now)
                return;
            m_lastStay[other] = now;
            onTriggerStay?.Invoke(other);
        }

        internal void RelayExit(Collider other)
        {
            if (!m_overlaps.TryGetValue(other, out int count))
                return;
            if (count <= 1)
            {
                m_overlaps.Remove(other);
                m_lastStay.Remove(other);
                onTriggerExit?.Invoke(other);
            }
            else
            {
                m_overlaps[other] = count - 1;
            }
        }
    }
}
