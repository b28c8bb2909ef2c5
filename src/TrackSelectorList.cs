/*
 * Adds grid-style navigation to the track selector list. Each row holds track slots, and each row
 * keeps its own highlighted column. Up and down move the selected row and carry the previous
 * column over, after clearing the old row's highlight through ResetSelectionSubItem. Left and
 * right move within the current row. Every method refreshes the list and returns the newly
 * highlighted sub-item, or null.
 */
using UnityEngine;

public class TrackSelectorList : ListView<TrackSelectorListItem, TrackSelectorItemController> 
{
    public TrackSubItem NavigationUp()
    {
        // A row with no highlight carries over column 0.
        int lastSelectionIndex = ResetSelectionSubItem();
        if( lastSelectionIndex < 0 )
            lastSelectionIndex = 0;

        // Clamped at the top row.
        selectedIndex--;
        if( selectedIndex < 0 )
            selectedIndex = 0;

        var lastSelectedTrackItem = GetSelectedItem();
        if( lastSelectedTrackItem != null )
            lastSelectedTrackItem.selectionIndex = lastSelectionIndex;

        UpdateList();

        return lastSelectedTrackItem?.GetSelectedSubItem();
    }

    public TrackSubItem NavigationDown()
    {
        int lastSelectionIndex = ResetSelectionSubItem();
        if( lastSelectionIndex < 0 )
            lastSelectionIndex = 0;

        selectedIndex++;
        // Clamped at the last row.
        if( selectedIndex >= GetCount() )
            selectedIndex = GetCount() - 1;     
        
        var selectedItem = GetSelectedItem();
        if( selectedItem != null )
        {
            selectedItem.selectionIndex = lastSelectionIndex;

            // Walks left from the carried column to the nearest filled slot. For example, column 3
            // on a row with tracks only in slots 0 and 1 ends on column 1.
            for( int i = selectedItem.selectionIndex; i >= 0; i-- )
            {
                selectedItem.selectionIndex = i;
                if( selectedItem.GetSelectedSubItem() != null )
                    break;
            }
        }

        UpdateList();
        if( selectedItem == null )
            return null;  

        return selectedItem.GetSelectedSubItem();
    }

    public TrackSubItem NavigationLeft()
    {
        var selectedItem = GetSelectedItem();
        if (selectedItem == null)
            return null;

        selectedItem.selectionIndex--;
        if (selectedItem.selectionIndex < 0)
            selectedItem.selectionIndex = 0;
        UpdateList();
        return selectedItem.GetSelectedSubItem();
    }

    public TrackSubItem NavigationRight()
    {
        var selectedItem = GetSelectedItem();
        if (selectedItem == null)
            return null;
        selectedItem.selectionIndex++;
        // The column is capped at 4, then walked left to a filled slot. From column 3 on a full
        // row: 4 gives null because it is past the end of subItems, so the loop settles on 3.
        if (selectedItem.selectionIndex > 4)
            selectedItem.selectionIndex = 4;

        for( int i = selectedItem.selectionIndex; i >= 0; i-- )
        {
            selectedItem.selectionIndex = i;
            if( selectedItem.GetSelectedSubItem() != null )
                break;
        }

        UpdateList();
        return selectedItem.GetSelectedSubItem();
    }

    private int ResetSelectionSubItem()
    {
        var selectedItem = GetSelectedItem();
        // With no selected row there is nothing to clear, and column 0 is returned.
        if( selectedItem == null )
            return 0;
        int lastSelection = selectedItem.selectionIndex;
        // -1 removes the highlight from the row being left before the selection moves.
        selectedItem.selectionIndex = -1;
        UpdateList();
        return lastSelection;
    }
}
