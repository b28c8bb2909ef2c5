using System;

// The drift scoring events a drift controller raises (HUD combo/points widgets, race states listen).
public interface IDriftControllerEvents
{
    // combo multiplier went up by the amount
    event Action<float> multiplierIncEvent;
    // combo multiplier was cut by the amount
    event Action<float> comboPenaltyEvent;
    // a drift with points failed (spin-out, off the road)
    event Action driftFailedEvent;
    // points of a finished drift were banked
    event Action<int> earnedPointsEvent;
}
