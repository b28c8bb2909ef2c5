using UnityEngine;

// The prefab of the cars catalog (garage, XDS car pick): a class row (GarageCatalogItemController, its cell grid)
// and the car cell (GarageCatalogSubItemController), both prefab assets the catalog clones per class and per car.
public static class CarsCatalogPrefabs
{
    // car classes 1-5 (the whole part of a car's coins factor): the row's gradient and colour
    private static readonly Color[] s_classColors =
    {
        new Color(0.62f, 0.62f, 0.62f), new Color(0.3f, 0.75f, 0.3f), new Color(0.25f, 0.5f, 0.95f),
        new Color(0.65f, 0.3f, 0.9f), new Color(0.95f, 0.6f, 0.15f)
    };

    [PrefabRecipe(typeof(UICarsCatalogContext))]
    private static void CarsCatalog(UICarsCatalogContext catalog)
    {
        if (catalog.classColors == null || catalog.classColors.Length < s_classColors.Length)
            catalog.classColors = (Color[])s_classColors.Clone();
        if (catalog.classGradients == null || catalog.classGradients.Length < s_classColors.Length)
        {
            catalog.classGradients = new Sprite[s_classColors.Length];
            for (int i = 0; i < s_classColors.Length; i++)
            {
                var texture = new Texture2D(64, 16) { name = "class_gradient_" + (i + 1) };
                catalog.classGradients[i] = Sprite.Create(texture, new Rect(0f, 0f, 64f, 16f), new Vector2(0.5f, 0.5f));
                catalog.classGradients[i].name = texture.name;
            }
        }
        if (catalog.contentPanel != null && catalog.contentPanel.GetComponent<UnityEngine.UI.VerticalLayoutGroup>() == null)
            catalog.contentPanel.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
        if (catalog.prefabItem == null)
            catalog.prefabItem = Resources.Load<GarageCatalogItemController>("UI/GarageCatalogItemController");
        if (catalog.prefabItem != null && PrefabRecipes.GetField(catalog.prefabItem, "m_prefabSubItem") as GarageCatalogSubItemController == null)
            PrefabRecipes.SetField(catalog.prefabItem, "m_prefabSubItem", Resources.Load<GarageCatalogSubItemController>("UI/GarageCatalogSubItemController"));
    }
}
