using System;
using System.IO;
using System.Linq;
using DI;
using Steamworks;
using UnityEngine;
using VinylSystem;
using Xunit;

namespace Game.Tests
{
    // Body kit, paint, design menu, vinyls and workshop upload, on the player's own car 1 (Spark, class 1).
    public class CustomizationTests : GameScene
    {
        // The car's look as saved, and as the garage shows it (a preview).
        private static CarVisualManager.VisualSettings saved
        {
            get { return prefs.carSettings.GetVisualForCar(1); }
        }

        private static CarVisualManager.VisualSettings shown
        {
            get { return UnityEngine.Object.FindObjectOfType<GarageCar3dViewContext>().shownLook; }
        }

        // Boots a player with that much experience and opens the garage from the main menu.
        private UIGarageContext Garage(int exp = 0)
        {
            Boot();
            prefs.playerProfile.exp = exp;
            Top<UIMainMenuContext>().GoToGarage(false);
            Engine.RunFrames(10);
            return Top<UIGarageContext>();
        }

        private static string[] Categories(UIBodyCustomizationContext body, Func<BodyCategoryItem, string> text)
        {
            return body.GetComponentInChildren<BodyCategoriesList>().items.Select(text).ToArray();
        }

        private static string[] Parts(UIBodyCustomizationContext body, Func<BodyPartItem, string> text)
        {
            return body.GetComponentInChildren<BodyPartsList>().items.Select(text).ToArray();
        }

        private static void AssertColor(Color expected, Color? actual)
        {
            Assert.True(actual.HasValue, "no colour");
            Assert.True(Mathf.Abs(expected.r - actual.Value.r) < 0.01f && Mathf.Abs(expected.g - actual.Value.g) < 0.01f
                && Mathf.Abs(expected.b - actual.Value.b) < 0.01f, expected + " != " + actual);
        }

        [Fact]
        public void Body_kit_browses_groups_and_parts_previews_a_part_buys_it_when_leaving_and_mounts_free_and_owned_parts()
        {
            Garage().GoToCustomize();
            Engine.RunFrames(10);
            UIBodyCustomizationContext body = Top<UIBodyCustomizationContext>();
            Assert.Equal(new[] { "Rims", "Front bumper", "Rear bumper", "Side skirts", "Hood", "Wing", "Body" },
                Categories(body, c => c.title));

            // the wing has two groups (after the way back), the rear bumper one: its parts open at once
            for (int i = 0; i < 5; i++)
                Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Assert.Equal(new[] { "", "street", "gt" }, Categories(body, c => c.target));
            Press(KeyCode.LeftArrow);
            Press(KeyCode.Return);
            Assert.Equal(7, Categories(body, c => c.target).Length);
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Assert.Equal(new[] { "111:0:False", "112:1500:True", "113:3000:True" }, Parts(body, p => p.part.id + ":" + p.price + ":" + p.locked));

            // the street bumper on the car: a preview with its price, nothing paid or saved yet
            Press(KeyCode.DownArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Assert.Equal(112, body.selectedPart.part.id);
            Assert.Equal(1500, body.cost.value);
            Assert.Contains(112, shown.parts);
            Assert.Empty(saved.parts);

            // leaving asks to buy the previewed parts in one payment
            Press(KeyCode.Escape);
            Assert.StartsWith("Buy for 1500?", ((UIBaseDialogContext)top).title.value);
            Answer("Buy");
            Assert.IsType<UIGarageContext>(top);
            Assert.Equal(28500, prefs.money.coins);
            Assert.Equal(new[] { 112 }, saved.parts);
            Assert.False(prefs.locks.GetCarPartLockState(1, 112));

            // the stock bumper is free, the bought one is owned: both are mounted and saved without paying
            Top<UIGarageContext>().GoToCustomize();
            Engine.RunFrames(10);
            Press(KeyCode.Return);
            Assert.Equal(new[] { "111:False", "112:False", "113:True" }, Parts(body, p => p.part.id + ":" + p.locked));
            Press(KeyCode.DownArrow);
            Press(KeyCode.LeftArrow);
            Press(KeyCode.Return);
            Press(KeyCode.Escape);
            Assert.IsType<UIGarageContext>(top);
            Assert.Empty(saved.parts);

            Top<UIGarageContext>().GoToCustomize();
            Engine.RunFrames(10);
            Press(KeyCode.Return);
            Press(KeyCode.DownArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Press(KeyCode.Escape);
            Assert.IsType<UIGarageContext>(top);
            Assert.Equal(new[] { 112 }, saved.parts);
            Assert.Equal(28500, prefs.money.coins);
        }

        // The body kit's wing groups (the first one selected after the way back), and the group that many steps to the right opened.
        private UIBodyCustomizationContext WingGroup(int steps)
        {
            Garage().GoToCustomize();
            Engine.RunFrames(10);
            for (int i = 0; i < 5; i++)
                Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            for (int i = 0; i < steps; i++)
                Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            return Top<UIBodyCustomizationContext>();
        }

        [Fact]
        public void A_DLC_part_stays_locked_opens_the_store_page_and_is_never_paid_or_saved()
        {
            UIBodyCustomizationContext body = WingGroup(1);
            Assert.Equal(new[] { "143:True", "144:True", "145:True" }, Parts(body, p => p.part.id + ":" + p.locked));

            Press(KeyCode.DownArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            BodyPartItem dlcWing = body.selectedPart;
            Assert.Equal(145, dlcWing.part.id);
            Assert.True(body.BuyDLC.value);
            Assert.Equal(GameOverlay.Overlay.instance.GetDLCName(GameOverlay.DLCCode.Gold), body.DLCName.value);

            // applying it (the part's button) opens the DLC's store page instead
            dlcWing.OnApply();
            Engine.RunFrames(5);
            Assert.Contains(SteamStandIn.overlayActivations, a => a.kind == "store");
            Assert.IsType<UIBodyCustomizationContext>(top);

            // leaving offers nothing to buy and keeps the saved kit
            Press(KeyCode.Escape);
            Assert.IsType<UIGarageContext>(top);
            Assert.Empty(saved.parts);
            Assert.Equal(30000, prefs.money.coins);
            Assert.True(prefs.locks.GetCarPartLockState(1, 145));
        }

        [Fact]
        public void Rims_are_priced_by_group_bought_for_the_front_only_and_rim_sizes_go_into_the_setup()
        {
            Garage().GoToCustomize();
            Engine.RunFrames(10);
            UIBodyCustomizationContext body = Top<UIBodyCustomizationContext>();
            Press(KeyCode.Return);
            Assert.Equal(new[] { "", "street", "sport", "racing" }, Categories(body, c => c.target));
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Assert.True(body.isWheelMode.value);
            Assert.Equal(new[] { "3:2000", "4:2000" }, Parts(body, p => p.part.id + ":" + p.price));

            body.ToggleWheelMode();
            Assert.Equal((int)UIBodyCustomizationContext.WheelMode.Forward, body.wheelMode.value);
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Assert.Equal(3, shown.frontWheels);
            Assert.Equal(0, shown.rearWheels);

            // 15..20 inch: one step up at the front
            Assert.Equal(17f, body.frontSizeCaption.value);
            body.NextFrontWheelSize();
            Assert.Equal(18f, body.frontSizeCaption.value);
            Assert.Equal(0.6f, prefs.carSettings.GetProfileInfo(11).controllers["front_disc_diam"], 3);

            Press(KeyCode.Escape);
            Answer("Buy");
            Assert.Equal(28000, prefs.money.coins);
            Assert.Equal(3, saved.frontWheels);
            Assert.Equal(0, saved.rearWheels);
            Assert.Equal(18f, prefs.carSettings.GetProfileInfo(11).values["front_disc_diam"], 3);
        }

        [Fact]
        public void Leaving_with_parts_the_player_cannot_pay_for_buys_nothing_and_drops_the_preview()
        {
            Garage().GoToCustomize();
            Engine.RunFrames(10);
            prefs.money.coins = 500;
            for (int i = 0; i < 4; i++)
                Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Press(KeyCode.DownArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Assert.Contains(132, shown.parts);

            Press(KeyCode.Escape);
            Assert.Equal(LocalizationKeys.not_enough_money.Localized(), ((UIBaseDialogContext)top).title.value);
            Answer("Reset");
            Assert.IsType<UIGarageContext>(top);
            Assert.Equal(500, prefs.money.coins);
            Assert.Empty(saved.parts);
            Assert.Empty(shown.parts);
        }

        [Fact]
        public void Paint_sets_the_body_colour_by_hsb_sliders_previews_it_and_buys_it_at_the_class_price()
        {
            Garage(exp: 700).GoToPaint();
            Engine.RunFrames(10);
            UIPaintCustomizationContext paint = Top<UIPaintCustomizationContext>();
            Color original = saved.bodyColor ?? new Color(0.816f, 0.227f, 0.165f);
            Press(KeyCode.Return);
            Assert.Equal((int)UIPaintCustomizationContext.EStateType.Body, paint.modeIndex.value);
            Assert.Equal(3000, paint.cost.value);

            // the saturation row, slid right
            Press(KeyCode.DownArrow);
            float saturation = paint.colorS.value;
            Hold(KeyCode.RightArrow, 0.5f);
            Assert.True(paint.colorS.value > saturation + 0.02f, "saturation " + paint.colorS.value);
            Color chosen = new HSBColor(paint.colorH.value, paint.colorS.value, paint.colorV.value).ToColor();
            AssertColor(chosen, shown.bodyColor);
            AssertColor(original, saved.bodyColor ?? original);
            Assert.True(paint.showBuyButton.value);

            Press(KeyCode.X);
            Assert.StartsWith("Buy for 3000?", ((UIBaseDialogContext)top).title.value);
            Answer("Buy");
            Assert.Equal(27000, prefs.money.coins);
            AssertColor(chosen, saved.bodyColor);
            Assert.False(paint.showBuyButton.value);
        }

        [Fact]
        public void Declining_the_paint_purchase_brings_the_old_colour_back_and_a_later_buy_charges_nothing()
        {
            Garage(exp: 700).GoToPaint();
            Engine.RunFrames(10);
            UIPaintCustomizationContext paint = Top<UIPaintCustomizationContext>();
            Press(KeyCode.Return);
            Press(KeyCode.DownArrow);
            Hold(KeyCode.RightArrow, 0.5f);
            Press(KeyCode.X);
            Answer("No");
            Assert.Equal(saved.bodyColor, shown.bodyColor);
            Assert.False(paint.showBuyButton.value);
            Press(KeyCode.X);
            Assert.IsNotAssignableFrom<UIBaseDialogContext>(top);
            Assert.Equal(30000, prefs.money.coins);
        }

        [Fact]
        public void Paint_by_rgb_and_hex_is_refused_when_coins_are_short_and_the_old_colour_comes_back()
        {
            Garage(exp: 700).GoToPaint();
            Engine.RunFrames(10);
            UIPaintCustomizationContext paint = Top<UIPaintCustomizationContext>();
            paint.rgbScheme.value = true;
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Assert.Equal((int)UIPaintCustomizationContext.EStateType.Rims, paint.modeIndex.value);
            Assert.Equal(2500, paint.cost.value);
            Color? before = shown.wheelRimRearColor;

            paint.MainHexApply();
            UIInputDialogContext input = Assert.IsType<UIInputDialogContext>(top);
            input.text = "20C040";
            Answer("OK");
            Assert.Equal(0x20 / 255f, paint.colorH.value, 3);
            Assert.Equal(0xC0 / 255f, paint.colorS.value, 3);
            Assert.Equal(0x40 / 255f, paint.colorV.value, 3);
            AssertColor(new Color32(0x20, 0xC0, 0x40, 255), shown.wheelRimFrontColor);
            AssertColor(new Color32(0x20, 0xC0, 0x40, 255), shown.wheelRimRearColor);

            prefs.money.coins = 1000;
            Press(KeyCode.Escape);
            Assert.Equal(LocalizationKeys.not_enough_money.Localized(), ((UIBaseDialogContext)top).title.value);
            Assert.Equal(-1, paint.modeIndex.value);
            Assert.Equal(1000, prefs.money.coins);
            Assert.Equal(before, shown.wheelRimRearColor);
            Assert.Equal(before, saved.wheelRimRearColor);

            // the smoke colour is shown on a revving engine
            Answer(((UIBaseDialogContext)top).buttons[0].text.value);
            Press(KeyCode.LeftArrow);
            Press(KeyCode.LeftArrow);
            Press(KeyCode.Return);
            Assert.Equal((int)UIPaintCustomizationContext.EStateType.Smoke, paint.modeIndex.value);
            Engine.RunSeconds(1f);
            RaceCar garageCar = UnityEngine.Object.FindObjectOfType<GarageCar3dViewContext>().GetRaceCar();
            Assert.True(garageCar.carX.rpm > 3000f);
            Hold(KeyCode.RightArrow, 0.5f);
            Assert.Equal(shown.smokeColor.Value, garageCar.GetComponent<TyreSmoke>().smokeColor);
        }

        [Fact]
        public void Paint_reset_to_default_is_saved_free_and_a_favourite_colour_is_kept_and_applied()
        {
            Garage(exp: 700);
            CarVisualManager.VisualSettings look = saved;
            look.glassColor = Color.red;
            DependencyInjector.Resolve<CarVisualManager>().SaveVisualSettingsForCar(1, look);
            Top<UIGarageContext>().GoToPaint();
            Engine.RunFrames(10);
            UIPaintCustomizationContext paint = Top<UIPaintCustomizationContext>();

            // glass back to the default, no payment
            for (int i = 0; i < 3; i++)
                Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Assert.Equal((int)UIPaintCustomizationContext.EStateType.Glass, paint.modeIndex.value);
            Press(KeyCode.End);
            Answer("OK");
            Assert.Equal(Color.white, saved.glassColor);
            Assert.Equal(30000, prefs.money.coins);

            // body: the car's colour into favourite slot 1, then another colour, then the favourite again
            Press(KeyCode.Escape);
            Press(KeyCode.LeftArrow);
            Press(KeyCode.LeftArrow);
            Press(KeyCode.LeftArrow);
            Press(KeyCode.Return);
            Color carColor = new HSBColor(paint.colorH.value, paint.colorS.value, paint.colorV.value).ToColor();
            Press(KeyCode.Home);
            Assert.True(paint.favoritesMode.value);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Minus);
            CarColorFavorite favorite = Assert.Single(prefs.globals.favoriteColors);
            Assert.Equal(1, favorite.favoriteColorsIndex);
            AssertColor(carColor, favorite.colorMain);

            Press(KeyCode.Escape);
            Assert.False(paint.favoritesMode.value);
            Hold(KeyCode.RightArrow, 0.5f);
            Assert.NotEqual(carColor, shown.bodyColor.Value);

            Press(KeyCode.Home);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Equals);
            AssertColor(carColor, shown.bodyColor);
            Assert.True(paint.showBuyButton.value);
        }

        [Fact]
        public void The_design_menu_opens_paint_and_vinyls_and_each_comes_back_to_it()
        {
            Garage(exp: 700).GoToDesign();
            Engine.RunFrames(10);
            Assert.IsType<UIDesignMenuContext>(top);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Assert.IsType<UIPaintCustomizationContext>(top);
            Press(KeyCode.Escape);
            Assert.IsType<UIDesignMenuContext>(top);

            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Assert.IsType<UIVinylsContext>(top);
            Press(KeyCode.Escape);
            Assert.IsType<UIDesignMenuContext>(top);
            Press(KeyCode.Escape);
            Assert.IsType<UIGarageContext>(top);
        }

        // The vinyl presets, from the garage's design menu.
        private static void Vinyls(UIGarageContext garage)
        {
            garage.GoToDesign();
            Engine.RunFrames(10);
            Top<UIDesignMenuContext>().GoVinyls();
            Engine.RunFrames(10);
        }

        // From the presets: "+" (or a layer's X) opens the decal picker; A puts the selected decal on a new layer.
        private static void AddDecal(int column)
        {
            Press(KeyCode.X);
            Assert.IsType<UIVinylsDecalSelectionContext>(top);
            for (int i = 0; i < column; i++)
                Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Engine.RunSeconds(0.3f);
            Assert.IsType<UIVinylsEditingContext>(top);
        }

        private static CarVilylsInfo vinyls
        {
            get { return prefs.carSettings.GetVinylsInfoForCar(1); }
        }

        [Fact]
        public void Vinyl_presets_are_added_selecting_one_applies_and_saves_it_and_removing_asks()
        {
            Vinyls(Garage());

            // two presets, each made from "+" with one decal
            foreach (int decal in new[] { 0, 1 })
            {
                Press(KeyCode.UpArrow);
                Press(KeyCode.Return);
                Assert.IsType<UIVinylsEditingLayersContext>(top);
                AddDecal(decal * 3);
                Press(KeyCode.Escape);
                Press(KeyCode.Escape);
                Assert.IsType<UIVinylsContext>(top);
            }
            Assert.Equal(2, vinyls.GetPresetsList().Count);
            int newest = vinyls.GetPresetsList().Max(p => p.id);
            int oldest = vinyls.GetPresetsList().Min(p => p.id);
            Assert.Equal(newest, saved.vinylPresetId);
            int newestDecal = saved.vinylLayers.Single().rawId;

            // below the newest, the older one: selecting either puts it on the car and saves it
            Press(KeyCode.DownArrow);
            Assert.Equal(oldest, saved.vinylPresetId);
            Assert.NotEqual(newestDecal, saved.vinylLayers.Single().rawId);
            Press(KeyCode.UpArrow);
            Assert.Equal(newest, saved.vinylPresetId);
            Assert.Equal(newestDecal, saved.vinylLayers.Single().rawId);

            Press(KeyCode.Y);
            Assert.Equal(LocalizationKeys.window_caption_remove_slot.Localized(), ((UIBaseDialogContext)top).title.value);
            Answer("Cancel");
            Assert.Equal(2, vinyls.GetPresetsList().Count);
            Press(KeyCode.Y);
            Answer("Yes");
            CarVilylsInfo.VinylPreset left = Assert.Single(vinyls.GetPresetsList());
            Assert.Equal(oldest, left.id);
            // the selection moves on to the one left, which goes on the car
            Assert.Equal(oldest, saved.vinylPresetId);
            Assert.NotEqual(newestDecal, saved.vinylLayers.Single().rawId);
        }

        [Fact]
        public void The_decal_pickers_DLC_category_stays_locked()
        {
            Vinyls(Garage());
            Press(KeyCode.Return);
            Press(KeyCode.X);
            for (int i = 0; i < 4; i++)
                Press(KeyCode.PageDown);
            Assert.Equal(LocalizationKeys.nav_hint_buy.Localized(), UnityEngine.Object.FindObjectsOfType<Binding.Components.ActionElementBinding>()
                .First(h => h.gameObject.activeInHierarchy && h.actionType == GameInput.ActionType.NavSelectBtnA).hint.value);
            Press(KeyCode.Return);
            Assert.Equal(LocalizationKeys.no_dlc_vinyl_apply.Localized(), ((UIBaseDialogContext)top).title.value);
            Assert.Equal(0, VinylSystemKernel.instance.editor.layersCount);
        }

        [Fact]
        public void A_layer_is_moved_rotated_scaled_flipped_mirrored_and_coloured_from_the_palette_and_recent_colours()
        {
            // after a while in the body kit (its brake lights blink) the garage car is still where the view put it
            Garage().GoToCustomize();
            Engine.RunSeconds(3f);
            Press(KeyCode.Escape);
            GarageCar3dViewContext view = UnityEngine.Object.FindObjectOfType<GarageCar3dViewContext>();
            Assert.True(Vector3.Distance(view.transform.position, view.GetRaceCar().transform.position) < 0.01f);

            Vinyls(Top<UIGarageContext>());
            Press(KeyCode.Return);
            AddDecal(0);
            UIVinylsEditingContext editing = Top<UIVinylsEditingContext>();
            VinylWrapEditor editor = VinylSystemKernel.instance.editor;
            VinylLayer layer = editor.editingLayer;
            Camera camera = Camera.main;
            Assert.Equal(new Vector2(0.7f, 0.7f), layer.scale);

            Vector2 start = editor.GetScreenSpacePositionOfEditingLayer(camera);
            Hold(KeyCode.RightArrow, 1f);
            Vector2 moved = editor.GetScreenSpacePositionOfEditingLayer(camera);
            Assert.True(moved.x > start.x + 50f, start + " -> " + moved);
            Quaternion rotation = layer.rotation;
            Hold(KeyCode.PageDown, 0.5f);
            Assert.True(Quaternion.Angle(rotation, layer.rotation) > 5f);
            Hold(KeyCode.Keypad8, 0.5f);
            Assert.True(layer.scale.x > 0.75f && layer.scale.x == layer.scale.y, "scale " + layer.scale);
            editing.NavDPadLeft();
            Assert.True(layer.isHorizontalFlip);
            editing.ToggleSymmetryLayer();
            Assert.True(layer.isSymmetry);

            // a palette colour, confirmed: it heads the recent colours
            Press(KeyCode.Home);
            Assert.IsType<UIVinylsEditingColorContext>(top);
            Press(KeyCode.DownArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Color palette = layer.colors[0];
            Assert.NotEqual(Color.white, palette);
            Press(KeyCode.Return);
            Assert.IsType<UIVinylsEditingContext>(top);

            // a recent colour (red, second now), then B gives the confirmed one back
            Press(KeyCode.Home);
            Press(KeyCode.RightArrow);
            Assert.Equal(palette, layer.colors[0]);
            Press(KeyCode.RightArrow);
            Assert.Equal(Color.red, layer.colors[0]);
            Press(KeyCode.Escape);
            Assert.Equal(palette, layer.colors[0]);

            Press(KeyCode.Escape);
            Press(KeyCode.Escape);
            Assert.IsType<UIVinylsContext>(top);
            VinylLayer savedLayer = saved.vinylLayers.Single();
            Assert.Equal(layer.position, savedLayer.position);
            Assert.Equal(layer.scale, savedLayer.scale);
            Assert.True(savedLayer.isHorizontalFlip && savedLayer.isSymmetry);
            Assert.Equal(palette, savedLayer.colors[0]);
        }

        [Fact]
        public void A_local_part_package_is_uploaded_to_the_workshop_from_the_body_kit()
        {
            // a wing package the player made for this car, not uploaded yet
            string package = Path.Combine(dataPath, CarPartExternalLoader.LocalFolderName, "spark_wing");
            Directory.CreateDirectory(package);
            File.WriteAllText(Path.Combine(package, CarPartExternalLoader.ManifestName),
                "<car><part carId=\"1\" type=\"wing\" group=\"workshop\" prefab=\"wing_home.prefab\"/></car>");
            File.WriteAllText(Path.Combine(package, "wing_home.prefab"), "wing");
            File.WriteAllText(Path.Combine(package, CarPartExternalLoader.PidFileName), "0");

            UIBodyCustomizationContext body = WingGroup(2);
            Assert.Equal(new[] { "", "street", "gt", "workshop" }, Categories(body, c => c.target));
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Assert.True(body.selectedPart.part.external);

            Assert.True(Engine.ClickGUIButton("Upload"));
            Assert.True(Engine.RunUntil(() => File.ReadAllText(Path.Combine(package, CarPartExternalLoader.PidFileName)) != "0", 500));
            ulong id = ulong.Parse(File.ReadAllText(Path.Combine(package, CarPartExternalLoader.PidFileName)));
            SteamWorkshopItem item = SteamStandIn.GetItem(id);
            Assert.Equal("spark_wing", item.title);
            Assert.Contains("Spark", item.tags);
            Assert.Equal(id, body.selectedPart.part.packetid);
            Assert.True(Customization.CarPartDatabase.externalDatabases[id].isLocal);

            // "Update <id>" waits out the cooldown after the upload, then sends the package again
            Assert.Equal("Update " + id + " (disabled)", Engine.guiButtons.Single());
            Assert.False(Engine.ClickGUIButton("Update " + id));
            Engine.RunSeconds(3f);
            Assert.True(Engine.ClickGUIButton("Update " + id));
            Assert.True(Engine.RunUntil(() => item.changeNotes.Contains("Update"), 500));
        }

        // The wing of a workshop item placed in the workshop's folder: its content and its record.
        private void PlaceWorkshopWing(ulong id, string prefab)
        {
            string folder = Path.Combine(dataPath, "steam_ugc", id.ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, CarPartExternalLoader.ManifestName),
                "<car><part carId=\"1\" type=\"wing\" group=\"placed\" prefab=\"" + prefab + "\" price=\"300\"/></car>");
            File.WriteAllText(Path.Combine(folder, prefab), "wing");
            File.WriteAllText(folder + ".json", "{ \"title\": \"" + prefab + "\", \"tags\": [\"Car\", \"Skin\", \"Spark\"] }");
            SteamStandIn.SubscribeItem(id);
        }

        [Fact]
        public void A_placed_workshop_item_is_listed_bought_and_mounted_and_is_the_same_part_after_a_restart()
        {
            PlaceWorkshopWing(3000000007ul, "blue.prefab");
            // a part whose file lies outside its item's folder is not offered
            PlaceWorkshopWing(3000000008ul, "../outside.prefab");
            UIBodyCustomizationContext body = WingGroup(2);
            Assert.Equal(new[] { "blue.prefab:True" }, Parts(body, p => Path.GetFileName(p.part.prefab) + ":" + p.locked));
            Press(KeyCode.DownArrow);
            Press(KeyCode.X);
            Answer("Buy");
            Press(KeyCode.Escape);
            int blue = saved.parts.Single();
            Assert.Equal(29700, prefs.money.coins);

            // another item subscribed since (imported before it at the next start): the car keeps the blue wing, paid for
            PlaceWorkshopWing(3000000009ul, "red.prefab");
            Press(KeyCode.Escape);
            Reboot();
            Assert.Equal(new[] { blue }, saved.parts);
            Assert.Equal("blue.prefab", Path.GetFileName(Customization.CarPartDatabase.GetPartById(blue).prefab));
            Assert.False(prefs.locks.GetCarPartLockState(1, blue));
        }

        [Fact]
        public void A_livery_of_two_layers_is_worn_by_the_garage_car_after_a_restart_and_by_the_race_car()
        {
            Vinyls(Garage());
            Press(KeyCode.Return);
            AddDecal(0);
            AddDecal(3);
            for (int i = 0; i < 5; i++)
                Press(KeyCode.Escape);
            Assert.IsType<UIMainMenuContext>(top);
            int[] livery = saved.vinylLayers.Select(l => l.rawId).ToArray();
            Assert.Equal(2, livery.Length);

            Reboot();
            RaceCar garageCar = UnityEngine.Object.FindObjectOfType<GarageCar3dViewContext>().GetRaceCar();
            Assert.Equal(livery, VinylSystemKernel.instance.GetLivery(garageCar.carModel).Select(l => l.rawId));
            States.State<LoadRaceState>().LoadLocalRace();
            Assert.True(Engine.RunUntil(() => States.mainCurrent is BaseRaceModeState, 300), "the race did not load");
            Assert.Equal(livery, VinylSystemKernel.instance.GetLivery(((BaseRaceModeState)States.mainCurrent).userCar.carModel).Select(l => l.rawId));
        }

        [Fact]
        public void Glass_panels_share_one_glass_material_per_base_until_the_last_goes_and_shader_records_keep_their_values()
        {
            Material baseMaterial = new Material(Shader.Find("UI/Default"));
            var panels = new UnityEngine.UI.Image[2];
            for (int i = 0; i < panels.Length; i++)
            {
                GameObject go = new GameObject("Glass" + i, typeof(RectTransform));
                panels[i] = go.AddComponent<UnityEngine.UI.Image>();
                panels[i].material = baseMaterial;
                go.AddComponent<RenderCore.UI.GlassEffect>();
                panels[i].SetMaterialDirty();
            }
            Material glass = panels[0].materialForRendering;
            Assert.NotSame(baseMaterial, glass);
            Assert.Same(glass, panels[1].materialForRendering);
            Assert.True(glass.IsKeywordEnabled("UI_MAT_GLASS"));
            Assert.False(baseMaterial.IsKeywordEnabled("UI_MAT_GLASS"));
            panels[0].GetComponent<RenderCore.UI.GlassEffect>().enabled = false;
            Assert.True(RenderCore.UI.GlassEffect.isUsed);
            Assert.True(glass != null);
            panels[1].GetComponent<RenderCore.UI.GlassEffect>().enabled = false;
            Assert.False(RenderCore.UI.GlassEffect.isUsed);
            Assert.True(glass == null);

            // a material's colour as an XML record (colour as text), and through the inspector's universal record
            baseMaterial.SetColor("_Color", new Color32(10, 200, 30, 255));
            ShaderParameter color = ShaderParameter.CreateFromMaterial<ShaderParameterColor>(baseMaterial, "_Color");
            var xml = new System.Xml.Serialization.XmlSerializer(typeof(ShaderParameter));
            var text = new StringWriter();
            xml.Serialize(text, color);
            var read = (ShaderParameterColor)xml.Deserialize(new StringReader(text.ToString()));
            Assert.Equal("_Color", read.name);
            Assert.Equal(new Color32(10, 200, 30, 255), read.value);
            var universal = new UniversalShaderParameter();
            universal.InitFrom(read);
            Assert.Equal(new Color32(10, 200, 30, 255), ((ShaderParameterColor)universal.GetTypedShaderParameter()).value);
            Assert.Null(ShaderParameter.CreateFromMaterial<UniversalShaderParameter>(baseMaterial, "_Color"));
        }
    }
}
