using System;
using UnityEngine;
using UnityEngine.UI;

namespace HUD
{
    // The prefabs of the race HUD screens (see PrefabRecipes): a mode context is a full-screen panel holding the
    // speedometer, drift-angle gauge, rear-view mirror and toasts; drift modes also the points/combo counter and the
    // trick pop-ups, the cup modes the cup panel, XDS the judging panel. The widgets carry their editor values and
    // the prefabs they spawn. The pause menu holds its buttons.
    public static class RaceHudPrefabs
    {
        [PrefabRecipe(typeof(UIRaceModeContext))]
        private static void ModeContext(UIRaceModeContext context)
        {
            Stretch(context.transform as RectTransform);

            PrefabRecipes.AddChild<UIRaceSpeedometerContext>(context, "Speedometer");
            PrefabRecipes.AddChild<UIHUDDriftAnglesContext>(context, "DriftAngles");
            PrefabRecipes.AddChild<UIRearviewMirrorContext>(context, "RearviewMirror");
            PrefabRecipes.AddChild<UINotifications>(context, "Notifications");

            if (context is UIRaceXDSModeContext)
            {
                PrefabRecipes.AddChild<UIXDSInfoContext>(context, "XDSInfo");
            }
            else
            {
                PrefabRecipes.AddChild<UIRacePointsComboContext>(context, "PointsCombo");
                PrefabRecipes.AddChild<UIDriftEventsContext>(context, "DriftEvents");
            }

            if (context is UIRaceDriftModeContext || context is UIRaceTimeModeContext || context is UIRaceCustomEventModeContext)
                CapsPanel(context);
        }

        // The track preview sits in a panel of its own, which the screen hides when there is no layout (dyno).
        [PrefabRecipe(typeof(UILoadingScreenContext))]
        private static void LoadingScreen(UILoadingScreenContext loading)
        {
            Stretch(loading.transform as RectTransform);
            if (loading.minimapNode == null || loading.minimapNode.transform.parent != loading.transform)
                return;
            RectTransform panel = new GameObject("TrackPreview", typeof(RectTransform)).GetComponent<RectTransform>();
            panel.SetParent(loading.transform, false);
            loading.minimapNode.transform.SetParent(panel, false);
        }

        [PrefabRecipe(typeof(UIPostCombatContext))]
        private static void PostCombat(UIPostCombatContext context)
        {
            CapsPanel(context);
        }

        [PrefabRecipe(typeof(UIPostCombatCustomEventContext))]
        private static void PostCombatCustomEvent(UIPostCombatCustomEventContext context)
        {
            CapsPanel(context);
        }

        // Tachometer 0-10000 rpm over a 270 degree dial, fills 0..1.
        [PrefabRecipe(typeof(UIRaceSpeedometerContext))]
        private static void Speedometer(UIRaceSpeedometerContext speedometer)
        {
            JsonUtility.FromJsonOverwrite(
                "{\"m_minRPM\":0,\"m_maxRPM\":10000,\"m_angleZMin\":135,\"m_angleZMax\":-135,\"m_minFill\":0,\"m_maxFill\":1}",
                speedometer);
        }

        [PrefabRecipe(typeof(UIDriftEventsContext))]
        private static void DriftEvents(UIDriftEventsContext events)
        {
            events.DriftEventPrefab = Resources.Load<UIDriftEvent>("HUD/UIDriftEvent");
        }

        [PrefabRecipe(typeof(UIRearviewMirrorContext))]
        private static void RearviewMirror(UIRearviewMirrorContext mirror)
        {
            PrefabRecipes.SetField(mirror, "m_cameraPrefab", Resources.Load<Camera>("HUD/RearviewMirrorCamera"));
        }

        // The map's icon prefab: an inactive template beside the pool.
        [PrefabRecipe(typeof(UIHUDMiniMapContext))]
        private static void MiniMap(UIHUDMiniMapContext map)
        {
            Stretch(map.transform as RectTransform);
            if (PrefabRecipes.GetField(map, "m_itemPrefab") as UIMinimapItem != null)
                return;
            GameObject template = new GameObject("MinimapItemPrefab", typeof(RectTransform));
            template.SetActive(false);
            template.transform.SetParent(map.transform, false);
            template.AddComponent<Image>();
            PrefabRecipes.SetField(map, "m_itemPrefab", template.AddComponent<UIMinimapItem>());
        }

        // The watermark canvas: the game logo in each corner (one shown at a time).
        [PrefabRecipe(typeof(UIPhotoModeContext))]
        private static void PhotoMode(UIPhotoModeContext photo)
        {
            Canvas canvas = photo.logoOverlayCanvasReference;
            if (canvas == null)
            {
                canvas = PrefabRecipes.AddChild<Canvas>(photo, "logoOverlayCanvasReference");
                photo.logoOverlayCanvasReference = canvas;
            }
            if (canvas.GetComponentInChildren<Graphic>(true) != null)
                return;

            Vector2[] corners = { new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f), new Vector2(0f, 0f) };
            string[] names = { "LogoTopLeft", "LogoTopRight", "LogoBottomRight", "LogoBottomLeft" };
            Texture2D logoTexture = new Texture2D(256, 64) { name = "logo" };
            Sprite logo = Sprite.Create(logoTexture, new Rect(0f, 0f, 256f, 64f), new Vector2(0.5f, 0.5f));
            logo.name = "logo";
            for (int i = 0; i < corners.Length; i++)
            {
                Image image = PrefabRecipes.AddChild<Image>(canvas, names[i]);
                image.sprite = logo;
                RectTransform rt = image.rectTransform;
                rt.anchorMin = corners[i];
                rt.anchorMax = corners[i];
                rt.pivot = corners[i];
                rt.sizeDelta = new Vector2(256f, 64f);
                rt.anchoredPosition = new Vector2(corners[i].x > 0f ? -32f : 32f, corners[i].y > 0f ? -32f : 32f);
                image.gameObject.SetActive(false);
            }
        }

        // The pause menu's buttons, top to bottom; Restart and Vote show where the race allows them. Vote leaves the
        // menu for the room's vote screen.
        [PrefabRecipe(typeof(UIInGameMenuContext))]
        private static void InGameMenu(UIInGameMenuContext menu)
        {
            UnityEngine.Events.UnityAction vote = () =>
            {
                menu.OnVoteClick();
                UnityEngine.Object.FindObjectOfType<UIRaceNetworkModeContext>()?.ShowVote();
            };
            ElementNavigate[] buttons = GarageMenuPrefabs.Row(menu.transform, false,
                GarageMenuPrefabs.Tile("Resume", menu.OnResumeClick), GarageMenuPrefabs.Tile("Restart", menu.OnRestartClick),
                GarageMenuPrefabs.Tile("Photo", menu.OnPhotoSessionClick), GarageMenuPrefabs.Tile("Vote", vote),
                GarageMenuPrefabs.Tile("EndRace", menu.OnEndRaceClick));
            Action bind = () =>
            {
                buttons[1].gameObject.SetActive(menu.isRestartVisible.value);
                buttons[3].gameObject.SetActive(menu.isVoteRace.value);
            };
            menu.isRestartVisible.OnValueChanged += bind;
            menu.isVoteRace.OnValueChanged += bind;
            bind();
        }

        private static void CapsPanel(Component context)
        {
            if (PrefabRecipes.GetField(context, "m_capsResult") as UICapsResultContext != null)
                return;
            PrefabRecipes.SetField(context, "m_capsResult", PrefabRecipes.AddChild<UICapsResultContext>(context, "CapsResult"));
        }

        private static void Stretch(RectTransform rt)
        {
            if (rt == null)
                return;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
        }
    }
}
