/*
 * Base entry for a settings list row. Its virtual defaults report no value ("N/A", track 0, range
 * 0 to 0), and each value change only raises onChangeValue. Subclasses override stepping and value
 * reporting. Left and right navigation on a selected row map to the previous and next value.
 */
using Binding;
using UnityEngine.UI;

public class BaseListSettingsItem : BaseListItem
{
    public string           title;
    public UnityEngine.Sprite     sprite;

    /// <summary>
    /// Set by subclasses to tell the row controller whether the next and previous arrows apply.
    /// </summary>
    public bool             canNext { get; protected set; }
    public bool             canPrev { get; protected set; }

    public Button           prevBtn;
    public Button           nextBtn;

    public bool             expanded;
    public System.Action    onClick;
    public System.Action    onChangeValue;

    private IListView<BaseListSettingsItem> m_list;

    public virtual string GetCurrentValueTitle()
    {
        return "N/A";
    }

    public virtual float GetTrackValue()
    {
        return 0.0f;
    }

    public override void OnClick()
    {
        base.OnClick();
        onClick.SafeCall();
    }

    public virtual void NextValue()
    {
        onChangeValue.SafeCall();
    }

    public virtual void PrevValue()
    {
        onChangeValue.SafeCall();
    }

    public virtual void OnChangeValue()
    {
        onChangeValue.SafeCall();
    }

    public virtual float GetMin()
    {
        return 0.0f;
    }

    public virtual float GetMax()
    {
        return 0.0f;
    }

    public virtual void SetTrackValue(float newValue)
    {

    }

    public virtual void SelectedMoveLeft()
    {
        PrevValue();
    }

    public virtual void SelectedMoveRight()
    {
        NextValue();
    }
}
