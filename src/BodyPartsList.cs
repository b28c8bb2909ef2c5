/// <summary>
/// List view pairing body part entries with their UI rows.
/// </summary>
public class BodyPartsList : ListView<BodyPartItem, UIBodyPart>
{
}
