using System;
using Binding.Components;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// The prefabs of the main menu and garage screens (see PrefabRecipes): the menu tiles and garage buttons the player
// moves between with the arrows (ElementNavigate rows wired to the screen's handlers), the top panel's page keys, the
// car catalog's row templates and layout, the setups screen's tiles and specs table, and the class art.
public static class GarageMenuPrefabs
{
    private static readonly Color[] s_classColors =
    {
        new Color(0.55f, 0.8f, 0.35f), new Color(0.3f, 0.6f, 0.95f), new Color(0.65f, 0.4f, 0.9f),
        new Color(0.95f, 0.6f, 0.2f), new Color(0.9f, 0.25f, 0.25f)
    };

    // Tiles left to right: single player, multiplayer (standalone build); the settings page is the settings area's.
    // A page's container is active while its tab is selected (a view binding on indexCategory).
    [PrefabRecipe(typeof(UIMainMenuContext))]
    private static void MainMenu(UIMainMenuContext menu)
    {
        var single = PrefabRecipes.GetField(menu, "m_singleplayerContainer") as Transform;
        var multi = PrefabRecipes.GetField(menu, "m_multiplayerStandaloneContainer") as Transform;
        Action bind = () =>
        {
            single.gameObject.SetActive(menu.indexCategory.value == 0);
            multi.gameObject.SetActive(menu.indexCategory.value == 1);
        };
        menu.indexCategory.OnValueChanged += bind;
        menu.onActiveChanged += context =>
        {
            if (context.isActive)
                bind();
        };

        Row(single, true,
            Tile("Garage", () => menu.GoToGarage(false)), Tile("DriftRaces", menu.GoToDriftRaces),
            Tile("TimeAttack", menu.GoToTimeAttack), Tile("Training", menu.GoToTraining), Tile("XDS", menu.GoToXDS),
            Tile("HalloweenEvent", menu.GoToHalloweenEvent));
        Row(multi, true,
            Tile("Garage", () => menu.GoToGarage(true)), Tile("RoomsList", menu.GoToRoomsList),
            Tile("Matchmaking", menu.GoToMatchmaking), Tile("Leaderboard", menu.GoToLeaderboard),
            Tile("Discord", menu.GoToDiscord));
    }

    // The page keys (shoulder buttons / Page Up, Page Down) of the header's page switcher: shown, and taking their
    // keys, while the header shows pages (visibleCategories).
    [PrefabRecipe(typeof(UITopPanelContext))]
    private static void TopPanel(UITopPanelContext panel)
    {
        var prev = PrefabRecipes.AddChild<ActionElementBinding>(panel, "PrevPage");
        prev.SetData("", GameInput.ActionType.NavPrevPage, panel.OnSwitchPrevPage);
        var next = PrefabRecipes.AddChild<ActionElementBinding>(panel, "NextPage");
        next.SetData("", GameInput.ActionType.NavNextPage, panel.OnSwitchNextPage);
        Action bind = () =>
        {
            prev.gameObject.SetActive(panel.visibleCategories.value);
            next.gameObject.SetActive(panel.visibleCategories.value);
        };
        panel.visibleCategories.OnValueChanged += bind;
        bind();
    }

    // The garage's menu, top to bottom.
    [PrefabRecipe(typeof(UIGarageContext))]
    private static void Garage(UIGarageContext garage)
    {
        garage.classGradients = ClassGradients();
        garage.classColors = (Color[])s_classColors.Clone();
        Transform buttons = new GameObject("Buttons", typeof(RectTransform)).transform;
        buttons.SetParent(garage.transform, false);
        garage.buttonsNavigate = Row(buttons, false,
            Tile("Catalog", garage.SwitchToCatalog), Tile("Customize", garage.GoToCustomize), Tile("Paint", garage.GoToPaint),
            Tile("Design", garage.GoToDesign), Tile("Setup", garage.GoToSetup), Tile("Dyno", garage.GoToDyno));
    }

    // The setup tiles Stock..Ultimate (in that order) and the specs table beside them.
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
        table.classGradients = ClassGradients();
        table.classColors = (Color[])s_classColors.Clone();
        string[] profiles = Enum.GetNames(typeof(CarSpecsTableContext.ProfileName));
        table.profileSprites = new Sprite[profiles.Length];
        for (int i = 0; i < profiles.Length; i++)
            table.profileSprites[i] = Resources.Load<Sprite>("UI/Setups/ico_" + profiles[i].ToLowerInvariant());
    }

    private static Sprite[] ClassGradients()
    {
        Sprite[] sprites = new Sprite[s_classColors.Length];
        for (int i = 0; i < sprites.Length; i++)
            sprites[i] = Resources.Load<Sprite>("UI/Garage/class_gradient_" + (i + 1));
        return sprites;
    }

    internal struct TileData
    {
        public string name;
        public UnityAction action;
    }

    internal static TileData Tile(string name, UnityAction action)
    {
        return new TileData { name = name, action = action };
    }

    // Navigable buttons under `container`, linked left-right (or up-down), each submitting its handler.
    internal static ElementNavigate[] Row(Transform container, bool horizontal, params TileData[] tiles)
    {
        ElementNavigate[] row = new ElementNavigate[tiles.Length];
        for (int i = 0; i < tiles.Length; i++)
        {
            row[i] = PrefabRecipes.AddChild<ElementNavigate>(container, tiles[i].name);
            row[i].onSubmit.AddListener(tiles[i].action);
        }
        for (int i = 0; i < row.Length; i++)
        {
            ElementNavigate prev = i > 0 ? row[i - 1] : null;
            ElementNavigate next = i < row.Length - 1 ? row[i + 1] : null;
            if (horizontal)
            {
                row[i].left = prev;
                row[i].right = next;
            }
            else
            {
                row[i].up = prev;
                row[i].down = next;
            }
        }
        return row;
    }
}
