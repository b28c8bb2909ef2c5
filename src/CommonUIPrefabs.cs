using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The prefabs of the screens every state shares (see PrefabRecipes): the subscription screen holds one card per
// plan of the CDN's catalogue (three); the chat window holds its CanvasGroup (fading), the input's text, the user
// menu's buttons in UIChatContext.MenuAction order and the ignore list inside the black-list panel.
public static class CommonUIPrefabs
{
    private const int SubscriptionCards = 3;

    [PrefabRecipe(typeof(UISubscriptionContext))]
    private static void Subscription(UISubscriptionContext context)
    {
        for (int i = context.GetComponentsInChildren<UISubscriptionCard>(true).Length; i < SubscriptionCards; i++)
            PrefabRecipes.AddChild<UISubscriptionCard>(context, "Card" + i);
    }

    [PrefabRecipe(typeof(UIChatContext))]
    private static void Chat(UIChatContext chat)
    {
        if (chat.GetComponent<CanvasGroup>() == null)
            chat.gameObject.AddComponent<CanvasGroup>();

        var input = (TMP_InputField)PrefabRecipes.GetField(chat, "m_inputField");
        if (input.textComponent == null)
            input.textComponent = PrefabRecipes.AddChild<TextMeshProUGUI>(input, "Text");

        var userMenu = (GameObject)PrefabRecipes.GetField(chat, "m_userMenu");
        if (userMenu.GetComponentsInChildren<Button>(true).Length == 0)
        {
            foreach (UIChatContext.MenuAction action in System.Enum.GetValues(typeof(UIChatContext.MenuAction)))
            {
                int index = (int)action;
                PrefabRecipes.AddChild<Button>(userMenu.transform, action.ToString()).onClick.AddListener(() => chat.OnProcUserMenu(index));
            }
        }

        if (PrefabRecipes.GetField(chat, "m_ignoreList") as ChatIgnoreList == null)
        {
            var blackList = (GameObject)PrefabRecipes.GetField(chat, "m_blackList");
            PrefabRecipes.SetField(chat, "m_ignoreList", PrefabRecipes.AddChild<ChatIgnoreList>(blackList.transform, "IgnoreList"));
        }
    }
}
