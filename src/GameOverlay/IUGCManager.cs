using System;

namespace GameOverlay
{
    // Workshop car skins: upload/update own packages, fetch others' packages and hand them to the car part database.
    public interface IUGCManager
    {
        void Init(IGameOverlay host);
        void Update();
        void Flush();
        bool IsSomethingUploading();
        void UploadCarPackage(string carName, string path, Action<ulong> uploadedID);
        void UpdateCarPackage(string carName, string path, ulong id);
        void IsMyCarPackage(ulong id, Action<bool> isMy);
        void RequestCarPackage(ulong id);
    }
}
