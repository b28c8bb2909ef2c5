using System;
using UnityEngine.SceneManagement;

// The garage and menus: opens the main menu on enter. Time keeps running here (the 3D car view, the menu camera and
// the splash fade run on game time), unlike the in-race menus.
public class GarageGUIState : BaseMenuState
{
    private const string GarageScene = "Garage";

    private Type m_pendingContext;

    // Leaves whatever runs (race, dyno, lobby) for the garage.
    public static void ExitToGarage()
    {
        States.AboutToLoadLevel();
        States.Change<GarageGUIState>();
    }

    // Goes to the garage with the given screen over the main menu (null: the main menu alone).
    public void GotoContext(Type contextType)
    {
        if (States.current == this)
        {
            if (contextType != null)
                contextOwner.Push(contextType);
            return;
        }

        m_pendingContext = contextType;
        ExitToGarage();
    }

    public override void OnEnter()
    {
        m_pauseOnShow = false;
        LeaveTrackScene();
        base.OnEnter();

        SoundController.PlayMusic(JukeBox.MusicSignal.Menu);

        // The garage's chat is in the global room (a single-player race may have left it, see UIChatContext).
        NetworkChat.SetMainState(true);
        if (UICommon.chat)
            UICommon.chat.SetActive(true, uguiRoot as UnityEngine.RectTransform);
        // The garage scene holds these screens; the garage finds them with Get and shows them itself.
        contextOwner.Preload<UICarsCatalogContext>();
        contextOwner.Preload<UI.UICameraRotationContext>();
        contextOwner.Push<UIMainMenuContext>();

        Type pending = m_pendingContext;
        m_pendingContext = null;
        if (pending != null && pending != typeof(UIMainMenuContext))
            contextOwner.Push(pending);

        // an invitation restarted the game: straight on to the lobby, which joins the invited room
        if (SyncMultiplayer.NetworkController.NeedAutoJoin())
            SyncMultiplayer.NetworkController.TryEnterToMultiplayer(contextOwner);
    }

    // Out of the garage (a race, the dyno, the lobby) its car is neither seen nor heard.
    public override void OnExit()
    {
        GarageCar3dViewContext garageCar = DI.DependencyInjector.Resolve<GarageCar3dViewContext>();
        if (garageCar != null)
            garageCar.Set3DModelVisible(false);
        base.OnExit();
    }

    // Back from a track: the garage scene is loaded again, which takes the track scene's objects away with it (the
    // track, its checkpoints and clip zones, the cars, the camera rig) as the engine unloads a scene; the garage's
    // own objects (start scene) are persistent.
    private static void LeaveTrackScene()
    {
        LoadRaceState loader = States.State<LoadRaceState>();
        LoadRaceState.StartArgs track = loader != null ? loader.currentArgs : null;
        if (track != null && SceneManager.GetActiveScene().name == track.scene)
            SceneManager.LoadScene(GarageScene);
    }

    public override void OnResume()
    {
        m_pauseOnShow = false;
        base.OnResume();
    }
}
