/// <summary>
/// Ignored-player row holding an id and a nickname. Removal requests and right clicks are forwarded
/// to the chat context, and do nothing unless that context converts to true.
/// </summary>
public class ChatIgnoreListItem : BaseListItem
{
	public GameOverlay.PlayerId id;

	public string nickName = string.Empty;

	private UIChatContext m_context;

	public ChatIgnoreListItem(UIChatContext contex, GameOverlay.PlayerId id, string nickName)
	{
		m_context = contex;
		this.id = id;
		this.nickName = nickName;
	}

	public void RemoveFromList()
	{
		if ((bool)m_context)
		{
			m_context.RemoveFromIgnoreList(id);
		}
	}

	public void RightClick()
	{
		if ((bool)m_context)
		{
			m_context.OnClickLink(id.ToString(), nickName, 1);
		}
	}
}
