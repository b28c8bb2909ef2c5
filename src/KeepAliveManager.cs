using UnityEngine;

// Application life: whether the window has focus, whether the UI is hidden (photo/free camera), and quitting,
// which first tells the game the engine stops (prefs and input settings are saved on it).
public class KeepAliveManager : MonoBehaviour
{
    public static bool isUIHidden { get; set; }

    public static bool FocusStatus { get; private set; } = true;

    public static void Quit()
    {
        GameLog.Print(AlertLevel.Notify, "System", "Quit");
        GameEvents.GameEngineStop();
        Application.Quit();
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        FocusStatus = hasFocus;
    }

    private void OnApplicationQuit()
    {
        GameEvents.GameEngineStop();
    }
}
