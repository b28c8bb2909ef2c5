/// <summary>
/// Ignore list keyed by player id. SafeAddItem adds a row, or just renames the row when the id is
/// already listed, so adding through it never duplicates an id. SafeRemoveItem drops the matching
/// row and ignores unknown ids.
/// </summary>
public class ChatIgnoreList : ListView<ChatIgnoreListItem, ChatIgnoreItemController>
{
	public void SafeAddItem(UIChatContext contex, GameOverlay.PlayerId id, string nickName)
	{
		ChatIgnoreListItem chatIgnoreListItem = items.Find((ChatIgnoreListItem x) => x.id == id);
		if (chatIgnoreListItem == null)
		{
			AddItem(new ChatIgnoreListItem(contex, id, nickName));
		}
		else
		{
			chatIgnoreListItem.nickName = nickName;
		}
	}

	public void SafeRemoveItem(GameOverlay.PlayerId id)
	{
		int index = items.FindIndex((ChatIgnoreListItem x) => x.id == id);
		if (index >= 0)
		{
			items.RemoveAt(index);
		}
	}
}
