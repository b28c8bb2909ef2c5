using System;
using UnityEngine;

// The setups screen's prefab (see PrefabRecipes): the setup tiles Stock..Ultimate (in that order) and the specs table.
public static class SetupsPrefabs
{
    private static readonly Color[] s_classColors =
    {
        new Color(0.55f, 0.8f, 0.35f), new Color(0.3f, 0.6f, 0.95f), new Color(0.65f, 0.4f, 0.9f),
        new Color(0.95f, 0.6f, 0.2f), new Color(0.9f, 0.25f, 0.25f)
    };

    [PrefabRecipe(typeof(UISetupsContext))]
    private static void Setups(UISetupsContext setups)
    {
        foreach (string name in Enum.GetNames(typeof(CarSpecsTableContext.ProfileName)))
            PrefabRecipes.AddChild<UISetupsItem>(setups, name);
        PrefabRecipes.SetField(setups, "m_carSpecsTable", PrefabRecipes.AddChild<CarSpecsTableContext>(setups, "CarSpecsTable"));
    }

    [PrefabRecipe(typeof(CarSpecsTableContext))]
    private static void SpecsTable(CarSpecsTableContext table)
    {
        Sprite[] gradients = new Sprite[s_classColors.Length];
        for (int i = 0; i < gradients.Length; i++)
            gradients[i] = Resources.Load<Sprite>("UI/Garage/class_gradient_" + (i + 1));
        table.classGradients = gradients;
        table.classColors = (Color[])s_classColors.Clone();
        string[] profiles = Enum.GetNames(typeof(CarSpecsTableContext.ProfileName));
        table.profileSprites = new Sprite[profiles.Length];
        for (int i = 0; i < profiles.Length; i++)
            table.profileSprites[i] = Resources.Load<Sprite>("UI/Setups/ico_" + profiles[i].ToLowerInvariant());
    }
}
