/*
 * Row controller for a car entry in a race list. It shows the entry's icon and forwards single and
 * double clicks to the entry before running the base handling.
 */
using DI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Binding;
using Binding.Base;

public class CarInRaceItemController: BaseItemController<CarInRaceItem>
{
    public Property<Sprite>   icon = new SpriteProperty();

    private string m_lastLoadedSprite;

    protected override void Initialize()
    {
        base.Initialize();
    }

    public override void OnClick()
    {
        if (m_item != null)
        {
            m_item.OnClick();
        }

        base.OnClick();
    }

    public override void OnDoubleClick()
    {
        if (m_item != null)
        {
            m_item.OnDoubleClick();
        }

        base.OnDoubleClick();
    }

    public override void SetItem(CarInRaceItem newItem)
    {
        base.SetItem(newItem);
        // With no entry, the icon keeps its previous value.
        if (newItem == null) return;
        icon.value = newItem.icon;
    }
}
