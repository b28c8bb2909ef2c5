using UnityEngine;

// A tile of the body kit screen's category row: a part category (target = "wing"...), a group of a category
// (target = group name, finalTarget: it opens the parts), or the way back (empty target).
public class BodyCategoryItem : BaseListItem
{
    private const string IconsPath = "NewUI/Sprites/Icons/Customization/Categories/";

    private readonly UIBodyCustomizationContext m_context;

    public bool finalTarget;
    public string title = "";
    public string target = "";
    public string spriteName = "";
    public int groupId;

    private Sprite m_icon;

    // A group of parts of the targeted category.
    public BodyCategoryItem(UIBodyCustomizationContext context, string group)
    {
        m_context = context;
        target = group ?? "";
        title = target;
    }

    public BodyCategoryItem(UIBodyCustomizationContext context, string category, string sprite)
    {
        m_context = context;
        target = category ?? "";
        spriteName = sprite ?? "";
    }

    public Sprite icon
    {
        get
        {
            if (m_icon == null && !string.IsNullOrEmpty(spriteName))
            {
                m_icon = UIUtils.LoadUISprite(IconsPath + spriteName);
            }
            return m_icon;
        }
    }

    // Selects the tile and opens it (its groups, its parts, or back to the categories).
    public override void OnClick()
    {
        if (m_context == null)
        {
            return;
        }
        m_context.SelectCategory(this);
        m_context.NavigateCategory(this);
    }
}
