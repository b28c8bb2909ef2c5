using System.Collections.Generic;

// The header actions of a page (categories switched by the page keys): Select only marks one,
// SelectionAction and the page moves mark it and run its action.
public class SwitcherActions
{
    public readonly List<HeaderActionData> listActions = new List<HeaderActionData>();

    public int selectedIndex { get; private set; } = -1;

    public void ClearActions()
    {
        listActions.Clear();
        selectedIndex = -1;
    }

    public void AddActions(params HeaderActionData[] actions)
    {
        if (actions == null)
            return;

        foreach (HeaderActionData action in actions)
        {
            if (action != null)
                listActions.Add(action);
        }
    }

    public void Select(int index)
    {
        if (IsValid(index))
            selectedIndex = index;
    }

    public void SelectionAction(int index)
    {
        if (!IsValid(index))
            return;

        selectedIndex = index;
        listActions[index].action?.Invoke();
    }

    public void OnNextPage()
    {
        if (IsValid(selectedIndex + 1))
            SelectionAction(selectedIndex + 1);
    }

    public void OnPrevPage()
    {
        if (IsValid(selectedIndex - 1))
            SelectionAction(selectedIndex - 1);
    }

    private bool IsValid(int index)
    {
        return index >= 0 && index < listActions.Count;
    }
}
