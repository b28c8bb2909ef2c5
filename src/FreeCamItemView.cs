/// <summary>
/// Row view for a saved free-camera point. It shows the point's title and forwards clicks and
/// removal to the view model.
/// </summary>
public class FreeCamItemView : BaseItemController<FreeCamItemViewModel>
{
	public Binding.Base.Property<string> title = new Binding.StringProperty();

	public override void SetItem(FreeCamItemViewModel newItem)
	{
		if (newItem != null)
		{
			title.value = newItem.title;
		}
		base.SetItem(newItem);
	}

	public override void OnClick()
	{
		m_item?.OnClick();
	}

	public void SelfRemove()
	{
		m_item?.SelfRemove();
	}
}
