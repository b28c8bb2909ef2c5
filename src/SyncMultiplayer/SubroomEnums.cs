using System;

namespace SyncMultiplayer
{
    // Competition mode of a sub-room (also an index into per-mode tables).
    public enum SubroomMode : byte
    {
        Challenge,
        TimeAttack,
        XDS,
        TandemXDS,
        Tandem,
        ClippingDuel,
        ShowTrack
    }

    [Flags]
    public enum SubroomFlags
    {
        None = 0,
        XDSCollide = 1,
        XDSRecord = 2,
        LeaderRandom = 4,
        LeaderCreator = 8,
        LeaderClient = 16
    }

    // Ordered: a sub-room still racing is below WaitingResults.
    public enum SubroomState
    {
        Wait,
        Init,
        WaitingStart,
        WaitingResults,
        Finished
    }

    public enum TandemState
    {
        None,
        FirstRace,
        SecondRace
    }

    public enum SubroomOperation
    {
        Spawn,
        Join,
        Leave,
        Destroy
    }
}
