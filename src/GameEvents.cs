// The game's events and their payloads, with a raiser per event.
public static class GameEvents
{
    public class EventInfo
    {
    }

    public class DriftPointsInfo : EventInfo
    {
        public readonly float curPoints;
        public readonly float total;

        public DriftPointsInfo(float curPoints, float total)
        {
            this.curPoints = curPoints;
            this.total = total;
        }
    }

    public class DriftExpInfo : EventInfo
    {
        public readonly float expPoints;

        public DriftExpInfo(float expPoints)
        {
            this.expPoints = expPoints;
        }
    }

    public class CupInfo : EventInfo
    {
        // 1 gold, 2 silver, 3 bronze, 0 none
        public readonly int cupIndex;

        public CupInfo(int cupIndex)
        {
            this.cupIndex = cupIndex;
        }
    }

    // Traction control switched on/off.
    public class CarTCInfo : EventInfo
    {
        public readonly bool currentState;

        public CarTCInfo(bool currentState)
        {
            this.currentState = currentState;
        }
    }

    public class UGCReadyInfo : EventInfo
    {
        public readonly ulong packageId;

        public UGCReadyInfo(ulong packageId)
        {
            this.packageId = packageId;
        }
    }

    // The platform overlay (Steam) opened or closed.
    public class OverlayStateInfo : EventInfo
    {
        public readonly bool active;

        public OverlayStateInfo(bool active)
        {
            this.active = active;
        }
    }

    public class CountDownInfo : EventInfo
    {
        public readonly int seconds;

        public CountDownInfo(int seconds)
        {
            this.seconds = seconds;
        }
    }

    public class RaceAwardInfo
    {
        public float raceTimeSpent;
        public float raceTimeLeft;
    }

    public class RaceEndInfo : EventInfo
    {
        public readonly bool isCompleted;
        // null when the race gives no award (cancelled)
        public readonly RaceAwardInfo award;

        public RaceEndInfo(bool isCompleted, RaceAwardInfo award)
        {
            this.isCompleted = isCompleted;
            this.award = award;
        }
    }

    // Sticky: a screen built after the boot still gets the start once.
    public static GameEvent<EventInfo> OnGameEngineStart = new GameEvent<EventInfo>(true);
    public static GameEvent<EventInfo> OnGameEngineStop = new GameEvent<EventInfo>(false);
    public static GameEvent<EventInfo> OnRaceLoaded = new GameEvent<EventInfo>(false);
    public static GameEvent<RaceEndInfo> OnRaceEnd = new GameEvent<RaceEndInfo>(false);
    public static GameEvent<CupInfo> OnRaceCupEarned = new GameEvent<CupInfo>(false);
    public static GameEvent<DriftExpInfo> OnDriftExpEarned = new GameEvent<DriftExpInfo>(false);
    public static GameEvent<DriftPointsInfo> OnDriftPointsEarned = new GameEvent<DriftPointsInfo>(false);
    public static GameEvent<CarTCInfo> OnCarTCChanged = new GameEvent<CarTCInfo>(false);
    public static GameEvent<OverlayStateInfo> OnOverlayStateChanged = new GameEvent<OverlayStateInfo>(false);
    public static GameEvent<UGCReadyInfo> OnUGCReady = new GameEvent<UGCReadyInfo>(false);
    public static GameEvent<CountDownInfo> OnRaceStartCountDown = new GameEvent<CountDownInfo>(false);
    public static GameEvent<EventInfo> OnGameSettingsInputUpdate = new GameEvent<EventInfo>(false);

    public static void GameEngineStart()
    {
        OnGameEngineStop.Reset();
        OnGameEngineStart.Raise(new EventInfo());
    }

    // Raised once per run (quit); later calls do nothing.
    public static void GameEngineStop()
    {
        if (OnGameEngineStop.raised)
            return;
        OnGameEngineStop.Raise(new EventInfo());
    }

    public static void RaceLoaded()
    {
        OnRaceLoaded.Raise(new EventInfo());
    }

    // Ends the race for everyone listening, then drops the Race subscriptions.
    public static void RaceEnd(bool isCompleted, RaceAwardInfo award)
    {
        OnRaceEnd.Raise(new RaceEndInfo(isCompleted, award));
        ClearRaceHandlers();
    }

    public static void ClearRaceHandlers()
    {
        BaseGameEvent.RemoveAllSubscriptions(GameEventFlag.Race);
    }

    public static void RaceCupEarned(CupInfo info)
    {
        OnRaceCupEarned.Raise(info);
    }

    public static void DriftExpEarned(DriftExpInfo info)
    {
        OnDriftExpEarned.Raise(info);
    }

    public static void DriftPointsEarned(DriftPointsInfo info)
    {
        OnDriftPointsEarned.Raise(info);
    }

    public static void CarTCChanged(bool currentState)
    {
        OnCarTCChanged.Raise(new CarTCInfo(currentState));
    }

    public static void OverlayStateChanged(bool active)
    {
        OnOverlayStateChanged.Raise(new OverlayStateInfo(active));
    }

    public static void UGCReady(ulong packageId)
    {
        OnUGCReady.Raise(new UGCReadyInfo(packageId));
    }

    public static void RaceStartCountDown(int seconds)
    {
        OnRaceStartCountDown.Raise(new CountDownInfo(seconds));
    }

    public static void GameSettingsInputUpdate()
    {
        OnGameSettingsInputUpdate.Raise(new EventInfo());
    }
}
