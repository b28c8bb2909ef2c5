using UnityEngine.Events;

// The prefabs of the settings menu (see PrefabRecipes): the settings screen holds the settings buttons panel, whose
// buttons are navigable elements, one per page the panel opens, linked top to bottom; submitting one opens its page.
public static class SettingsMenuPrefabs
{
    [PrefabRecipe(typeof(UISettingsContext))]
    private static void SettingsScreen(UISettingsContext context)
    {
        PrefabRecipes.AddChild<UISettingsButtonsPanelContext>(context, "SettingsButtonsPanel");
    }

    [PrefabRecipe(typeof(UISettingsButtonsPanelContext))]
    private static void SettingsButtons(UISettingsButtonsPanelContext panel)
    {
        UnityAction[] pages =
        {
            panel.GoToGameSettings, panel.GoToSoundsSettings, panel.GoToGraphicsSettings, panel.GoToInputSettings,
            panel.GoToDLC, panel.GoToDiscord, panel.GoToCredits, panel.GoToExit
        };

        ElementNavigate previous = null;
        foreach (UnityAction page in pages)
        {
            ElementNavigate button = PrefabRecipes.AddChild<ElementNavigate>(panel, page.Method.Name);
            button.onSubmit.AddListener(page);
            if (previous != null)
            {
                previous.down = button;
                button.up = previous;
            }
            previous = button;
        }
    }
}
