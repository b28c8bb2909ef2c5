using SyncMultiplayer;

// The multiplayer lobby (entered from the main menu through GameSync.TryEnterToMPZone): the room browser over the
// garage, connected to the lobby while shown. A pending invitation is followed on entering. Leaving for anything
// but a joined room (the race loads next) disconnects the lobby.
public class MultiplayerPCState : BaseMenuState
{
    public override void OnEnter()
    {
        m_pauseOnShow = false;
        base.OnEnter();

        // the room browser shows over the menu background
        contextOwner.Preload<UIBackgroundContext>();
        contextOwner.Push<UINetworkRoomsContext>();
        if (NetworkController.NeedAutoJoin())
            NetworkController.StartAutoJoin();
    }

    public override void OnResume()
    {
        m_pauseOnShow = false;
        base.OnResume();
    }

    public override void OnExit()
    {
        NetworkGame game = NetworkController.InstanceGame;
        if (game != null && game.State != ClientState.Joined && game.State != ClientState.RoomCreating)
            NetworkController.LobbyExit();
        base.OnExit();
    }
}
