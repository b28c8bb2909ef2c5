// The view of a BodyCategoryItem in the body kit screen's category row.
public class UIBodyCategory : BaseItemController<BodyCategoryItem>
{
    public readonly Binding.Base.Property<string> title = new Binding.StringProperty();
    public readonly Binding.Base.Property<UnityEngine.Sprite> icon = new Binding.SpriteProperty();
    public readonly Binding.Base.Property<bool> isBack = new Binding.BoolProperty();

    public override void SetItem(BodyCategoryItem newItem)
    {
        if (newItem != null)
        {
            title.value = newItem.title;
            icon.value = newItem.icon;
            isBack.value = string.IsNullOrEmpty(newItem.target);
        }
        base.SetItem(newItem);
    }
}
