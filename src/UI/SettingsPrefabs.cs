using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI
{
    // The prefabs of the settings hub (see PrefabRecipes): the panel of settings buttons, a column of ElementNavigate
    // buttons each wired to its handler, sits inside the settings screen of the pause menu and on the settings page
    // of the main menu; the credits are a scroll view over a text far taller than the view.
    public static class SettingsPrefabs
    {
        [PrefabRecipe(typeof(UISettingsButtonsPanelContext))]
        private static void ButtonsPanel(UISettingsButtonsPanelContext panel)
        {
            ElementNavigate above = null;
            foreach (var button in new (string name, UnityAction click)[]
            {
                ("Game", panel.GoToGameSettings),
                ("Sounds", panel.GoToSoundsSettings),
                ("Graphics", panel.GoToGraphicsSettings),
                ("Input", panel.GoToInputSettings),
                ("DLC", panel.GoToDLC),
                ("Discord", panel.GoToDiscord),
                ("Credits", panel.GoToCredits),
                ("Exit", panel.GoToExit),
            })
            {
                ElementNavigate item = PrefabRecipes.AddChild<ElementNavigate>(panel, button.name);
                item.onSubmit.AddListener(button.click);
                if (above != null)
                {
                    above.down = item;
                    item.up = above;
                }
                above = item;
            }
        }

        [PrefabRecipe(typeof(UISettingsContext))]
        private static void SettingsScreen(UISettingsContext screen)
        {
            PrefabRecipes.AddChild<UISettingsButtonsPanelContext>(screen, "SettingsButtonsPanel");
        }

        [PrefabRecipe(typeof(UICreditsListContext))]
        private static void Credits(UICreditsListContext credits)
        {
            ScrollRect scroll = (ScrollRect)PrefabRecipes.GetField(credits, "m_scrollView");
            scroll.content.sizeDelta = new Vector2(0f, 3000f);
        }

        // Only the settings page of the main menu. Its container is active while the settings tab is selected
        // (a view binding on indexCategory: applied when the menu shows and on every change).
        [PrefabRecipe(typeof(UIMainMenuContext))]
        private static void MainMenu(UIMainMenuContext menu)
        {
            Transform container = (Transform)PrefabRecipes.GetField(menu, "m_settingsStandaloneContainer");
            PrefabRecipes.AddChild<UISettingsButtonsPanelContext>(container, "SettingsButtonsPanel");

            Action bind = () => container.gameObject.SetActive(menu.indexCategory.value == 2);
            menu.indexCategory.OnValueChanged += bind;
            menu.onActiveChanged += context =>
            {
                if (context.isActive)
                    bind();
            };
        }
    }
}
