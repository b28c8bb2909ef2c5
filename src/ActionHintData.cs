using GameInput;

// One hint of the bottom panel: text, the input action it listens to, and what it does.
public class ActionHintData
{
    public string hint;
    public ActionType type;
    public System.Action action;
}
