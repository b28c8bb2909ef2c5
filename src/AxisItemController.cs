/*
 * Row controller for an axis entry. Assigning an entry copies its number, title and axis readings
 * into bindable properties and sets the slider. A click runs the base handling and then asks the
 * entry to report itself as selected to its context.
 */
using UnityEngine.UI;
using Binding;
using Binding.Base;

public class AxisItemController : BaseItemController<AxisListItem>
{
    public Property<string> number = new StringProperty();
    public Property<string> title = new StringProperty();
    public Property<int> currentAxis = new IntProperty();
    public Property<float> currentNormalizedAxis = new FloatProperty();
    public Slider slider;

    public override void OnClick()
    {
        base.OnClick();

        if (m_item != null)
        {
            m_item.SelectAxis();
        }
    }

    public override void SetItem(AxisListItem listItem)
    {
        base.SetItem(listItem);

        if (listItem != null)
        {
            number.value = listItem.number;
            title.value = listItem.title;
            currentAxis.value = listItem.currentAxis;
            currentNormalizedAxis.value = listItem.currentNormalizedAxis;
            // The slider is set directly from the normalized reading, not through a bound
            // property.
            slider.value = listItem.currentNormalizedAxis;
        }
    }
}
