/// <summary>
/// List view pairing CarInRaceItem data with CarInRaceItemController views.
/// </summary>
public class CarInRaceSelectorList : ListView<CarInRaceItem, CarInRaceItemController>
{
}
