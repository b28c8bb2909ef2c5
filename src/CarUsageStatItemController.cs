/*
 * Copies one car usage entry's sprite, name, percent and hours into bindable properties for
 * display.
 */
using UnityEngine;

public class CarUsageStatItemController : BaseItemController<CarUsageStatListItem>
{
	public Binding.Base.Property<Sprite> iconCar = new Binding.SpriteProperty();

	public Binding.Base.Property<string> nameCar = new Binding.StringProperty();

	public Binding.Base.Property<float> percent = new Binding.FloatProperty();

	public Binding.Base.Property<string> hours = new Binding.StringProperty();

	public override void OnClick()
	{
		base.OnClick();
	}

	public override void SetItem(CarUsageStatListItem listItem)
	{
		// A null item leaves the previously bound values in place, but the base call still runs.
		if (listItem != null)
		{
			iconCar.value = listItem.sprite;
			nameCar.value = listItem.name;
			percent.value = listItem.percent;
			hours.value = listItem.hours;
		}
		base.SetItem(listItem);
	}
}
