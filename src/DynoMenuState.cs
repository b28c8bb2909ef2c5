using System;
using UnityEngine;

// The dyno as a state of the test-drive scene: the test drive (DynoRaceModeState) ends here, the dyno screen opens
// on a car of its own, and leaving goes to the garage with startContextOnExitToGarage on top.
public class DynoMenuState : BaseMenuState
{
    // scene of the test drive
    public string TrackSceneName = "test_ground";

    // garage screen to open when the dyno is left (null: the main menu)
    [NonSerialized]
    public Type startContextOnExitToGarage;

    public override void OnEnter()
    {
        m_pauseOnShow = false;
        base.OnEnter();
        // saves were held during the test drive
        BasePrefsModel.LockSaves(false);
        contextOwner.Push<UIDynostandContext>();
    }

    public override void OnExit()
    {
        // the dyno screen made its own car here
        UIDynostandContext dyno = contextOwner != null ? contextOwner.Get<UIDynostandContext>() : null;
        RaceCar car = dyno != null ? dyno.userCar : null;
        base.OnExit();
        if (car != null)
        {
            Destroy(car.gameObject);
        }
    }
}
