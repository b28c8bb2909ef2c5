/*
 * Plain data row holding the icon, name, share, hours and kilometers for one car.
 */
using UnityEngine;

public class CarUsageStatListItem : BaseListItem
{
	public Sprite sprite;

	public string name;

	public float percent;

	public string hours;

	public float kilometers;
}
