// Stand-in for Steamworks.NET: SteamRemoteStorage (Steam Cloud files of the local user, kept under persistentDataPath/steam_cloud/<steamid>/).
using System;
using System.IO;

namespace Steamworks
{
    public static class SteamRemoteStorage
    {
        private static string Folder
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, "steam_cloud", SteamStandIn.localSteamId.ToString()); }
        }

        private static string PathOf(string pchFile)
        {
            return Path.Combine(Folder, pchFile);
        }

        public static bool IsCloudEnabledForAccount()
        {
            SteamAPI.RequireInit();
            return SteamStandIn.cloudEnabled;
        }

        public static bool IsCloudEnabledForApp()
        {
            SteamAPI.RequireInit();
            return SteamStandIn.cloudEnabled;
        }

        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            SteamAPI.RequireInit();
            if (string.IsNullOrEmpty(pchFile) || pvData == null || cubData < 0 || cubData > pvData.Length || !SteamStandIn.cloudEnabled)
            {
                return false;
            }
            Directory.CreateDirectory(Folder);
            var data = new byte[cubData];
            Buffer.BlockCopy(pvData, 0, data, 0, cubData);
            File.WriteAllBytes(PathOf(pchFile), data);
            return true;
        }

        // Returns the number of bytes read.
        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            SteamAPI.RequireInit();
            if (string.IsNullOrEmpty(pchFile) || pvData == null || !File.Exists(PathOf(pchFile)))
            {
                return 0;
            }
            var data = File.ReadAllBytes(PathOf(pchFile));
            int count = Math.Min(Math.Min(cubDataToRead, pvData.Length), data.Length);
            Buffer.BlockCopy(data, 0, pvData, 0, count);
            return count;
        }

        public static bool FileExists(string pchFile)
        {
            SteamAPI.RequireInit();
            return !string.IsNullOrEmpty(pchFile) && File.Exists(PathOf(pchFile));
        }

        public static int GetFileSize(string pchFile)
        {
            SteamAPI.RequireInit();
            return FileExists(pchFile) ? (int)new FileInfo(PathOf(pchFile)).Length : 0;
        }
    }
}
