using System;
using System.Linq;
using DI;
using UnityEngine;
using Xunit;
using PointerButton = UnityEngine.EventSystems.PointerEventData.InputButton;

namespace Game.Tests
{
    // The context framework through the game's own screens: pages stacked and brought back, Escape, dialogs and their
    // buttons, the modal wait/info/lock screens, the input dialog, list rows and the keyboard navigation of a panel.
    public class BindingTests : GameScene
    {
        private static PrefsModels.GlobalModel globals
        {
            get { return DependencyInjector.Resolve<GamePrefs>().globals; }
        }

        // The sound settings page, as the settings panel's Sounds button opens it: music 60, effects 80.
        private static UIGeneralSettingsContext OpenSoundSettings()
        {
            UIGeneralSettingsContext.ShowSettings(owner, ETypeSettings.Sounds);
            Engine.RunFrames(2);
            return Top<UIGeneralSettingsContext>();
        }

        private static string Selected(UIBaseDialogContext dialog)
        {
            return string.Join("|", dialog.buttons.Where(b => b.selected.value).Select(b => b.text.value));
        }

        [Fact]
        public void Pages_stack_over_the_menu_come_back_in_order_and_escape_closes_them_one_at_a_time()
        {
            Boot();
            UIMainMenuContext menu = Top<UIMainMenuContext>();
            Assert.True(owner.IsEndContext());

            // a page that handles Escape itself (OnEscape) replaces the menu and its panels, then gives them back
            menu.GoToLeaderboard();
            Assert.IsType<UIRatingTableContext>(top);
            Assert.False(menu.isActive);
            Assert.False(owner.IsEndContext());
            Press(KeyCode.Escape);
            Assert.Same(menu, top);
            Assert.True(owner.IsActive<UITopPanelContext>() && owner.IsActive<UIBottomPanelContext>());

            // the settings page (as the pause menu opens it): its panel buttons are walked with the arrows and
            // submitted with Return; the page it opens hides it and gives it back, selection kept
            UISettingsContext.Show(owner);
            Engine.RunFrames(2);
            UISettingsButtonsPanelContext panel = Top<UISettingsContext>().GetComponentInChildren<UISettingsButtonsPanelContext>();
            Assert.Equal("Game", panel.selectedItem.name);
            Press(KeyCode.UpArrow);
            Assert.Equal("Game", panel.selectedItem.name);
            Press(KeyCode.DownArrow);
            Assert.Equal("Sounds", panel.selectedItem.name);
            Press(KeyCode.Return);
            Assert.Equal("Sounds", Top<UIGeneralSettingsContext>().categoryTitle.value);
            Assert.False(owner.IsActive<UISettingsContext>());

            Press(KeyCode.Escape);
            Assert.IsType<UISettingsContext>(top);
            Assert.Equal("Sounds", panel.selectedItem.name);
            Assert.Equal("Settings", owner.Get<UITopPanelContext>().title.value);
            Press(KeyCode.Escape);
            Assert.Same(menu, top);
            Assert.True(owner.IsEndContext());

            // on the menu Escape asks before quitting: one question, its first button (Cancel) selected
            Press(KeyCode.Escape, 25);
            UIBaseDialogContext question = Top<UIBaseDialogContext>();
            Assert.Equal(LocalizationKeys.exit_question.Localized(), question.title.value);
            Assert.Equal(LocalizationKeys.Cancel.Localized(), Selected(question));
            Press(KeyCode.Return);
            Assert.Same(menu, top);
            Assert.False(Engine.quitRequested);
        }

        [Fact]
        public void A_dialog_takes_left_right_select_and_cancel_and_the_screen_under_it_gets_none_of_them()
        {
            Boot();
            UIGeneralSettingsContext sounds = OpenSoundSettings();
            float music = globals.musicVolume;
            string ran = "";
            UIBaseDialogContext dialog = UIMessageBox.ShowDialog("Pick one", () => ran += "cancel;",
                new DialogButtonData { text = "one", action = () => ran += "one;" },
                new DialogButtonData { text = "two", action = () => ran += "two;" },
                new DialogButtonData { text = "three", action = () => ran += "three;" });
            Engine.RunFrames(1);
            Assert.Equal("one", Selected(dialog));

            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Assert.Equal("three", Selected(dialog));
            Press(KeyCode.LeftArrow);
            Assert.Equal("two", Selected(dialog));
            Assert.Equal(music, globals.musicVolume);

            Press(KeyCode.Return);
            Assert.Equal("two;", ran);
            Assert.False(dialog.isActive);
            Assert.Same(sounds, top);
            Press(KeyCode.RightArrow);
            Assert.Equal(music + 0.01f, globals.musicVolume, 3);

            // B cancels the question only: the page's own B hint (Exit) stays under it
            UIMessageBox.ShowQuestion("Sure?", () => ran += "no;", "No", () => ran += "yes;", "Yes");
            Press(KeyCode.Backspace);
            Assert.Equal("two;no;", ran);
            Assert.Same(sounds, top);
        }

        [Fact]
        public void Wait_and_info_dialogs_keep_the_keys_from_the_screen_under_them()
        {
            Boot();
            UIGeneralSettingsContext sounds = OpenSoundSettings();
            float music = globals.musicVolume;

            UIWaitDialogContext.Show(owner, null, "Saving");
            UIWaitDialogContext wait = Top<UIWaitDialogContext>();
            Assert.Equal(LocalizationKeys.please_wait.Localized(), wait.title.value);
            Assert.Equal("Saving", wait.text.value);
            foreach (KeyCode key in new[] { KeyCode.Escape, KeyCode.Backspace, KeyCode.Return, KeyCode.RightArrow })
                Press(key);
            Assert.True(UIWaitDialogContext.IsShow(owner));
            Assert.Same(wait, top);
            Assert.True(sounds.isActive);
            Assert.Equal(music, globals.musicVolume);
            UIWaitDialogContext.Close(owner);
            Assert.Same(sounds, top);

            // the news dialog shows once per game version; it turns the panel navigation off while shown
            UIInfoDialogContext.Show(owner);
            Assert.IsType<UIInfoDialogContext>(top);
            Assert.False(NavigationInputModule.instance.enabled);
            Press(KeyCode.Backspace);
            Assert.Same(sounds, top);
            Assert.True(NavigationInputModule.instance.enabled);
            Assert.Equal(GameVersion.version, globals.newsInfoVersion);
            UIInfoDialogContext.Show(owner);
            Assert.Same(sounds, top);
        }

        [Fact]
        public void Input_lock_holds_every_key_until_unlocked_or_for_twenty_seconds_at_most()
        {
            Boot();
            UIGeneralSettingsContext sounds = OpenSoundSettings();
            float music = globals.musicVolume;

            UILockInputContext.SetLock(owner);
            Assert.True(GameInput.InputManager.IsInputLocked());
            Press(KeyCode.RightArrow);
            Press(KeyCode.Escape);
            Assert.IsType<UILockInputContext>(top);
            Assert.Equal(music, globals.musicVolume);
            UILockInputContext.DisableLock();
            Assert.False(GameInput.InputManager.IsInputLocked());
            Press(KeyCode.RightArrow);
            Assert.Equal(music + 0.01f, globals.musicVolume, 3);

            // an answer that never comes: the lock lets go by itself and says so
            UILockInputContext.SetLock(owner);
            Engine.RunSeconds(19.5f);
            Assert.True(GameInput.InputManager.IsInputLocked());
            Engine.RunSeconds(1f);
            Assert.False(GameInput.InputManager.IsInputLocked());
            Assert.Same(sounds, top);
            Assert.Equal(LocalizationKeys.unknown_error.Localized(), GUICommonGodVoice.lastTexts.Last());
        }

        [Fact]
        public void The_input_dialog_hands_the_typed_text_to_its_ok_action()
        {
            Boot();
            string name = null;
            bool cancelled = false;
            UIInputDialogContext dialog = UIMessageBox.ShowInputDialog("Room name", "Player's room", "name", () => cancelled = true, "Cancel",
                text => name = text, "OK");
            Engine.RunFrames(1);
            Assert.True(dialog.input.isFocused);

            // the field comes focused with its text selected: typing replaces it
            Engine.TypeText("Night drift");
            Engine.RunFrames(1);
            Assert.Equal("Night drift", dialog.text);
            Press(KeyCode.RightArrow);
            Assert.Equal("OK", Selected(dialog));
            Press(KeyCode.Return);
            Assert.Equal("Night drift", name);
            Assert.False(cancelled);
            Assert.IsType<UIMainMenuContext>(top);
        }

        [Fact]
        public void Settings_rows_step_switch_toggle_and_track_values_and_the_page_saves_them()
        {
            Boot();
            UIGeneralSettingsContext.ShowSettings(owner, ETypeSettings.Game);
            Engine.RunFrames(2);
            SettingsGameList list = Top<UIGeneralSettingsContext>().gameSettingsList;
            BaseSettingsItemController[] rows = list.GetComponentsInChildren<BaseSettingsItemController>();
            BaseSettingsItemController camera = rows.Single(r => r.title.value == LocalizationKeys.settings_game_camera_dynamic.Localized());
            BaseSettingsItemController speed = rows.Single(r => r.title.value == LocalizationKeys.settings_game_speed_unit.Localized());
            Assert.Equal(0, list.selectedIndex);

            // a click selects the row; its arrows step the value and show what is left to step to
            camera.OnClick();
            Assert.Equal(camera.index, list.selectedIndex);
            Assert.True(camera.selected.value && !rows[0].selected.value);
            Assert.Equal(LocalizationKeys.control_on.Localized(), camera.valueTitle.value);
            Assert.True(camera.canPrev.value && !camera.canNext.value);
            camera.OnClickPrev();
            Assert.Equal(LocalizationKeys.control_off.Localized(), camera.valueTitle.value);
            Assert.True(camera.canNext.value && !camera.canPrev.value);

            Assert.Equal(LocalizationKeys.settings_game_speed_unit_kmh.Localized(), speed.valueTitle.value);
            speed.OnClickNext();
            Assert.Equal(LocalizationKeys.settings_game_speed_unit_kmh.Localized(), speed.valueTitle.value);
            speed.OnClickPrev();
            Assert.Equal(LocalizationKeys.settings_game_speed_unit_mph.Localized(), speed.valueTitle.value);
            Assert.True(speed.canNext.value && !speed.canPrev.value);
            Press(KeyCode.Escape);
            Assert.False(globals.camDynamic);
            Assert.False(globals.speedKmh);

            // track rows (slider mode): the arrows of the keyboard step the selected row by its step
            UIGeneralSettingsContext sounds = OpenSoundSettings();
            rows = sounds.gameSettingsList.GetComponentsInChildren<BaseSettingsItemController>();
            Assert.Equal(new[] { 1, 1 }, rows.Select(r => r.mode.value));
            float music = globals.musicVolume + 0.01f, effects = globals.soundFXVolume - 0.01f;
            Press(KeyCode.RightArrow);
            Press(KeyCode.DownArrow);
            Press(KeyCode.LeftArrow);
            Assert.Equal(new[] { (music * 100f).ToString("F0"), (effects * 100f).ToString("F0") }, rows.Select(r => r.valueTitle.value));
            Assert.True(rows[1].selected.value && !rows[0].selected.value);
            Assert.Equal(effects, rows[1].slider.value, 3);
            Assert.Equal(music, globals.musicVolume, 3);
            Assert.Equal(effects, globals.soundFXVolume, 3);
        }

        [Fact]
        public void The_axis_list_shows_live_axis_values_and_hands_back_the_axis_chosen_by_keys_or_click()
        {
            Boot();
            Rewired.Joystick pad = Rewired.ReInput.controllers.ConnectJoystick("Pad", Rewired.JoystickKind.Gamepad);
            Engine.RunFrames(2);
            UIMainMenuContext menu = Top<UIMainMenuContext>();
            AxisListItem chosen = null;
            int closed = 0;
            UISelectAxisContext.Show(owner, axis => { chosen = axis; closed++; });
            Engine.RunFrames(2);
            UISelectAxisContext select = Top<UISelectAxisContext>();
            Assert.False(menu.isActive);
            AxisItemController[] rows = select.list.GetComponentsInChildren<AxisItemController>();
            Assert.Equal(select.list.GetCount(), rows.Length);
            Assert.Equal(new[] { "1", "2" }, rows.Take(2).Select(r => r.number.value));

            AxisItemController stickY = rows.Single(r => r.title.value == "Left Stick Y");
            pad.SetAxis("Left Stick Y", 0.5f);
            Engine.RunFrames(2);
            Assert.Equal(500, stickY.currentAxis.value);

            Press(KeyCode.DownArrow);
            Press(KeyCode.DownArrow);
            Assert.True(rows[1].selected.value);
            Press(KeyCode.Return);
            Assert.Same(rows[1].item, chosen);
            Assert.Equal(1, closed);
            Assert.Same(menu, top);

            UISelectAxisContext.Show(owner, axis => { chosen = axis; closed++; });
            Engine.RunFrames(2);
            rows = Top<UISelectAxisContext>().list.GetComponentsInChildren<AxisItemController>();
            AxisItemController trigger = rows.Single(r => r.title.value == "Right Trigger");
            trigger.OnClick();
            Assert.Equal("Right Trigger", chosen.title);
            Assert.Same(pad, chosen.device);
            Assert.Equal(2, closed);
            Assert.Same(menu, top);
        }

        [Fact]
        public void A_list_row_acts_on_a_double_click_only_two_clicks_on_it_within_a_third_of_a_second()
        {
            Boot();
            Top<UIMainMenuContext>().OnSwitchToSettings();
            Engine.RunFrames(5);
            for (int i = 0; i < 3; i++)
                Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Press(KeyCode.Return);
            UIInputBindsSettingsContext binds = Top<UIInputBindsSettingsContext>();
            SettingsInputList list = (SettingsInputList)PrefabRecipes.GetField(binds, "m_list");
            InputSettingsItemController[] rows = list.GetComponentsInChildren<InputSettingsItemController>();

            rows[2].OnClick();
            Assert.Equal(2, list.selectedIndex);
            Assert.True(rows[2].selected.value && !rows[0].selected.value);
            Engine.RunSeconds(0.4f);
            rows[2].OnClick();
            rows[3].OnClick();
            Assert.Equal(3, list.selectedIndex);
            Engine.RunFrames(5);
            Assert.Same(binds, top);

            // the second click on the same row soon enough: the row's double-click action (wait for a key to bind)
            Engine.RunSeconds(0.2f);
            rows[3].OnClick();
            Engine.RunFrames(5);
            Assert.IsType<UIPollingInputDialogContext>(top);
            Press(KeyCode.Escape);
            Assert.Same(binds, top);
            Assert.Equal(3, list.selectedIndex);
        }

        [Fact]
        public void A_slider_changer_steps_on_a_tap_slides_while_held_and_stops_under_a_dialog()
        {
            Boot();
            GameObject row = new GameObject("DynoRow", typeof(RectTransform));
            UnityEngine.UI.Slider slider = new GameObject("Slider", typeof(RectTransform)).AddComponent<UnityEngine.UI.Slider>();
            slider.transform.SetParent(row.transform, false);
            UISliderChangerContext changer = row.AddComponent<UISliderChangerContext>();
            changer.StartListenKeys(GameInput.ActionType.NavAdditionalPrevBtnL2, GameInput.ActionType.NavAdditionalNextBtnR2);
            slider.normalizedValue = 0.5f;

            // a tap (R2 = Equals) moves by at least one step; L2 (Minus) back
            Press(KeyCode.Equals, 5);
            float tapped = slider.normalizedValue;
            Assert.InRange(tapped, 0.5f + UISmoothSlideTrait.defaultStep, 0.52f);
            Press(KeyCode.Minus, 5);
            Assert.InRange(slider.normalizedValue, 0.499f, tapped - UISmoothSlideTrait.defaultStep + 0.001f);

            // held, it slides faster and faster up to the end and stays there
            float start = slider.normalizedValue;
            Engine.SetKey(KeyCode.Equals, true);
            Engine.RunSeconds(0.5f);
            float half = slider.normalizedValue - start;
            Engine.RunSeconds(0.5f);
            Assert.True(slider.normalizedValue - start - half > half, "the slide does not speed up");
            Engine.RunSeconds(2f);
            Assert.Equal(1f, slider.normalizedValue);
            Engine.SetKey(KeyCode.Equals, false);
            Engine.RunFrames(2);

            UIMessageBox.ShowQuestion("Sure?", null, "No", null, "Yes");
            Engine.SetKey(KeyCode.Minus, true);
            Engine.RunSeconds(0.5f);
            Engine.SetKey(KeyCode.Minus, false);
            Engine.RunFrames(2);
            Assert.Equal(1f, slider.normalizedValue);
        }

        // The click widgets are wired in prefabs (device rows, chat window, ignore list): built here as a prefab holds them.
        [Fact]
        public void Click_widgets_tell_double_clicks_guard_against_miss_clicks_route_pointer_buttons_and_resize()
        {
            GameObject row = new GameObject("Row", typeof(RectTransform));
            ButtonDoubleClicker clicker = row.AddComponent<ButtonDoubleClicker>();
            int doubles = 0;
            clicker.doubleClick.AddListener(() => doubles++);
            UnityEngine.UI.Button button = row.GetComponent<UnityEngine.UI.Button>();
            Engine.RunFrames(1);
            button.onClick.Invoke();
            Engine.RunFrames(5);
            button.onClick.Invoke();
            Assert.Equal(1, doubles);
            button.onClick.Invoke();
            Engine.RunFrames(15);
            button.onClick.Invoke();
            Assert.Equal(1, doubles);
            Engine.RunFrames(5);
            button.onClick.Invoke();
            Assert.Equal(2, doubles);

            // a group of rows under a MissController: only a click on the current row counts, a click on another
            // row makes that one current; a row that hides gives the group a new default
            GameObject devices = new GameObject("Devices", typeof(RectTransform));
            devices.AddComponent<MissController>();
            string opened = "";
            ButtonMissClick keyboard = MissClickRow(devices, "keyboard", () => opened += "keyboard;");
            ButtonMissClick pad = MissClickRow(devices, "pad", () => opened += "pad;");
            Engine.RunFrames(1);
            keyboard.btnSource.onClick.Invoke();
            pad.btnSource.onClick.Invoke();
            Assert.Equal("keyboard;", opened);
            pad.btnSource.onClick.Invoke();
            Assert.Equal("keyboard;pad;", opened);
            pad.gameObject.SetActive(false);
            keyboard.gameObject.SetActive(false);
            keyboard.gameObject.SetActive(true);
            keyboard.btnSource.onClick.Invoke();
            Assert.Equal("keyboard;pad;keyboard;", opened);

            // pointer buttons each reach their own event
            ClickableObject nick = new GameObject("Nick", typeof(RectTransform)).AddComponent<ClickableObject>();
            string clicks = "";
            nick.LeftClick.AddListener(() => clicks += "L");
            nick.RightClick.AddListener(() => clicks += "R");
            nick.MiddleClick.AddListener(() => clicks += "M");
            foreach (var pointer in new[] { PointerButton.Right, PointerButton.Left, PointerButton.Middle })
                nick.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null) { button = pointer });
            Assert.Equal("RLM", clicks);

            // dragging the corner handle resizes its panel (right and down grow it), never below zero
            RectTransform window = new GameObject("ChatWindow", typeof(RectTransform)).GetComponent<RectTransform>();
            window.sizeDelta = new Vector2(400f, 300f);
            GameObject handle = new GameObject("Corner", typeof(RectTransform));
            handle.transform.SetParent(window, false);
            ResizePanel resize = handle.AddComponent<ResizePanel>();
            int resized = 0;
            resize.onResize.AddListener(() => resized++);
            resize.OnPointerDown(Pointer(100f, 100f));
            resize.OnDrag(Pointer(150f, 80f));
            Assert.Equal(new Vector2(450f, 320f), window.sizeDelta);
            resize.OnDrag(Pointer(-400f, 500f));
            Assert.Equal(Vector2.zero, window.sizeDelta);
            Assert.Equal(2, resized);

            UnityEngine.UI.Text label = new GameObject("Label", typeof(RectTransform)).AddComponent<UnityEngine.UI.Text>();
            label.gameObject.AddComponent<TextFontStyleChanger>().SetFontStyle((int)FontStyle.Bold);
            Assert.Equal(FontStyle.Bold, label.fontStyle);
        }

        private static ButtonMissClick MissClickRow(GameObject list, string name, UnityEngine.Events.UnityAction open)
        {
            GameObject row = new GameObject(name, typeof(RectTransform));
            row.transform.SetParent(list.transform, false);
            ButtonMissClick guard = row.AddComponent<ButtonMissClick>();
            guard.missClick.AddListener(open);
            return guard;
        }

        private static UnityEngine.EventSystems.PointerEventData Pointer(float x, float y)
        {
            return new UnityEngine.EventSystems.PointerEventData(null) { position = new Vector2(x, y) };
        }

        // List element data in a bound list: a click selects the element alone and is reported; removed elements are released.
        [Fact]
        public void A_bound_list_keeps_one_selection_reports_clicks_sorts_and_releases_removed_elements()
        {
            Binding.ListProperty colors = new Binding.ListProperty();
            VinylColorListElementData red = new VinylColorListElementData(Color.red) { sort = 2 };
            VinylColorListElementData green = new VinylColorListElementData(Color.green) { sort = 0 };
            VinylColorListElementData blue = new VinylColorListElementData(Color.blue) { sort = 1 };
            colors.Add(red);
            colors.Add(green);
            colors.Add(blue);
            string events = "";
            colors.OnClick += d => events += "click " + colors.IndexOf(d) + ";";
            colors.OnSelectionChanged += d => events += (d.selected ? "+" : "-") + colors.IndexOf(d) + ";";

            green.Click();
            Assert.Equal("click 1;+1;", events);
            blue.Click();
            Assert.Equal("click 1;+1;click 2;-1;+2;", events);
            Assert.Same(blue, colors.GetSelected());
            colors.Selection(7);
            Assert.Equal(2, colors.GetSelectedIndex());
            colors.Selection(0);
            Assert.Equal(new[] { true, false, false }, colors.value.Select(d => d.selected));

            colors.Sort();
            Assert.Equal(new Color[] { Color.green, Color.blue, Color.red }, colors.value.Select(d => ((VinylColorListElementData)d).color));
            Assert.Equal(2, colors.GetSelectedIndex());

            colors.multiSelection = true;
            green.Click();
            Assert.Equal(2, colors.value.Count(d => d.selected));

            // a removed element no longer reports to the list
            colors.Remove(red);
            events = "";
            red.Click();
            Assert.Equal("", events);
            Assert.Equal(2, colors.count);
        }
    }
}
