namespace SyncMultiplayer
{
    // Key "0" of every room packet. Subroom and DataSync are for the sub-room and data-sync systems.
    public enum PacketId : byte
    {
        Controls = 1,
        KeepAlive = 2,
        Matchmaking = 3,
        Subroom = 4,
        DataSync = 5
    }

    public delegate void PacketHandleDelegate(NetworkPlayer sender, SmartfoxDataPackage data);
}
