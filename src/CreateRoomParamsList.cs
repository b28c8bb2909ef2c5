/// <summary>
/// List view of settings rows for the room-creation parameters.
/// </summary>
public class CreateRoomParamsList : ListView<BaseListSettingsItem, BaseSettingsItemController>
{
}
