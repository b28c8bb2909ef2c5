/*
 * A sample list: items that carry only a title, and rows that show the title and a width:height
 * text. Clicking a row rewrites that text with the item's width and a height of 40 or 80.
 */
using UnityEngine;
using Binding;
using Binding.Base;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TestListItem : BaseListItem
{
    public string title;
    public TestListItem(string title)
    {
        this.title = title;
    }
}

public class TestListController : ListView< TestListItem, TestItemController> {}

public class TestItemController : BaseItemController<TestListItem>
{
	public Property<string> title = new Property<string>("");
	public Property<string> sizeText = new Property<string>("");
	
	private TestListItem _currentListItem = null;

	public override void SetItem(TestListItem listItem)
	{		
		_currentListItem = listItem;
        title.value = listItem.title;
		sizeText.value = listItem.width + ":" + listItem.height;
		base.SetItem(listItem);
	}
	
	public override void OnClick()
	{
		if (_currentListItem == null)
			return;
		
		// Heights above 41 give 40 and anything else gives 80. For example, width 200 and height
		// 100 show "200:40".
		var widthAndHeightOriginal = new Vector2(_currentListItem.width, _currentListItem.height > 41 ? 40 : 80);
		
		sizeText.value = widthAndHeightOriginal.x + ":" + widthAndHeightOriginal.y;
	}
}
