/// <summary>
/// List view pairing body category entries with their UI rows.
/// </summary>
public class BodyCategoriesList : ListView<BodyCategoryItem, UIBodyCategory>
{
}
