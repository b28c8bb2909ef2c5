using System;

// A colour slider row of the paint and vinyl colour screens: a UISliderChangerContext that knows its index
// among the rows, shows whether it is the selected row, and reports clicks.
public class UIColorChangerContext : UISliderChangerContext
{
    public readonly Binding.Base.Property<bool> selected = new Binding.BoolProperty(false);

    public int id;

    public event Action<int> clickAction;

    // The row was clicked (UI button).
    public void OnClick()
    {
        clickAction?.Invoke(id);
    }
}
