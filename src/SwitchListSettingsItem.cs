/*
 * Settings entry that steps through a list of objects, each shown by its ToString text. The index
 * stays inside the list. The arrow flags are recomputed from the index before each value title and
 * after each step.
 */
using System.Collections.Generic;

public class SwitchListSettingsItem : BaseListSettingsItem
{
    private int m_index;

    public readonly List<object> list = new List<object>();

    public int index
    {
        get
        {
            return m_index;
        }
        set
        {
            // Out-of-range writes are ignored, so stepping past either end leaves the index where
            // it was.
            if (value >= 0 && value < list.Count)
            {
                m_index = value;
            }
        }
    }

    public object selectedItem
    {
        get
        {
            if (list.Count != 0 && m_index >= 0 && m_index < list.Count)
                return list[m_index];

            return null;
        }
    }

    private void CheckSwitcher()
    {
        canNext = true;
        canPrev = true;

        if (list.Count == 0)
        {
            index = 0;
            canNext = false;
            canPrev = false;
        }
        else if (index >= (list.Count - 1))
        {
            index = list.Count - 1;
            canNext = false;
            canPrev = true;
        }
        else if (index <= 0)
        {
            index = 0;
            canNext = true;
            canPrev = false;
        }
    }

    public override string GetCurrentValueTitle()
    {
        CheckSwitcher();
        return list.Count > 0 ? list[index].ToString() : "N/A";
    }

    public override void NextValue()
    {
        index++;
        CheckSwitcher();
        base.NextValue();
    }

    public override void PrevValue()
    {
        index--;
        CheckSwitcher();
        base.PrevValue();
    }
}
