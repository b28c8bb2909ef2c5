using UnityEngine;

namespace CarX.StaffScripts
{
    // On a child trigger collider of a CompositeTriggerZone: hands its trigger messages to the zone.
    public class TriggerRelay : MonoBehaviour
    {
        public CompositeTriggerZone zone;

        private void OnTriggerEnter(Collider other)
        {
            if (zone != null) zone.RelayEnter(other);
        }

        private void OnTriggerStay(Collider other)
        {
            if (zone != null) zone.RelayStay(other);
        }

        private void OnTriggerExit(Collider other)
        {
            if (zone != null) zone.RelayExit(other);
        }
    }
}
