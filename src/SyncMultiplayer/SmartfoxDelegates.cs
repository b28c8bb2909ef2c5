using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace SyncMultiplayer
{
    // Events of SmartfoxLobby and SmartfoxRoomClient.
    public delegate void ErrorDelegate(short code, string message);

    public delegate void NoArgsEvent();

    public delegate void RoomUpdateEvent(SmartfoxRoomClient client, SmartfoxRoomOptions options);

    public delegate void RoomEvent(SmartfoxRoomClient client, SmartfoxRoom room);

    public delegate void InternalErrorReport(string message);

    public delegate void StateChanged(ClientState previousState, ClientState newState);

    public delegate void ClientEvent(SmartfoxClient client);

    public delegate void RoomMessage(SFSUser sender, SmartfoxDataPackage data);

    public delegate void ServerCommand(string cmd, ISFSObject parameters);

    public delegate void PlayerEvent(User user);

    public delegate void RoomOptionsEvent(SmartfoxRoomClient client, SmartfoxRoomOptions options, HashSet<string> changedProps);

    public delegate void UserVariablesUpdate(SmartfoxRoomClient client, SFSUser user, HashSet<string> changedProps);
}
