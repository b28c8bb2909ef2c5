// The prefabs of the Steam-overlay screens (see PrefabRecipes): the subscription screen holds one card per plan
// of the CDN's catalogue (three).
public static class OverlayPrefabs
{
    private const int SubscriptionCards = 3;

    [PrefabRecipe(typeof(UISubscriptionContext))]
    private static void Subscription(UISubscriptionContext context)
    {
        for (int i = context.GetComponentsInChildren<UISubscriptionCard>(true).Length; i < SubscriptionCards; i++)
            PrefabRecipes.AddChild<UISubscriptionCard>(context, "Card" + i);
    }
}
