namespace SyncMultiplayer
{
    // A packet handler MasterPacketsHandlerSystem creates and subscribes by itself (found by DynamicTypesManager).
    public interface ISingleMasterPacketAutoHandler
    {
        PacketId OpCode { get; }

        void Handle(NetworkPlayer sender, SmartfoxDataPackage data);
    }
}
