// The pause menu over a race: a popup state that pauses the game and shows UIInGameMenuContext.
public class InGameMenuState : BaseMenuState
{
    public override bool isPopupState
    {
        get { return true; }
    }

    public static void Show()
    {
        if (States.current is InGameMenuState)
            return;
        // the press that opens the menu (Escape) is not also its "continue"
        HotkeyManager.Sleep();
        States.Push<InGameMenuState>();
    }

    public override void OnEnter()
    {
        m_pauseOnShow = true;
        base.OnEnter();
        contextOwner.Push<UIInGameMenuContext>();
    }

    public override void OnResume()
    {
        m_pauseOnShow = true;
        base.OnResume();
    }
}
