namespace GameInput
{
    // How an action reads its binds: Single is 0..1 (pedals, buttons); Dual is -1..1 from a negative and a
    // positive side (steering: an axis over its whole range, or a Negative and a Positive button).
    public enum ActionValueType : byte
    {
        Single = 0,
        Dual
    }

    public enum BindButtonType : byte
    {
        Positive = 0,
        Negative
    }

    // Which button binds a row of the bindings list shows (a Dual action has a row per side).
    [System.Flags]
    public enum ButtonDisplayMode
    {
        ALL = 0,
        EXCLUDE_POSITIVE = 1,
        EXCLUDE_NEGATIVE = 2
    }

    public enum BindState
    {
        Success,
        Busy,
        Failed
    }
}
