using System;

namespace SyncMultiplayer
{
    // Marks on a received car pose frame.
    [Flags]
    public enum DataFrameFlags : byte
    {
        None = 0,
        Inactive = 1,
        Finished = 2
    }
}
