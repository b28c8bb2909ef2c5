/*
 * Row controller for settings entries. It mirrors the entry's title, icon, value text and arrow
 * availability into bindable properties and picks a display mode from the entry type. Arrow-button
 * clicks and slider changes are routed back into the entry, and the bound values are refreshed
 * after each change.
 */
using Binding;
using Binding.Base;
using UnityEngine.UI;

public class BaseSettingsItemController : BaseItemController<BaseListSettingsItem>
{
    public Property<UnityEngine.Sprite> icon = new SpriteProperty();
    public Property<int> mode = new IntProperty(0);
    public Property<string> title = new StringProperty();
    public Property<string> valueTitle = new StringProperty();
    public Property<bool> canNext = new BoolProperty(false);
    public Property<bool> canPrev = new BoolProperty(false);

    public Slider slider;
    public Button prevBtn;
    public Button nextBtn;

    public BaseListSettingsItem item
    {
        get
        {
            return m_item;
        }
        set
        {
            m_item = value;
            UpdateValue();
        }
    }

    private void Start()
    {
        base.Initialize();

        // Buttons are optional; only assigned ones get click handlers.
        if (prevBtn != null)
            prevBtn.onClick.AddListener(OnClickPrev);

        if (nextBtn != null)
            nextBtn.onClick.AddListener(OnClickNext);
    }

    public override void SetItem(BaseListSettingsItem item)
    {
        base.SetItem(item);

        this.item = item;

        if (item == null)
        {
            // Mode -1 means no entry, 1 a track (slider) entry, and 0 any other entry.
            mode.value = -1;
        }
        else
        {
            var t = item.GetType();

            mode.value = 0;
            // This compares the exact type, so a subclass of TrackListSettingsItem still gets mode
            // 0.
            if (t == typeof(TrackListSettingsItem))
                mode.value = 1;
            UpdateValue();

            // GetTrackValue is the 0..1 position for track entries and 0 for entries that keep the
            // base default.
            if (slider != null)
                slider.value = m_item.GetTrackValue();
        }
    }

    public void UpdateValue()
    {
        if (m_item != null)
        {
            // The value title is read first because switch and toggle entries recompute canNext
            // and canPrev while building it, and the two flags below must see that result.
            valueTitle.value = m_item.GetCurrentValueTitle();
            title.value = m_item.title;
            icon.value = item.sprite;
            canNext.value = m_item.canNext;
            canPrev.value = m_item.canPrev;
        }
    }

    public void OnClickNext()
    {
        item?.NextValue();
        UpdateValue();
    }

    public void OnClickPrev()
    {
        item?.PrevValue();
        UpdateValue();
    }

    public void OnChangedValue()
    {
        if (item != null && slider != null)
        {
            item.SetTrackValue(slider.value);
        }

        UpdateValue();
    }
}
