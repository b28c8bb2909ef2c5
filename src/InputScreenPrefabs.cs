// The prefab of the input settings screen (see PrefabRecipes): the device list is a child the screen finds with
// GetComponentInChildren.
public static class InputScreenPrefabs
{
    [PrefabRecipe(typeof(UIInputSettingsContext))]
    private static void InputSettings(UIInputSettingsContext context)
    {
        PrefabRecipes.AddChild<SettingsDevicesList>(context, "DevicesList");
    }
}
