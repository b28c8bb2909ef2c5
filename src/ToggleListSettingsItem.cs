/// <summary>
/// On/off settings entry: next turns it on and previous turns it off. Each arrow is enabled only
/// when it would change the value, and the title is the localized on or off text.
/// </summary>
public class ToggleListSettingsItem : BaseListSettingsItem
{
    public bool value
    {
        get;
        set;
    }

    private void CheckSwitcher()
    {
        canNext = !value;
        canPrev = value;
    }

    public override string GetCurrentValueTitle()
    {
        CheckSwitcher();
        return (value ? LocalizationKeys.control_on : LocalizationKeys.control_off).Localized();
    }

    public override void NextValue()
    {
        value = true;
        CheckSwitcher();
        base.NextValue();
    }

    public override void PrevValue()
    {
        value = false;
        CheckSwitcher();
        base.PrevValue();
    }
}
