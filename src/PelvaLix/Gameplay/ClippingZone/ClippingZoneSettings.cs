using UnityEngine;

namespace PelvaLix.Gameplay.ClippingZone
{
    // Shared look of clipping points (Resources/ClippingZoneSettings): the post placed at each clipping point.
    public class ClippingZoneSettings : ScriptableObject
    {
        [SerializeField]
        private Transform m_defaultPoint;

        // the post template (the prefab "ClippingPointDefault" when the asset sets none)
        public Transform DefaultPoint
        {
            get
            {
                if (m_defaultPoint == null)
                {
                    GameObject template = Resources.Load<GameObject>("ClippingPointDefault");
                    if (template != null)
                        m_defaultPoint = template.transform;
                }
                return m_defaultPoint;
            }
            set { m_defaultPoint = value; }
        }
    }
}
