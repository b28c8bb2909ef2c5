using System.Collections;

// The pause menu over a race: a popup state that pauses the game and shows UIInGameMenuContext.
public class InGameMenuState : BaseMenuState
{
    private bool m_opening;

    public override bool isPopupState
    {
        get { return true; }
    }

    // Opens on the next frame: the press that asks for it (Escape) is not also its "continue" hotkey, which the
    // paused game reads from the input as the last physics step left it.
    public static void Show()
    {
        InGameMenuState menu = States.State<InGameMenuState>();
        if (States.current is InGameMenuState || menu == null || menu.m_opening)
            return;
        menu.m_opening = true;
        menu.StartCoroutine(menu.OpenNextFrame());
    }

    private IEnumerator OpenNextFrame()
    {
        yield return null;
        m_opening = false;
        if (!(States.current is InGameMenuState))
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
