/*
 * The row controller for one track selector row. It owns child TrackSubItemController components,
 * which are found on the first Initialize or SetItem, whichever comes first. SetItem pushes the
 * row's selection index to a bound property and hands each child the sub-item at the same
 * position. A null row resets the index to -1 and clears every child.
 */
using Binding;
using UnityEngine;
using Binding.Base;

public class TrackSelectorItemController : BaseItemController<TrackSelectorListItem>
{
    public readonly Property<int> selectionIndex = new IntProperty(-1);
    private TrackSelectorListItem m_listItem;
    private TrackSubItemController[] m_subItemsControllers;

    protected override void Initialize()
    {
        base.Initialize();
        InitSubItemsControllersIfNeed();        
    }

    private void InitSubItemsControllersIfNeed()
    {
        if (m_subItemsControllers == null)
        {
            // Looked up only once; children added later are not picked up.
            m_subItemsControllers = GetComponentsInChildren<TrackSubItemController>();
        }
    }

    public override void OnClick()
    {
        // The click reaches the list item before base handling.
        m_listItem?.OnClick();
        base.OnClick();
    }

    public override void SetItem(TrackSelectorListItem listItem)
    {
        InitSubItemsControllersIfNeed();
        m_listItem = listItem;

        if (m_listItem != null)
        {
            selectionIndex.value = m_listItem.selectionIndex;            
            if (m_subItemsControllers != null)
            {
                // The i-th child, in GetComponentsInChildren order, shows subItems[i].
                for (int i = 0; i < m_subItemsControllers.Length; i++)
                {
                    var subItemController = m_subItemsControllers[i];
                    subItemController?.SetItem(m_listItem.subItems[i]);
                }
            }
        }
        else
        {
            // -1 means no slot is highlighted, the same as TrackSelectorListItem's default.
            selectionIndex.value = -1;
            if (m_subItemsControllers != null)
            {
                foreach (var subItemController in m_subItemsControllers)
                {
                    subItemController?.SetItem(null);
                }
            }
        }
        
        base.SetItem(listItem);
    }
}
