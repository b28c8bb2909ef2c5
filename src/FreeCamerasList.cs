/// <summary>
/// List view binding free-camera points to their row views.
/// </summary>
public class FreeCamerasList : ListView<FreeCamItemViewModel, FreeCamItemView>
{
}
