using DB;
using DI;

// The dyno's test drive: a free ride whose car gets the tuning the player is trying out (not yet saved).
// The in-race menu's end goes to DynoMenuState, which hands the preview back to the dyno screen.
public class DynoRaceModeState : FreerideRaceModeState
{
    public override RaceMode raceMode => RaceMode.Dyno;

    public ProfilesInfo.Profile profileInfoPreview { get; private set; }

    public void SetPreviewProfile(ProfilesInfo.Profile profile)
    {
        profileInfoPreview = profile;
    }

    public override void SetRaceObjects(RaceCar car, CheckpointManager manager)
    {
        base.SetRaceObjects(car, manager);
        ApplyPreview();
    }

    public override void OnEnter()
    {
        // the garage's dyno keeps its car in the garage: the player's car is made here (the preview goes on it
        // below); a drive again from the dyno state finds the one it drove before
        if (userCar == null && PlayerCarControl.instance == null)
        {
            LoadRaceState loader = States.State<LoadRaceState>();
            userCar = loader != null ? loader.SpawnPlayerCar() : null;
        }
        base.OnEnter();
        DynoMenuState dyno = States.State<DynoMenuState>();
        if (dyno != null && dyno.startContextOnExitToGarage == null)
        {
            dyno.startContextOnExitToGarage = typeof(UIGarageContext);
        }
        ApplyPreview();
    }

    private void ApplyPreview()
    {
        RaceCar car = userCar;
        if (profileInfoPreview == null || car == null)
        {
            return;
        }
        car.ApplyAdvancedProfile(DependencyInjector.Resolve<BaseModel>(), profileInfoPreview);
        if (car.carX != null)
        {
            car.carX.ResetTransmission();
        }
    }
}
