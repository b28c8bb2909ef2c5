namespace SyncMultiplayer
{
    // Key "0" of every room packet. Subroom, DataSync and PlayersList are for the sub-room, data-sync and players-list systems.
    public enum PacketId : byte
    {
        Controls = 1,
        KeepAlive = 2,
        Matchmaking = 3,
        Subroom = 4,
        DataSync = 5,
        PlayersList = 6
    }

    public delegate void PacketHandleDelegate(NetworkPlayer sender, SmartfoxDataPackage data);
}
