/*
 * Stands in for a content manager that does nothing: every method is empty or returns false, and
 * the two callbacks are invoked at once with false or 0 so callers waiting on them are not left
 * hanging.
 */
using System;

namespace GameOverlay
{
    public class VoidUGCManager : IUGCManager
    {
        public void Init(IGameOverlay host)
        {
            
        }

        public void IsMyCarPackage(ulong id, Action<bool> isMy)
        {
            isMy.SafeCall(false);
        }

        public bool IsSomethingUploading()
        {
            return false;
        }

        public void RequestCarPackage(ulong id)
        {
            
        }

        public void Flush()
        {
            
        }

        public void Update()
        {
            
        }

        public void UpdateCarPackage(string carName, string path, ulong id)
        {
            
        }

        public void UploadCarPackage(string carName, string path, Action<ulong> uploadedID)
        {
            uploadedID.SafeCall(0UL);
        }
    }
}
