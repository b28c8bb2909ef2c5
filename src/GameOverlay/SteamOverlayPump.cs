using UnityEngine;

namespace GameOverlay
{
    // Drives SteamOverlay.Update every frame (Steam callbacks, subscription requests, workshop imports)
    // and shuts Steam down when it goes away with the application (quit, or the whole scene torn down).
    public class SteamOverlayPump : MonoBehaviour
    {
        private SteamOverlay m_overlay;

        public void Attach(SteamOverlay overlay)
        {
            m_overlay = overlay;
        }

        private void Update()
        {
            if (m_overlay != null)
            {
                m_overlay.Update();
            }
        }

        private void OnApplicationQuit()
        {
            OnDestroy();
        }

        private void OnDestroy()
        {
            if (m_overlay != null)
            {
                m_overlay.Shutdown();
            }
        }
    }
}
