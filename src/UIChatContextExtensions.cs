// Dialogs hide and show the chat with SetActive(bool); the chat keeps its own zone, so none is passed.
public static class UIChatContextExtensions
{
    public static void SetActive(this UIChatContext chat, bool active)
    {
        chat.SetActive(active, null);
    }
}
