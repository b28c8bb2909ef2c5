using System.Linq;
using DI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The setups of the player's car 1 (Spark: Stock 11, Turbo 12, Racing 13, Drift 14, Ultimate 15) and the
    // dyno of its Turbo setup.
    public class DynoTests : GameScene
    {
        private const int Stock = 11;
        private const int Turbo = 12;

        // A level 5 player in the garage; with `turbo` the Turbo setup is owned and on the car.
        private UIGarageContext Garage(bool turbo)
        {
            Boot();
            prefs.playerProfile.exp = 700;
            if (turbo)
            {
                prefs.locks.RecordUnlock(TransactionManager.UnlockType.Profile, Turbo);
                prefs.carSettings.SetProfilePerCar(1, Turbo);
            }
            Top<UIMainMenuContext>().GoToGarage(false);
            Engine.RunFrames(10);
            return Top<UIGarageContext>();
        }

        private static float Power(RaceCar car)
        {
            car.carX.CalcMaxPowerMaxTorque(out float power, out float powerRpm, out float torque, out float torqueRpm);
            return power;
        }

        // The dyno's parameter rows of the shown category: the top (separated) line, then the bottom line.
        private static DynoParamsItemView[] Rows(UIDynostandContext dyno)
        {
            return dyno.GetComponentsInChildren<DynoParamsList>().SelectMany(l => l.GetComponentsInChildren<DynoParamsItemView>())
                .Where(r => r.item != null && r.item.controller != null).ToArray();
        }

        private static UIDynostandContext EngineCategory()
        {
            UIDynostandContext dyno = Top<UIDynostandContext>();
            Assert.Equal("Wheels", dyno.categoryFilterTitle.value);
            Object.FindObjectOfType<UITopPanelContext>().OnSwitchNextPage();
            Engine.RunFrames(5);
            Assert.Equal("Engine", dyno.categoryFilterTitle.value);
            return dyno;
        }

        [Fact]
        public void Setups_list_the_five_with_specs_select_an_owned_one_buy_a_locked_one_or_wait_for_its_level()
        {
            UIGarageContext garage = Garage(turbo: false);
            garage.GoToDyno();
            Engine.RunFrames(5);
            Assert.IsType<UIGarageContext>(top);
            Assert.Equal(LocalizationKeys.garage_hint_profile_dyno_stock.Localized(), GUICommonGodVoice.lastText);

            garage.GoToSetup();
            Engine.RunFrames(10);
            UISetupsContext setups = Top<UISetupsContext>();
            UISetupsItem[] items = setups.GetComponentsInChildren<UISetupsItem>();
            Assert.Equal(new[] { "Stock", "Turbo", "Racing", "Drift", "Ultimate" }, items.Select(i => i.title.value));
            Assert.Equal(new[] { "current", "5 000", "10 000", "level 6", "level 10" }, items.Select(i =>
                i.isCurrent.value ? "current" : i.lockedByLevel.value ? "level " + i.requiredLevel.value : i.locked.value ? i.text.value : "owned"));
            CarSpecsTableContext specs = setups.GetComponentInChildren<CarSpecsTableContext>();
            Assert.Equal("Stock", specs.carProfile.value);
            string stockPower = specs.maxPower.value;
            Assert.EndsWith("rpm)", stockPower);

            // Turbo: previewed on the car with its specs, then bought
            Press(KeyCode.RightArrow);
            Assert.Equal("Turbo", specs.carProfile.value);
            Assert.NotEqual(stockPower, specs.maxPower.value);
            Assert.Equal(Turbo, Object.FindObjectOfType<GarageCar3dViewContext>().shownProfileId);
            Press(KeyCode.Return);
            Assert.StartsWith("Buy Turbo for 5 000?", ((UIBaseDialogContext)top).title.value);
            Answer("Buy");
            Assert.Equal(25000, prefs.money.coins);
            Assert.Equal(Turbo, prefs.carSettings.GetProfileIdForCar(1));
            Assert.True(items[1].isCurrent.value);

            // the owned Stock again
            Press(KeyCode.LeftArrow);
            Press(KeyCode.Return);
            Assert.Equal(Stock, prefs.carSettings.GetProfileIdForCar(1));

            // Drift waits for level 6 (A offers nothing, the tile's click tells why); Racing costs more than is left
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Assert.IsType<UISetupsContext>(top);
            setups.SubmitInput();
            Engine.RunFrames(5);
            Assert.Equal(LocalizationKeys.locked_level_message_track.LocalizedFormat(6), ((UIBaseDialogContext)top).title.value);
            Answer(((UIBaseDialogContext)top).buttons[0].text.value);
            prefs.money.coins = 3000;
            Press(KeyCode.LeftArrow);
            Press(KeyCode.Return);
            Assert.Equal(LocalizationKeys.not_enough_money.Localized(), ((UIBaseDialogContext)top).title.value);
            Assert.Equal(3000, prefs.money.coins);
            Assert.True(prefs.locks.GetProfileLockState(13));
            Assert.True(prefs.locks.GetProfileLockState(14));
            Assert.Equal(Stock, prefs.carSettings.GetProfileIdForCar(1));
        }

        [Fact]
        public void Dyno_values_change_by_held_trigger_slider_and_typed_number_the_readouts_follow_and_the_setup_is_saved()
        {
            Garage(turbo: true).GoToDyno();
            Engine.RunFrames(10);
            UIDynostandContext dyno = Top<UIDynostandContext>();
            Assert.Equal("Front rim size", dyno.titleParameter.value);
            Assert.Equal("Diameter of the front rims.", dyno.descriptionParameter.value);
            Assert.Equal(new[] { "Front rim size 17 in", "Rear rim size 17 in", "Front tyres 1 ", "Rear tyres 1 " },
                Rows(dyno).Select(r => r.title.value + " " + r.outputValue.value + " " + r.units.value));

            EngineCategory();
            DynoParamsItemView boost = Rows(dyno)[0];
            Assert.Equal("Turbo boost 0.60 bar", boost.title.value + " " + boost.outputValue.value + " " + boost.units.value);
            string hp = dyno.engineHp.value;
            Assert.Equal(Mathf.RoundToInt(Power(dyno.userCar)) + " hp", hp);

            // held R2 raises the boost; the car and the readouts follow
            Hold(KeyCode.Equals, 1f);
            float phase = dyno.profileInfoPreview.controllers["turbo_boost"];
            Assert.True(phase > 0.6f, "boost phase " + phase);
            Assert.NotEqual("0.60", boost.outputValue.value);
            Assert.Equal(Mathf.RoundToInt(Power(dyno.userCar)) + " hp", dyno.engineHp.value);
            Assert.True(int.Parse(dyno.engineHp.value.Split(' ')[0]) > int.Parse(hp.Split(' ')[0]), hp + " -> " + dyno.engineHp.value);

            // the slider to its end
            boost.sliderValue.value = 1f;
            Assert.Equal("1.20", boost.outputValue.value);
            Assert.Equal(1f, dyno.profileInfoPreview.controllers["turbo_boost"]);

            // a typed rev limit (double click on the row)
            DynoParamsItemView limiter = Rows(dyno)[1];
            Button button = limiter.GetComponentInChildren<Button>();
            button.onClick.Invoke();
            button.onClick.Invoke();
            Engine.RunFrames(2);
            UIInputDialogContext input = Assert.IsType<UIInputDialogContext>(top);
            Assert.Equal(LocalizationKeys.dyno_input_value_text.LocalizedFormat("Rev limiter", "rpm"), input.title.value);
            input.text = "8000";
            Answer("OK");
            Assert.Equal("8000", limiter.outputValue.value);
            Assert.Equal(0.5f, dyno.profileInfoPreview.controllers["rev_limiter"], 3);
            Assert.Equal(8000f, dyno.userCar.carX.engineRevLimiter, 0);
            float tunedPower = Power(dyno.userCar);

            // leaving asks; yes saves the setup's tuning, which the car then gets
            Press(KeyCode.Escape);
            Assert.Equal(LocalizationKeys.car_profile_window_save_changes_text.Localized(), ((UIBaseDialogContext)top).title.value);
            Answer("Yes");
            Assert.IsType<UIGarageContext>(top);
            ProfilesInfo.Profile saved = prefs.carSettings.GetProfileInfo(Turbo);
            Assert.Equal(new[] { "rev_limiter", "turbo_boost" }, saved.controllers.Keys.OrderBy(k => k));
            Assert.Equal(1.2f, saved.values["turbo_boost"], 3);
            Assert.Equal(8000f, saved.values["rev_limiter"], 0);
            RaceCar rebuilt = DependencyInjector.Resolve<PlayerCarFactory>().CreateRaceCar(1, Turbo, null);
            Assert.Equal(tunedPower, Power(rebuilt), 1);
        }

        [Fact]
        public void Dyno_reset_one_gives_the_saved_value_back_and_reset_all_the_defaults()
        {
            Garage(turbo: true);
            ProfilesInfo.Profile tuned = new ProfilesInfo.Profile(Turbo);
            tuned.controllers["turbo_boost"] = 1f;
            tuned.controllers["rev_limiter"] = 0.5f;
            prefs.carSettings.SetProfileInfo(Turbo, tuned);
            Top<UIGarageContext>().GoToDyno();
            Engine.RunFrames(10);
            UIDynostandContext dyno = EngineCategory();
            DynoParamsItemView boost = Rows(dyno)[0];
            Assert.Equal("1.20", boost.outputValue.value);
            string tunedHp = dyno.engineHp.value;

            Hold(KeyCode.Minus, 1f);
            Assert.True(dyno.profileInfoPreview.controllers["turbo_boost"] < 0.9f);
            Press(KeyCode.X);
            Answer("OK");
            Assert.Equal(1f, dyno.profileInfoPreview.controllers["turbo_boost"]);
            Assert.Equal("1.20", boost.outputValue.value);
            Assert.Equal(tunedHp, dyno.engineHp.value);

            Press(KeyCode.Home);
            Answer("OK");
            Assert.Equal("0.60", boost.outputValue.value);
            Assert.Equal("7600", Rows(dyno)[1].outputValue.value);
            Assert.NotEqual(tunedHp, dyno.engineHp.value);

            // back at the defaults, leaving saves the setup without tuning
            Press(KeyCode.Escape);
            Answer("Yes");
            Assert.Empty(prefs.carSettings.GetProfileInfo(Turbo).controllers);
        }

        [Fact]
        public void The_test_drive_rides_with_the_preview_and_returns_to_the_dyno()
        {
            Garage(turbo: true).GoToDyno();
            Engine.RunFrames(10);
            UIDynostandContext dyno = EngineCategory();
            Hold(KeyCode.Equals, 1f);
            float phase = dyno.profileInfoPreview.controllers["turbo_boost"];
            float previewPower = Power(dyno.userCar);

            Press(KeyCode.Y);
            Assert.True(Engine.RunUntil(() => States.current is DynoRaceModeState, 3000));
            Press(KeyCode.Backspace);   // the loading screen's continue
            DynoRaceModeState ride = (DynoRaceModeState)States.current;
            Assert.Equal(RaceMode.Dyno, ride.raceMode);
            Assert.NotSame(dyno.userCar, ride.userCar);
            Assert.Equal(previewPower, Power(ride.userCar), 1);
            Assert.Empty(prefs.carSettings.GetProfileInfo(Turbo).controllers);

            Press(KeyCode.P);
            Top<UIInGameMenuContext>().OnEndRaceClick();
            Assert.True(Engine.RunUntil(() => States.current is DynoMenuState, 300));
            Engine.RunFrames(10);
            UIDynostandContext back = Top<UIDynostandContext>();
            Assert.Equal(phase, back.profileInfoPreview.controllers["turbo_boost"]);
            Assert.Equal(previewPower, Power(back.userCar), 1);

            Press(KeyCode.Escape);
            Answer("Yes");
            Assert.True(Engine.RunUntil(() => States.current is GarageGUIState, 300));
            Assert.Equal(phase, prefs.carSettings.GetProfileInfo(Turbo).controllers["turbo_boost"]);
        }
    }
}
