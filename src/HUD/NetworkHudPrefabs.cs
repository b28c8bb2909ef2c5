using Binding.Components;
using UnityEngine;

namespace HUD
{
    // The prefabs of the multiplayer race screens (see PrefabRecipes): the room HUD holds, beside what every mode
    // context holds, the XDS judging panel of XDS sub-races and the multiplayer buttons panel; the competition and
    // result screens carry their own hint bar; the vote screen holds its category buttons.
    public static class NetworkHudPrefabs
    {
        [PrefabRecipe(typeof(UIRaceNetworkModeContext))]
        private static void NetworkModeContext(UIRaceNetworkModeContext context)
        {
            if (context.GetComponentInChildren<UIXDSInfoContext>(true) == null)
                PrefabRecipes.AddChild<UIXDSInfoContext>(context, "XDSInfo");
            if (PrefabRecipes.GetField(context, "m_buttonsPanel") as UIMultiplayerButtonsPanel == null)
                PrefabRecipes.SetField(context, "m_buttonsPanel", PrefabRecipes.AddChild<UIMultiplayerButtonsPanel>(context, "MultiplayerButtons"));
        }

        // The vote screen's categories, top to bottom: Return on one lists its players or tracks.
        [PrefabRecipe(typeof(UIVoteContext))]
        private static void Vote(UIVoteContext vote)
        {
            GarageMenuPrefabs.Row(vote.transform, false, GarageMenuPrefabs.Tile("Kick", vote.FillPlayersKick),
                GarageMenuPrefabs.Tile("Ban", vote.FillPlayersBan), GarageMenuPrefabs.Tile("Map", vote.FillMapList));
        }

        [PrefabRecipe(typeof(UIPlayersWaitingContext))]
        private static void PlayersWaiting(UIPlayersWaitingContext context)
        {
            if (context.GetComponentInChildren<UIRaceHintsContext>(true) == null)
                HintBar(context);
        }

        [PrefabRecipe(typeof(UIPostCombatNetworkContext))]
        private static void PostCombatNetwork(UIPostCombatNetworkContext context)
        {
            SetHints(context, "m_hints");
        }

        [PrefabRecipe(typeof(UIXDSPostCombatNetworkContext))]
        private static void XDSPostCombatNetwork(UIXDSPostCombatNetworkContext context)
        {
            SetHints(context, "m_hints");
        }

        [PrefabRecipe(typeof(UIRaceStatsContext))]
        private static void RaceStats(UIRaceStatsContext context)
        {
            SetHints(context, "m_hintsPanel");
        }

        // A hint bar a screen adds on its own (votes, competitions) carries its hint template too.
        [PrefabRecipe(typeof(UIRaceHintsContext))]
        private static void RaceHints(UIRaceHintsContext hints)
        {
            if (PrefabRecipes.GetField(hints, "m_prefabHint") as ActionElementBinding == null)
                PrefabRecipes.SetField(hints, "m_prefabHint", PrefabRecipes.AddChild<ActionElementBinding>(hints, "m_prefabHint"));
        }

        private static void SetHints(Component context, string field)
        {
            if (PrefabRecipes.GetField(context, field) as UIRaceHintsContext == null)
                PrefabRecipes.SetField(context, field, HintBar(context));
        }

        // A hint bar with its hint element template.
        private static UIRaceHintsContext HintBar(Component parent)
        {
            UIRaceHintsContext hints = PrefabRecipes.AddChild<UIRaceHintsContext>(parent, "Hints");
            RaceHints(hints);
            return hints;
        }
    }
}
