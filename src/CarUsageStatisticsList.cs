/// <summary>
/// List view binding CarUsageStatListItem rows to CarUsageStatItemController views.
/// </summary>
public class CarUsageStatisticsList : ListView<CarUsageStatListItem, CarUsageStatItemController>
{
}
