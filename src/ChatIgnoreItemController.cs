/*
 * View for one ignored chat player. It shows the nickname, passes the remove button on to the
 * item, and passes right mouse clicks on to the item; other buttons are ignored.
 */
using UnityEngine.EventSystems;

public class ChatIgnoreItemController : BaseItemController<ChatIgnoreListItem>, IPointerClickHandler, IEventSystemHandler
{
	public Binding.StringProperty nickName = new Binding.StringProperty();

	public override void SetItem(ChatIgnoreListItem newItem)
	{
		base.SetItem(newItem);
		if (newItem != null)
		{
			nickName.value = newItem.nickName;
		}
		else
		{
			// Clearing the nickname on null stops a reused view from showing the previous player's
			// name.
			nickName.value = string.Empty;
		}
	}

	public void OnClickRemove()
	{
		if (m_item != null)
		{
			m_item.RemoveFromList();
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (m_item != null && eventData.button == PointerEventData.InputButton.Right)
		{
			m_item.RightClick();
		}
	}
}
