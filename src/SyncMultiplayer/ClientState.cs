namespace SyncMultiplayer
{
    // Connection state of the lobby and of a node client; the default is "not connected yet".
    public enum ClientState
    {
        Uninitialized,
        StartedConnection,
        ConnectedToGameserver,
        Authenticated,
        JoinedLobby,
        RoomCreating,
        Joined,
        Disconnected
    }
}
