using Steamworks;

namespace GameOverlay
{
    // Remote storage of the prefs models in Steam Cloud.
    public class SteamStorageSystem : IStorageSystem
    {
        private readonly SteamOverlay m_overlay;

        public SteamStorageSystem(SteamOverlay overlay)
        {
            m_overlay = overlay;
        }

        public bool IsRemoteSupported()
        {
            return !m_overlay.isShut &&
                   SteamRemoteStorage.IsCloudEnabledForAccount() &&
                   SteamRemoteStorage.IsCloudEnabledForApp();
        }

        public bool WriteToRemoteStorage(string name, byte[] data)
        {
            if (!IsRemoteSupported() || data == null)
            {
                return false;
            }
            return SteamRemoteStorage.FileWrite(name, data, data.Length);
        }

        public bool ReadFromRemoteStorage(string name, out byte[] data)
        {
            data = null;
            if (!IsRemoteSupported() || !SteamRemoteStorage.FileExists(name))
            {
                return false;
            }
            int size = SteamRemoteStorage.GetFileSize(name);
            var buffer = new byte[size];
            if (SteamRemoteStorage.FileRead(name, buffer, size) != size)
            {
                return false;
            }
            data = buffer;
            return true;
        }
    }
}
