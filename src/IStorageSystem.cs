// The platform's remote (cloud) save storage.
public interface IStorageSystem
{
    bool IsRemoteSupported();
    bool WriteToRemoteStorage(string name, byte[] data);
    bool ReadFromRemoteStorage(string name, out byte[] data);
}
