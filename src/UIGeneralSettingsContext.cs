/*
 * Drives a settings screen with three lists: general game options, graphics and sound. The static
 * ShowSettings pushes the context and calls SetSettingsHints, which clears gameSettingsList and
 * fills it with list items whose values are reloaded from the preference model or the
 * graphics-quality service on each visit. Hotkey handlers move the selection and step the selected
 * item's value. Graphics items report changes through onChangeValue, which keeps an
 * overall-quality track and the individual items in step and marks pending changes for applying on
 * exit. NavCancel is the single exit: it saves the active category, hides the context and notifies
 * the garage main menu; building the game list reads m_globals, which OnActivate assigns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Binding;
using Binding.Base;
using DI;
using UnityEngine;

[RaycastBlocker(true)]
[GameHotkeyBlocker(true)]
public class UIGeneralSettingsContext : BaseBindingBehaviourTarget
{
    public SystemLanguage languageType { get; private set; }

    /// <summary>
    /// Category codes compared against the int given to SetSettingsHints, which ShowSettings takes
    /// from ETypeSettings; the steer code has no list of its own, so SetSettingsHints falls through
    /// to the game list for it and NavCancel saves nothing for it.
    /// </summary>
    const int settings_steer = 1;
    const int settings_graphics = 2;
    const int settings_sounds = 3;

    /// <summary>
    /// Built once per context instance; its labels follow the order of
    /// LocalizationService.allLanguagesMeta, so OnLanguageChange can map the selected index
    /// straight back to a language entry.
    /// </summary>
    private SwitchListSettingsItem m_language;
    /// <summary>
    /// Set by the language item's change handler and checked in SaveGameSettings, so the language
    /// is switched only when the screen is left, not on each step through the list.
    /// </summary>
    private bool m_languageChanged;
    private ToggleListSettingsItem m_dynamicCam;
    private ToggleListSettingsItem m_dynamicCamCockpit;
    private ToggleListSettingsItem m_showGhost;
    private ToggleListSettingsItem m_showMinimap;
    private ToggleListSettingsItem m_showPremiumStatus;
    private ToggleListSettingsItem m_rearviewMirror;
    private ToggleListSettingsItem m_chatSingleplayer;
    private SwitchListSettingsItem m_speedInKmh;
    private SwitchListSettingsItem m_inclinometerMode;
    private SwitchListSettingsItem m_rotationCamMode;
    private ToggleListSettingsItem m_crossPlatformPlay;

    public void ShowGameSettings()
    {
        gameSettingsList.Clear();

        InitLangSettings();
        InitGameSettings();

        gameSettingsList.RecalcList();
        gameSettingsList.selectedIndex = 0;
    }

    void SaveGameSettings()
    {
        // m_rotationCamMode is created inside InitGameSettings, so when it is null none of the
        // game items exist on this instance and there is nothing to copy back.
        if (m_rotationCamMode == null) // not initialized settings are already saved correct.
            return;

        m_globals.showGhost = m_showGhost.value;
        // Index 0 is the mph label and index 1 the km/h label, so Convert.ToBoolean turns index 1
        // into true and index 0 into false.
        m_globals.speedKmh = Convert.ToBoolean(m_speedInKmh.index);
        m_globals.showMinimap = m_showMinimap.value;
        m_globals.showPrimiumStatus = m_showPremiumStatus.value;
        m_globals.chatSingleplayer = m_chatSingleplayer.value;
        m_globals.isRearviewMirrorVisible = m_rearviewMirror.value;
        m_globals.camDynamic = m_dynamicCam.value;
        m_globals.camCockpit = m_dynamicCamCockpit.value;
        // Inverse of the (int) cast in InitGameSettings, so a value loaded and left alone is
        // written back unchanged.
        m_globals.inclinometerMode = (PrefsModels.GlobalModel.InclinometerMode)m_inclinometerMode.index;
        // The stored orbit-stick value is one less than the index: index 0 (disable) saves -1,
        // index 1 (left) saves 0, index 2 (right) saves 1.
        m_globals.cameraOrbitStick = m_rotationCamMode.index - 1;
        m_globals.crossPlatformPlay = m_crossPlatformPlay.value;

        m_prefs.globals.Save(); // direct save to PrefsModels

        // apply the new language, then offer a restart
        if (m_languageChanged)
            OnLanguageChange();
    }


    void InitLangSettings()
    {
        // With no list bound there is nowhere to add the item, so the language item is not built
        // either.
        if (gameSettingsList == null)
            return;

        // The item and its change handler are created only once, so reopening the screen adds no
        // second subscription; the selected index is set only here, on the first build.
        if (m_language == null)
        {
            m_language = new SwitchListSettingsItem
            {
                title = LocalizationKeys.settings_game_lang.Localized()
            };

            var curLanguage = LocalizationService.languageMeta.languageType;
            // The index follows list position: if the current language is the third entry of
            // allLanguagesMeta, index becomes 2; if no entry matches, the index keeps whatever the
            // item started with.
            for (int i = 0; i < LocalizationService.allLanguagesMeta.Count; i++)
            {
                var lang = LocalizationService.allLanguagesMeta[i];
                m_language.list.Add(lang.title);
                if (lang.languageType == curLanguage)
                    m_language.index = i;
            }

            m_language.onChangeValue += () => { m_languageChanged = true; };
            m_language.GetCurrentValueTitle();
        }
        
        gameSettingsList.AddItem(m_language, false);
    }

    /// <summary>
    /// Each item is created once and kept in its field, but its value is reloaded from m_globals on
    /// every visit, so the list always opens on the stored preferences.
    /// </summary>
    void InitGameSettings()
    {
        if (m_dynamicCam == null)
        {
            m_dynamicCam = new ToggleListSettingsItem
            {
                title = LocalizationKeys.settings_game_camera_dynamic.Localized(),
            };
        }
        m_dynamicCam.value = m_globals.camDynamic;
        gameSettingsList.AddItem(m_dynamicCam, false);
        
        if (m_dynamicCamCockpit == null)
        {
            m_dynamicCamCockpit = new ToggleListSettingsItem
            {
                title = LocalizationKeys.settings_game_camera_cockpit.Localized(),
            };
        }
        m_dynamicCamCockpit.value = m_globals.camCockpit;
        gameSettingsList.AddItem(m_dynamicCamCockpit, false);

        if (m_showGhost == null)
        {
            m_showGhost = new ToggleListSettingsItem
            {
                title = LocalizationKeys.settings_game_sghost.Localized()
            };
        }
        m_showGhost.value = m_globals.showGhost;
        gameSettingsList.AddItem(m_showGhost, false);

        if (m_showMinimap == null)
        {
            m_showMinimap = new ToggleListSettingsItem
            {
                title = LocalizationKeys.settings_game_sminimap.Localized()
            };
        }
        m_showMinimap.value = m_globals.showMinimap;
        gameSettingsList.AddItem(m_showMinimap, false);

        if (m_showPremiumStatus == null)
        {
            m_showPremiumStatus = new ToggleListSettingsItem
            {
                title = LocalizationKeys.settings_game_spremium_status.Localized()
            };
        }
        m_showPremiumStatus.value = m_globals.showPrimiumStatus;
        gameSettingsList.AddItem(m_showPremiumStatus, false);

        if (m_rearviewMirror == null)
        {
            m_rearviewMirror = new ToggleListSettingsItem
            {
                title = LocalizationKeys.rearview_mirror_text.Localized()
            };
        }
        m_rearviewMirror.value = m_globals.isRearviewMirrorVisible;
        gameSettingsList.AddItem(m_rearviewMirror, false);

        if (m_chatSingleplayer == null)
        {
            m_chatSingleplayer = new ToggleListSettingsItem
            {
                title = LocalizationKeys.settings_game_chat.Localized()
            };
        }
        m_chatSingleplayer.value = m_globals.chatSingleplayer;
        gameSettingsList.AddItem(m_chatSingleplayer, false);

        if (m_speedInKmh == null)
        {
            m_speedInKmh = new SwitchListSettingsItem
            {
                title = LocalizationKeys.settings_game_speed_unit.Localized(),
            };
            m_speedInKmh.list.AddRange(new[]
            {
                LocalizationKeys.settings_game_speed_unit_mph.Localized(),
                LocalizationKeys.settings_game_speed_unit_kmh.Localized()
            });
        }
        // Index 1 is the km/h label added second above; SaveGameSettings reverses this mapping.
        m_speedInKmh.index = m_globals.speedKmh ? 1 : 0;
        gameSettingsList.AddItem(m_speedInKmh, false);

        if (m_inclinometerMode == null)
        {
            m_inclinometerMode = new SwitchListSettingsItem
            {
                title = LocalizationKeys.settings_game_inclinometer.Localized(),
            };
            m_inclinometerMode.list.AddRange(new[]
            {
                LocalizationKeys.settings_game_inclinometer_autohide.Localized(),
                LocalizationKeys.settings_game_inclinometer_off.Localized(),
                LocalizationKeys.settings_game_inclinometer_on.Localized()
            });
        }
        // The item's index is the enum's integer value, so the three labels are expected in the
        // same order as the enum values.
        m_inclinometerMode.index = (int)m_globals.inclinometerMode;
        gameSettingsList.AddItem(m_inclinometerMode, false);

        if (m_rotationCamMode == null)
        {
            m_rotationCamMode = new SwitchListSettingsItem
            {
                title = LocalizationKeys.input_action_freecamview.Localized(),
            };
            m_rotationCamMode.list.AddRange(new[]
            {
                LocalizationKeys.camera_orbit_stick_disable.Localized(),
                LocalizationKeys.camera_orbit_stick_left.Localized(),
                LocalizationKeys.camera_orbit_stick_right.Localized()
            });
        }
        // Shifts the stored value up by one so it is a list position: -1 selects index 0, the
        // disable label.
        m_rotationCamMode.index = m_globals.cameraOrbitStick + 1;
        gameSettingsList.AddItem(m_rotationCamMode, false);

        if (m_crossPlatformPlay == null)
        {
            m_crossPlatformPlay = new ToggleListSettingsItem
            {
                title = LocalizationKeys.settings_game_cross_platform_play.Localized(),
            };
        }
        // The value is loaded even when the item is not added, so SaveGameSettings writes the
        // stored setting back unchanged when the server does not allow cross-platform play.
        m_crossPlatformPlay.value = m_globals.crossPlatformPlay;
        if (WebConfigManager.ServerAllowCrossPlatform)
            gameSettingsList.AddItem(m_crossPlatformPlay, false);
    }

    public void ResetGameSettings()
    {

    }

    private void OnLanguageChange()
    {
        var curLanguage = LocalizationService.languageMeta.languageType;
        // Guards the lookup below against an index outside allLanguagesMeta.
        if (m_language.index < 0 || m_language.index >= LocalizationService.allLanguagesMeta.Count)
            return;

        var newLanguage = LocalizationService.allLanguagesMeta[m_language.index].languageType;
        // Stepping away from the current language and back again sets m_languageChanged but ends
        // here without any request.
        if (newLanguage == curLanguage)
            return;

        // The wait dialog stays up until SetLanguage reports back; the callback closes it on both
        // outcomes.
        UIWaitDialogContext.ShowPleaseWait(owner);
        LocalizationService.SetLanguage(newLanguage, (successful) =>
        {
            UIWaitDialogContext.Close(owner);
            if (successful)
            {
                // On success a question box offers GameManager.GameRestart alongside a Cancel
                // choice.
                UIMessageBox.ShowQuestion(LocalizationKeys.apply_changes_and_restart.Localized(), null,
                    LocalizationKeys.Cancel.Localized(),
                    GameManager.GameRestart,
                    LocalizationKeys.Ok.Localized()
                );
                return;
            }

            // A failed language switch is reported to the player as a missing server connection.
            UIMessageBox.ShowHint("", LocalizationKeys.no_server_connection.Localized(), null, null);
        });
    }

    #region Graphics
    
    /// <summary>
    /// Appended to the titles of resolution, fullscreen, VSync, overall quality and every item made
    /// by CreateItem.
    /// </summary>
    string NR_POSTFIX = " *";

    /// <summary>
    /// Static, so it is built by the first ShowGraphicsSettings call and reused afterwards; its
    /// order must match m_itemList, because ShowQuitDialog and ApplyChanges pair entries by index.
    /// </summary>
    static ItemParams[] m_itemParamsArray;

    SwitchListSettingsItem m_resolution;
    /// <summary>
    /// Filled once, together with the resolution item, in the same order as that item's labels.
    /// </summary>
    ReadOnlyCollection<PrefsModels.GraphicSettings.ResolutionInfo> m_resolutions;

    ToggleListSettingsItem m_fullscreen;
    ToggleListSettingsItem m_vsync;
    TrackListSettingsItem m_overallLevel;
    /// <summary>
    /// Last overall level pushed to the track, either from GetOverallLevel or from the average
    /// computed in ChangeGraphicsSettings; ChangeOverallLevel compares the track against it.
    /// </summary>
    float m_overallLevelValue;

    TrackListSettingsItem m_vFov;
    TrackListSettingsItem m_vFovCockpit;

    ToggleListSettingsItem m_smoke;
    
    /// <summary>
    /// Set by any change to resolution, fullscreen, overall level or a CreateItem entry and cleared
    /// at the start of each ShowGraphicsSettings; ShowQuitDialog does nothing while it is false.
    /// </summary>
    bool m_applyChanges;
    /// <summary>
    /// One item per m_itemParamsArray entry, in the same order, rebuilt on every graphics visit.
    /// </summary>
    List<BaseListSettingsItem>  m_itemList = new List<BaseListSettingsItem>();

    /// <summary>
    /// Describes one quality setting: its title key, whether its lowest step means off, how many
    /// steps it has, and delegates that read and write it on GraphicsQuality.
    /// </summary>
    struct ItemParams
    {
        public LocalizationKeys.Key key;
        public bool firstIsOff;
        public int count;
        public Func<int> getter;
        public Action<int> setter;
        public ItemParams(LocalizationKeys.Key key, bool firstIsOff, int count, Func<int> getter, Action<int> setter)
        {
            this.key = key;
            this.firstIsOff = firstIsOff;
            this.count = count;
            this.getter = getter;
            this.setter = setter;
        }
    }
    
    [Dependency]
    protected GraphicsQuality m_graphicsQuality;
    
    public void ShowGraphicsSettings()
    {
        m_applyChanges = false;

        // Volumetric fog is the only off-first entry with two steps, so CreateItem makes it a
        // toggle; the other eight become switches.
        if (m_itemParamsArray == null)
            m_itemParamsArray = new[]
            {
                new ItemParams(LocalizationKeys.settings_graphics_antialiasing, false, 4, () => m_graphicsQuality.antiAliasing, (i) => { m_graphicsQuality.antiAliasing = i; }), // 0
                new ItemParams(LocalizationKeys.settings_graphics_texturequality, false, 4, () => m_graphicsQuality.textureQuality, (i) => { m_graphicsQuality.textureQuality = i; }), // 1
                new ItemParams(LocalizationKeys.settings_graphics_anisolevel, false, 4, () => m_graphicsQuality.anisoLevel, (i) => { m_graphicsQuality.anisoLevel = i; }), // 2
                new ItemParams(LocalizationKeys.settings_graphics_lod, false, 4, () => m_graphicsQuality.lod, (i) => { m_graphicsQuality.lod = i; }), // 3
                new ItemParams(LocalizationKeys.settings_graphics_volumetricfog, true, 2, () => m_graphicsQuality.volumetricFog, (i) => { m_graphicsQuality.volumetricFog = i; }), // 4
                new ItemParams(LocalizationKeys.settings_graphics_shadows, false, 4, () => m_graphicsQuality.shadows, (i) => { m_graphicsQuality.shadows = i; }), // 5
                new ItemParams(LocalizationKeys.settings_graphics_ao, true, 4, () => m_graphicsQuality.ao, (i) => { m_graphicsQuality.ao = i; }), // 6
                new ItemParams(LocalizationKeys.settings_graphics_bloom, true, 4, () => m_graphicsQuality.bloom, (i) => { m_graphicsQuality.bloom = i; }), // 7
                new ItemParams(LocalizationKeys.settings_graphics_motionblur, true, 4, () => m_graphicsQuality.motionBlur, (i) => { m_graphicsQuality.motionBlur = i; }), // 8
            };

        // Screen values are read up front to select the resolution and fullscreen entries matching
        // what is on screen now.
        var currentWidth = Screen.width;
        var currentHeight = Screen.height;
        var currentFullscreen = Screen.fullScreen;
        PrefsModels.GraphicSettings.ResolutionInfo currentResolution;

        if (m_resolution == null)
        {
            m_resolution = new SwitchListSettingsItem
            {
                title = LocalizationKeys.settings_graphics_resolution.Localized() + NR_POSTFIX,
            };
            m_resolutions = m_graphicsQuality.supportedResolutionList;
            foreach (var resolution in m_resolutions)
            {
                m_resolution.list.Add(resolution.width + "x" + resolution.height);
            }
        }

        currentResolution = new PrefsModels.GraphicSettings.ResolutionInfo(currentWidth, currentHeight);
        m_resolution.index = m_graphicsQuality.GetResolutionIndex(currentResolution);
        // Handlers are added on every visit; SaveGraphicsSettings removes each of them again, so
        // each visit has one subscription per item.
        m_resolution.onChangeValue += ChangeGraphicsSettings;
        gameSettingsList.AddItem(m_resolution, false);


        if (m_fullscreen == null)
        {
            m_fullscreen = new ToggleListSettingsItem {title = LocalizationKeys.settings_graphics_fullscreen.Localized() + NR_POSTFIX};
        }
        m_fullscreen.value = currentFullscreen;
        m_fullscreen.onChangeValue += ChangeGraphicsSettings;
        gameSettingsList.AddItem(m_fullscreen, false);


        if (m_vFov == null)
        {
            // Range 20 to 120 in steps of 1, seeded from the r_fov console variable so the slider
            // shows the live field of view.
            m_vFov = new TrackListSettingsItem(20f, 120f, 1f, "{0:F0}") { title = LocalizationKeys.settings_graphics_vfov.Localized() };
        }
        m_vFov.value = GameConsole.Float["r_fov"];

        m_vFov.onChangeValue += OnVFovChanged;
        gameSettingsList.AddItem(m_vFov, false);

        if (m_vFovCockpit == null)
        {
            m_vFovCockpit = new TrackListSettingsItem(20f, 120f, 1f, "{0:F0}") { title = LocalizationKeys.settings_graphics_vfov_cockpit.Localized() };
        }
        m_vFovCockpit.value = GameConsole.Float["r_fov_cockpit"];

        m_vFovCockpit.onChangeValue += OnVFovCockpitChanged;
        gameSettingsList.AddItem(m_vFovCockpit, false);


        if (m_smoke == null)
        {
            m_smoke = new ToggleListSettingsItem { title = LocalizationKeys.settings_graphics_smoke.Localized() };
        }
        // Any smoke level above zero shows as on; OnSmokeLevelChange writes back either 3 or 0.
        m_smoke.value = m_graphicsQuality.smokeLevel > 0;
        m_smoke.onChangeValue += OnSmokeLevelChange;
        gameSettingsList.AddItem(m_smoke, false);


        if (m_vsync == null)
        {
            m_vsync = new ToggleListSettingsItem { title = "VSYNC" + NR_POSTFIX };
        }
        m_vsync.value = m_graphicsQuality.vSync > 0;
        m_vsync.onChangeValue += OnVSyncChanged;
        gameSettingsList.AddItem(m_vsync, false);


        if (m_overallLevel == null)
        {
            // Track from 0 to 3 with step 1; its value comes from GetOverallLevel and is later
            // replaced by the averages from ChangeGraphicsSettings.
            m_overallLevel = new TrackListSettingsItem(0f, 3f, 1f, "") { title = LocalizationKeys.settings_graphics_quality.Localized() + NR_POSTFIX };
        }
        m_overallLevelValue = m_graphicsQuality.GetOverallLevel();
        m_overallLevel.SetTrackValue(m_overallLevelValue);
        m_overallLevel.onChangeValue += ChangeOverallLevel;
        gameSettingsList.AddItem(m_overallLevel, false);


        // Fresh items are made on each visit, so their values come from the current
        // GraphicsQuality getters.
        m_itemList.Clear();

        for (var i = 0; i < m_itemParamsArray.Length; i++)
        {
            var item = m_itemParamsArray[i];

            m_itemList.Add(CreateItem(item));
        }

        gameSettingsList.AddRange(m_itemList, false);
        gameSettingsList.RecalcList();
    }

    /// <summary>
    /// Two steps with firstIsOff gives a toggle that is on when the getter returns above zero;
    /// otherwise the count decides how many labels a switch gets. Example: ambient occlusion,
    /// off-first with 4 steps, lists Off, Low, Normal, High, while anti-aliasing with 4 steps lists
    /// Low, Normal, High, Very high. A count of 1 or less returns null; every entry in
    /// m_itemParamsArray has 2 or 4.
    /// </summary>
    BaseListSettingsItem CreateItem(ItemParams item)
    {
        if (item.firstIsOff && item.count == 2)
        {
            ToggleListSettingsItem result = new ToggleListSettingsItem
            {
                title = item.key.Localized() + NR_POSTFIX,
                value = item.getter() > 0,
            };
            result.onChangeValue += ChangeGraphicsSettings;
            return result;
        }
        else if (item.count > 1)
        {
            SwitchListSettingsItem result = new SwitchListSettingsItem
            {
                title = item.key.Localized() + NR_POSTFIX,
            };
            if (item.firstIsOff)
            {
                result.list.Add(LocalizationKeys.control_off.Localized());
                result.list.Add(LocalizationKeys.settings_graphics_quality_low.Localized());
                if (item.count > 2)
                    result.list.Add(LocalizationKeys.settings_graphics_quality_normal.Localized());
                if (item.count > 3)
                    result.list.Add(LocalizationKeys.settings_graphics_quality_high.Localized());
            }
            else
            {
                result.list.Add(LocalizationKeys.settings_graphics_quality_low.Localized());
                result.list.Add(LocalizationKeys.settings_graphics_quality_normal.Localized());
                if (item.count > 2)
                    result.list.Add(LocalizationKeys.settings_graphics_quality_high.Localized());
                if (item.count > 3)
                    result.list.Add(LocalizationKeys.settings_graphics_quality_veryhigh.Localized());
            }

            // The getter's integer is used directly as the list position, so a stored value of 2
            // selects the third label.
            result.index = item.getter();
            result.onChangeValue += ChangeGraphicsSettings;
            return result;
        }

        return null;
    }

    /// <summary>
    /// Applies pending changes first, then detaches every handler that ShowGraphicsSettings
    /// attached, so the next visit subscribes them again without doubling.
    /// </summary>
    void SaveGraphicsSettings()
    {
        ShowQuitDialog();

        m_resolution.onChangeValue -= ChangeGraphicsSettings;
        m_fullscreen.onChangeValue -= ChangeGraphicsSettings;
        m_vsync.onChangeValue -= OnVSyncChanged;
        m_overallLevel.onChangeValue -= ChangeOverallLevel;
        for (int i = 0, imax = m_itemList.Count; i < imax; i++)
        {
            m_itemList[i].onChangeValue -= ChangeGraphicsSettings;
        }
        m_vFov.onChangeValue -= OnVFovChanged;
        m_vFovCockpit.onChangeValue -= OnVFovCockpitChanged;
        m_smoke.onChangeValue -= OnSmokeLevelChange;
    }

    /// <summary>
    /// Writes fullscreen and resolution to GraphicsQuality, then checks whether anything differs
    /// from the current state; ApplyChanges runs only if the screen mode, the size or at least one
    /// quality item differs.
    /// </summary>
    void ShowQuitDialog()
    {
        if (!m_applyChanges)
            return;

        m_graphicsQuality.fullscreen = m_fullscreen.value;
        m_graphicsQuality.resolution = GetResolution();

        // Fullscreen and resolution count as changed when they differ from what Screen reports
        // now.
        bool isDirty = m_fullscreen.value != Screen.fullScreen || !GetResolution().Equals(new PrefsModels.GraphicSettings.ResolutionInfo(Screen.width, Screen.height));
        for (int i = 0; i < m_itemList.Count; i++)
        {
            var item = m_itemList[i];
            if (item is ToggleListSettingsItem)
            {
                var toogleItem = item as ToggleListSettingsItem;
                // m_itemList[i] and m_itemParamsArray[i] describe the same setting, so the getter
                // supplies the stored value to compare against.
                if (toogleItem.value == (m_itemParamsArray[i].getter() > 0))
                    continue;

                isDirty = true;
                break;
            }
            else if (item is SwitchListSettingsItem)
            {
                var switchItem = item as SwitchListSettingsItem;
                if (switchItem.index == m_itemParamsArray[i].getter())
                    continue;

                isDirty = true;
                break;
            }
        }

        if (isDirty)
            ApplyChanges();
    }

    /// <summary>
    /// Clamps an index past the end to the last supported resolution: with three entries, index 5
    /// becomes 2.
    /// </summary>
    PrefsModels.GraphicSettings.ResolutionInfo GetResolution()
    {
        int resolutionIndex = m_resolution.index;

        if (resolutionIndex >= m_graphicsQuality.settings.supportedResolutionsList.Count)
            resolutionIndex = m_graphicsQuality.settings.supportedResolutionsList.Count - 1;

        var _currentResolution = m_graphicsQuality.settings.supportedResolutionsList[resolutionIndex];

        var currentResolution = new PrefsModels.GraphicSettings.ResolutionInfo(_currentResolution.width, _currentResolution.height);

        return currentResolution;
    }

    /// <summary>
    /// Writes every quality item through its setter, toggles as 1 or 0 and switches as their index,
    /// then asks the player to restart.
    /// </summary>
    void ApplyChanges()
    {
        for (int i = 0, imax = m_itemList.Count; i < imax; i++)
        {
            var item = m_itemList[i];
            if (item is ToggleListSettingsItem)
            {
                var ToggleItem = item as ToggleListSettingsItem;
                m_itemParamsArray[i].setter(ToggleItem.value ? 1 : 0);
            }
            else if (item is SwitchListSettingsItem)
            {
                var switchItem = item as SwitchListSettingsItem;
                m_itemParamsArray[i].setter(switchItem.index);
            }
        }

        UIMessageBox.ShowQuestion(LocalizationKeys.apply_changes_and_restart.Localized(), null,
            LocalizationKeys.Cancel.Localized(),
            GameManager.GameRestart,
            LocalizationKeys.Ok.Localized()
        );
    }

    /// <summary>
    /// VSync is written as soon as it is toggled, not held back for ApplyChanges.
    /// </summary>
    void OnVSyncChanged()
    {
        m_graphicsQuality.vSync = m_vsync.value ? 1 : 0;
    }

    /// <summary>
    /// Spreads the overall track across all quality items: a switch with n labels gets
    /// RoundToInt(level × (n−1)), and a toggle is on when the level rounds above zero. Example at
    /// level 0.67: a four-label switch gets RoundToInt(2.01) = 2, and the fog toggle rounds 0.67 to
    /// 1 and turns on.
    /// </summary>
    void ChangeOverallLevel()
    {
        var overallValue = m_overallLevel.normalizedValue;

        // If the track still matches the level last stored, within 0.001, the individual items are
        // left as they are.
        if (Math.Abs(overallValue - m_overallLevelValue) < 0.001f)
            return;

        for (int i = 0; i < m_itemList.Count; i++)
        {
            var item = m_itemList[i];
            if (item is ToggleListSettingsItem)
            {
                var ToggleItem = item as ToggleListSettingsItem;
                ToggleItem.value = Mathf.RoundToInt(overallValue) > 0;
            }
            else if (item is SwitchListSettingsItem)
            {
                var switchItem = item as SwitchListSettingsItem;
                switchItem.index = Mathf.RoundToInt(overallValue * (switchItem.list.Count - 1));
            }
        }

        gameSettingsList.UpdateList();
        m_applyChanges = true;
    }

    /// <summary>
    /// Inverse of ChangeOverallLevel: averages each item's position as a fraction of its range.
    /// Example with nine items: fog on adds 1 and a four-label switch at index 2 adds 2/3; the sum
    /// is divided by 9 and pushed to the overall track.
    /// </summary>
    void ChangeGraphicsSettings()
    {
        float overallValue = 0f;

        for (int i = 0; i < m_itemList.Count; i++)
        {
            var item = m_itemList[i];
            if (item is ToggleListSettingsItem)
            {
                var ToggleItem = item as ToggleListSettingsItem;
                overallValue += ToggleItem.value ? 1 : 0;
            }
            else if (item is SwitchListSettingsItem)
            {
                var switchItem = item as SwitchListSettingsItem;
                overallValue += (float)switchItem.index / (float)(switchItem.list.Count - 1);
            }
        }

        overallValue = overallValue / m_itemList.Count;

        m_overallLevelValue = overallValue;
        m_overallLevel.SetTrackValue(m_overallLevelValue);

        gameSettingsList.UpdateList();
        m_applyChanges = true;
    }

    /// <summary>
    /// Applies the field of view at once through the console, rounded to a whole degree, with echo
    /// turned off while the command runs; any exception is swallowed, and echo is turned back on
    /// afterwards.
    /// </summary>
    void OnVFovChanged()
    {
        GameConsole.echo = false;
        try { GameConsole.UserCommand("r_fov " + Mathf.RoundToInt(m_vFov.value), false); } catch {}
        GameConsole.echo = true;
    }

    /// <summary>
    /// Same as OnVFovChanged, for the cockpit view's r_fov_cockpit variable.
    /// </summary>
    void OnVFovCockpitChanged()
    {
        GameConsole.echo = false;
        try { GameConsole.UserCommand("r_fov_cockpit " + Mathf.RoundToInt(m_vFovCockpit.value), false); } catch {}
        GameConsole.echo = true;
    }

    /// <summary>
    /// Smoke is stored as 3 when on and 0 when off, and is applied immediately.
    /// </summary>
    void OnSmokeLevelChange()
    {
        m_graphicsQuality.smokeLevel = m_smoke.value ? 3 : 0;
    }

    #endregion

    #region Sounds

    /// <summary>
    /// Both tracks run from 0 to 100 for display, while m_globals stores the volumes as fractions:
    /// 0.75 shows as 75.
    /// </summary>
    TrackListSettingsItem m_musicVolume;
    TrackListSettingsItem m_soundFXVolume;

    /// <summary>
    /// Read only behind null checks in the sound handlers.
    /// </summary>
    ToggleListSettingsItem m_padSound;

    /// <summary>
    /// Handlers are attached on each visit and removed again in SaveSoundsSettings.
    /// </summary>
    public void ShowSoundsSettings()
    {

        if (m_musicVolume == null)
            m_musicVolume = new TrackListSettingsItem(0f, 100f, 1f, "{0:F0}") { title = LocalizationKeys.settings_sound_music.Localized() };
        m_musicVolume.value = m_globals.musicVolume * 100f;
        m_musicVolume.onChangeValue += OnChangeSoundsSettings;
        gameSettingsList.AddItem(m_musicVolume, false);

        if (m_soundFXVolume == null)
            m_soundFXVolume = new TrackListSettingsItem(0f, 100f, 1f, "{0:F0}") { title = LocalizationKeys.settings_sound_sound_fx.Localized() };
        m_soundFXVolume.value = m_globals.soundFXVolume * 100f;
        m_soundFXVolume.onChangeValue += OnChangeSoundsSettings;
        gameSettingsList.AddItem(m_soundFXVolume, false);

        gameSettingsList.RecalcList();
    }

    /// <summary>
    /// Saves on every step of either slider, storing normalizedValue as the volume fraction.
    /// </summary>
    void OnChangeSoundsSettings()
    {
        m_globals.musicVolume = m_musicVolume.normalizedValue;
        m_globals.soundFXVolume = m_soundFXVolume.normalizedValue;
        if (m_padSound != null)
            m_globals.padSound = m_padSound.value;
        m_globals.Save();
    }

    void SaveSoundsSettings()
    {
        // m_soundFXVolume is created in ShowSoundsSettings, so null means the sound list was never
        // shown on this instance.
        if (m_soundFXVolume == null)
            return;

        m_musicVolume.onChangeValue -= OnChangeSoundsSettings;
        m_soundFXVolume.onChangeValue -= OnChangeSoundsSettings;
        if (m_padSound != null)
            m_padSound.onChangeValue -= OnChangeSoundsSettings;

        // One final save after the handlers are detached.
        OnChangeSoundsSettings();
    }

    public void ResetSoundsSettings()
    {

    }

    #endregion

    #region Main  

    [Dependency]
    protected GamePrefs m_prefs;
    /// <summary>
    /// Same object as m_prefs.globals, assigned in OnActivate; the game and sound code reads and
    /// writes preferences through it.
    /// </summary>
    protected PrefsModels.GlobalModel m_globals;

    public Property<bool> languageEnabled = new BoolProperty();
    public Property<string> categoryTitle = new StringProperty("");
    public Property<string> categoryDescription = new StringProperty("");
    public Property<bool> graphicsSettings = new BoolProperty();

    /// <summary>
    /// Category code of the list on screen; NavCancel uses it to pick the save routine and
    /// OnActivate to refresh the header.
    /// </summary>
    int m_currentSettingsIndex;
    public SettingsGameList gameSettingsList;

    protected override void OnActivate()
    {
        base.OnActivate();

        m_globals = m_prefs.globals;

        // Adds the shared background only if it is not already active; OnDeactivate hides it
        // again.
        if (!owner.IsActive<UIBackgroundContext>())
            owner.Add<UIBackgroundContext>();

        BringForwardByDepth();
        UpdateHints(m_currentSettingsIndex);
        // The only bottom-panel action is exit, bound to NavCancel.
        ShowBottomPanel(new[]
        {
            new ActionHintData {hint = LocalizationKeys.nav_hint_exit.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = NavCancel},
        });

        // The language option is disabled while the in-game menu state is current.
        languageEnabled.value = !(States.current is InGameMenuState);

        gameSettingsList.selectedIndex = 0;

        // Repeats the layout pass, the scroll to the top and the first-row selection at the end of
        // the frame.
        StartCoroutine(DefferedRecalcList());
    }

    protected override void OnDeactivate()
    {
        owner.Hide<UIBackgroundContext>();
        base.OnDeactivate();
    }

    IEnumerator DefferedRecalcList()
    {
        yield return new WaitForEndOfFrame();

        gameSettingsList.RecalcList();
        gameSettingsList.ScrollTo(0);
        gameSettingsList.selectedIndex = 0;
    }

    /// <summary>
    /// Hides the current stack, pushes this context and fills it for the requested category; the
    /// enum is cast to the int codes declared at the top.
    /// </summary>
    public static void ShowSettings(ContextOwner contextOwner, ETypeSettings typeSettings)
    {
        contextOwner.HideStackAndPush<UIGeneralSettingsContext>().SetSettingsHints((int)typeSettings);
    }

    public static string GetSettingsTitle(string categoryName)
    {
        return LocalizationKeys.settings_category__title.FormatLocalized(categoryName);
    }

    public static string GetSettingsDescription(string categoryName)
    {
        return LocalizationKeys.settings_category__description.FormatLocalized(categoryName);
    }

    void UpdateHints(string categoryName)
    {
        categoryTitle.value = GetSettingsTitle(categoryName);
        categoryDescription.value = GetSettingsDescription(categoryName);

        // The graphics flag is true only for the "graphics" key; title and description are
        // localized format strings filled with the category key.
        graphicsSettings.value = categoryName.Equals("graphics");

        ShowTopPanel(ETopPanelState.Title, categoryTitle.value, null);
    }

    void SetSettingsHints(int settingsIndex)
    {
        m_currentSettingsIndex = settingsIndex;
        // Clears the list so the new category's items replace the previous ones rather than extend
        // them.
        gameSettingsList.Clear();
        switch (settingsIndex)
        {
            case settings_graphics: ShowGraphicsSettings(); break;
            case settings_sounds: ShowSoundsSettings(); break;
            default: ShowGameSettings(); break;
        }

        // Assigning null first drops click handlers from earlier visits, since game items are
        // reused across visits, then each item gets a handler that reselects it.
        foreach (var item in gameSettingsList.items)
        {
            item.onClick = null;
            item.onClick += () =>
            {
                gameSettingsList.Reselect(item);
            };
        }

        UpdateHints(settingsIndex);
    }

    void UpdateHints(int settingsIndex)
    {
        switch (settingsIndex)
        {
            case settings_steer: UpdateHints("steer"); break;
            case settings_graphics: UpdateHints("graphics"); break;
            case settings_sounds: UpdateHints("sounds"); break;
            default: UpdateHints("game"); break;
        }
    }

    [GameHotkey(GameInput.ActionType.NavUp, false, true)]
    public void NavigationUp()
    {
        if (gameSettingsList.GetCount() > 0)
        {
            // Selection stops at the first row; there is no wrap-around.
            if (gameSettingsList.selectedIndex > 0)
                gameSettingsList.selectedIndex--;
        }
        gameSettingsList?.UpdateList();
    }

    [GameHotkey(GameInput.ActionType.NavDown, false, true)]
    public void NavigationDown()
    {
        if (gameSettingsList.GetCount() > 0)
        {
            // Likewise, selection stops at the last row.
            if (gameSettingsList.selectedIndex + 1 < gameSettingsList.GetCount())
                gameSettingsList.selectedIndex++;
        }
        gameSettingsList?.UpdateList();
    }

    [GameHotkey(GameInput.ActionType.NavLeft, false, true)]
    public void NavigationLeft()
    {
        var count = gameSettingsList.GetCount();

        // Ignores the key when the list is empty or the selection lies outside it.
        if (count == 0 || gameSettingsList.selectedIndex < 0 || gameSettingsList.selectedIndex >= count)
            return;

        gameSettingsList.GetSelectedItem().PrevValue();

        gameSettingsList?.UpdateList();
    }

    [GameHotkey(GameInput.ActionType.NavRight, false, true)]
    public void NavigationRight()
    {
        var count = gameSettingsList.GetCount();

        if (count == 0 || gameSettingsList.selectedIndex < 0 || gameSettingsList.selectedIndex >= count)
            return;

        gameSettingsList.GetSelectedItem().NextValue();

        gameSettingsList?.UpdateList();
    }

    /// <summary>
    /// Every category is saved here: graphics applies pending changes, sounds saves the volumes,
    /// steer saves nothing and any other code saves the game list.
    /// </summary>
    public void NavCancel()
    {
        switch (m_currentSettingsIndex)
        {
            case settings_graphics:
                SaveGraphicsSettings();
                break;
            case settings_sounds:
                SaveSoundsSettings();
                break;
            case settings_steer:
                break;
            default:
                SaveGameSettings();
                break;
        }

        Hide();

        // After hiding, in the garage state the main menu's OnSwitchToSettings is called.
        var garageState = States.mainCurrent as GarageGUIState;
        if (garageState != null)
        {
            var mainMenu = garageState.contextOwner.Get<UIMainMenuContext>();
            if (mainMenu != null)
                mainMenu.OnSwitchToSettings();
        }
    }
    #endregion
}
