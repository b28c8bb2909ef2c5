// Music selection.
public static class JukeBox
{
    public enum MusicSignal
    {
        Silence,
        Menu
    }
}
