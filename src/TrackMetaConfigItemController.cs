/*
 * A list view and row controller for track meta configurations. Clicks and double clicks reach the
 * bound item before base handling, and SetItem copies the item's display text.
 */
using Binding;
using UnityEngine;
using Binding.Base;

public class TrackMetaConfigSelectorList : ListView<TrackConfigMetaItem, TrackMetaConfigItemController> { }
public class TrackMetaConfigItemController : BaseItemController<TrackConfigMetaItem>
{
    public readonly Property<string> text = new Property<string>(null);    

    protected override void Initialize()
    {
        base.Initialize();
    }

    public override void OnClick()
    {
        // Nothing is forwarded when no item is bound.
        if (m_item != null)
            m_item.OnClick();
        base.OnClick();
    }

    public override void OnDoubleClick()
    {
        if (m_item != null)
            m_item.OnDoubleClick();
        base.OnDoubleClick();
    }

    public override void SetItem(TrackConfigMetaItem newItem)
    {
        base.SetItem(newItem);

        // A null item keeps the previous text.
        if (newItem == null)
            return;

        text.value = newItem.text;
    }
}
