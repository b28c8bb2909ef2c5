using System;

// A context class with this attribute, while it is the top hotkey owner, stops the action hints (ActionElementBinding)
// of other contexts except its own top and bottom panels (BaseContext.IsTopOrBottomContext).
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class RaycastBlockerAttribute : Attribute
{
    public readonly bool isBlocker;
    public readonly bool handleOnlyActive;

    public RaycastBlockerAttribute(bool isBlocker = true, bool handleOnlyActive = false)
    {
        this.isBlocker = isBlocker;
        this.handleOnlyActive = handleOnlyActive;
    }
}
