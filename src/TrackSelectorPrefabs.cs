// The prefabs of the track selector (see PrefabRecipes): a row of the track list holds four track tiles.
public static class TrackSelectorPrefabs
{
    [PrefabRecipe(typeof(TrackSelectorItemController))]
    private static void TrackRow(TrackSelectorItemController row)
    {
        for (int i = 0; i < 4; i++)
            PrefabRecipes.AddChild<TrackSubItemController>(row, "Track " + i);
    }
}
