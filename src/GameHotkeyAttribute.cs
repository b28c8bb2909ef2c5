using System;
using System.Collections.Generic;
using System.Reflection;
using GameInput;

// Marks a parameterless context method as the handler of an input action (collected by HotkeyManager.CollectHotkeys).
// skipInputFX: call the handler directly instead of through the input's pressed effect; repeat: call it again while held.
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public class GameHotkeyAttribute : Attribute
{
    public readonly ActionType actionType;
    public readonly bool skipInputFX;
    public readonly bool repeat;
    public readonly bool allowZeroMagnitude;

    public bool ignoreOnPopup { get; set; }

    public GameHotkeyAttribute(ActionType actionType, bool skipInputFX = false, bool repeat = true, bool allowZeroMagnitude = false)
    {
        this.actionType = actionType;
        this.skipInputFX = skipInputFX;
        this.repeat = repeat;
        this.allowZeroMagnitude = allowZeroMagnitude;
    }

    // An override carrying its own attribute replaces the base method's; an override without one inherits it.
    public static IEnumerable<GameHotkeyAttribute> GetAttributes(MethodInfo method)
    {
        return method.GetCustomAttributes<GameHotkeyAttribute>(true);
    }
}
