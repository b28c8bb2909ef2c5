/*
 * One row of the track selector: a fixed array of four sub-item slots and the index of the
 * highlighted slot, where -1 means none. Resource, unload and preview calls are passed on to every
 * filled slot.
 */
using UnityEngine;
using DB;

public class TrackSelectorListItem : BaseListItem
{        
    public int selectionIndex = -1;
    public TrackSubItem[] subItems { get; } = new TrackSubItem[4];

    public TrackSubItem GetSelectedSubItem()
    {
        // Any index outside 0..3, including -1, yields null.
        if (selectionIndex < 0 || selectionIndex >= subItems.Length)
            return null;
        return subItems[selectionIndex];
    }

    public void SetSubItem(int index, TrackSubItem subItem)
    {
        // Out-of-range indices are ignored.
        if (index < 0 || index >= subItems.Length)
            return;

        subItems[index] = subItem;
    }

    public void LoadResources()
    {
        foreach (var subItem in subItems)
        {
            subItem?.LoadResources();
        }
    }

    public void UnloadResources()
    {
        foreach (var subItem in subItems)
        {
            subItem?.UnloadResources();
        }
    }

    public void UpdatePreview()
    {
        foreach (var subItem in subItems)
        {
            subItem?.UpdatePreview();
        }
    }

    public override void OnClick()
    {
        base.OnClick();
    }
}
