using System;

namespace SyncMultiplayer
{
    // Why a room cannot be joined (ALLOW = nothing against it).
    [Flags]
    public enum JOIN_FLAG
    {
        ALLOW = 0,
        EMPTY_V = 1,
        CROSS_DISABLE = 2,
        WRONG_V = 4,
        WRONG_TRACK = 8
    }
}
