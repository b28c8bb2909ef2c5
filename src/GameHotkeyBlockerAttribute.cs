using System;

// A context class with this attribute, while it is the top hotkey owner, stops the generic hotkeys of the contexts under it.
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class GameHotkeyBlockerAttribute : Attribute
{
    public readonly bool isBlocker;
    public readonly bool handleOnlyActive;

    public GameHotkeyBlockerAttribute(bool isBlocker = true, bool handleOnlyActive = false)
    {
        this.isBlocker = isBlocker;
        this.handleOnlyActive = handleOnlyActive;
    }
}
