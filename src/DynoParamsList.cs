/// <summary>
/// Dyno parameter list whose selectedIndex getter returns the stored index directly.
/// </summary>
public class DynoParamsList : ListView<DynoParamsItemViewModel, DynoParamsItemView>
{
	public override int selectedIndex
	{
		get
		{
			return m_selectedIndex;
		}
		set
		{
			base.selectedIndex = value;
		}
	}
}
