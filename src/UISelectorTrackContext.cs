/*
 * Runs two track-selection screens. UISelectorTrackContext turns the model's tracks, filtered by
 * race mode, into rows of up to four entries, fills each entry with cup limits and a best result
 * for the last used car and setup, and mirrors the highlighted entry in a detail panel. Confirming
 * an entry loads a race, or pushes UISelectorTrackMetaConfigContext when the listed scenes have
 * layout configurations. That second screen lists one scene's configurations with their rewards
 * and top scores and loads the chosen one. Both screens share GamePrefs: they read lastTrackId and
 * lastCarId and write lastTrackId and lastMetaConfig.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Binding;
using Binding.Base;
using DB;
using DB.Meta;
using DI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The bound properties below feed the detail panel and the event counters. m_trackList and
/// tracksList hold the same rows once ReloadTracks has filled the visual list.
/// </summary>
public class UISelectorTrackContext : BaseBindingBehaviourTarget
{
    /// <summary>
    /// True only while SetTrackInfo holds a non-null entry; the other detail values are left
    /// unchanged when it turns false.
    /// </summary>
    public readonly Property<bool> visibleDetailPanel = new BoolProperty();
    public readonly Property<bool> isReverse = new BoolProperty();
    public readonly Property<string> trackName = new StringProperty();
    public readonly Property<Sprite> spriteTrack = new SpriteProperty();
    public readonly Property<string> goldLimit = new StringProperty();
    public readonly Property<string> silverLimit = new StringProperty();
    public readonly Property<string> bronzeLimit = new StringProperty();
    public readonly Property<string> bestResult = new StringProperty();
    /// <summary>
    /// Cup index of the shown entry; SetTrackInfo turns any value below 1 into 4.
    /// </summary>
    public readonly Property<int> cupsLevel = new IntProperty();

    public readonly Property<bool> isTimeattack = new BoolProperty(false);
    public readonly Property<bool> isTraining = new BoolProperty(false);
    public readonly Property<bool> isEventMode = new BoolProperty(false);

    public readonly Property<string> tracksCountText = new StringProperty();
    public readonly Property<string> pumpkinsCountText = new StringProperty();

    /// <summary>
    /// Fractions set by SetRaceMode: unlocked event tracks over all listed tracks, and collected
    /// pumpkins over the event maximum.
    /// </summary>
    public readonly Property<float> tracksCount = new FloatProperty(0);
    public readonly FloatProperty pumpkinsCount = new FloatProperty(0);

    public readonly StringProperty carTitle = new StringProperty();
    public readonly StringProperty setupIcon = new StringProperty();

    /// <summary>
    /// Minimap texture behind spriteTrack; UnloadResources frees it before each replacement, so
    /// only one is held at a time.
    /// </summary>
    private Texture2D m_textureSprite;
    /// <summary>
    /// These fields are also assigned directly from DependencyInjector in Awake.
    /// </summary>
    [Dependency]
    private DB.BaseModel m_model = null;
    [Dependency]
    private GamePrefs m_prefs = null;

    public GamePrefs prefs => m_prefs;

    public RaceMode raceMode { get; private set; } = RaceMode.Freeride;

    /// <summary>
    /// Null until OnActivate or SetSelectedItemId sets it; UpdateByLockedState writes it to prefs
    /// only when the track is not locked.
    /// </summary>
    private int? m_selectedTrackId = null;
    public TrackSelectorList tracksList;
    List<TrackSelectorListItem> m_trackList = new List<TrackSelectorListItem>();
    /// <summary>
    /// Copied from prefs in SetRaceMode and then used for norms, car title, setup icon and the tire
    /// visual in DoLoadRace.
    /// </summary>
    int lastCarId;
    /// <summary>
    /// Set by GetItemList in XDS mode when any listed scene has configurations; it makes DoLoadRace
    /// open the configuration screen instead of loading a race.
    /// </summary>
    private bool m_subconfigsMode = false;

    /// <summary>
    /// Builds the rows without touching the visual list. LoadingResources then returns early if
    /// tracksList is not assigned yet.
    /// </summary>
    void Awake()
    {
        m_prefs = DependencyInjector.Resolve<GamePrefs>();
        m_model = DependencyInjector.Resolve<BaseModel>();
        ReloadTracks(false);
    }

    /// <summary>
    /// If lastTrackId is -1, it is first replaced by the first unlocked visible track, and the
    /// selection falls back to it only when nothing has been chosen yet. The background context is
    /// added only if it is not already active.
    /// </summary>
    protected override void OnActivate()
    {
        base.OnActivate();

        BringForwardByDepth();

        ShowBottomPanel(new ActionHintData[] {
            new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = OnClickClose },
            new ActionHintData { hint = LocalizationKeys.nav_hint_select.Localized(), type = GameInput.ActionType.NavSelectBtnA, action = OnSelect }
        });

        if (m_prefs.globals.lastTrackId == -1)
            m_prefs.globals.lastTrackId = FindDefaultUnlockedTrackId();
        if (!m_selectedTrackId.HasValue)
            m_selectedTrackId = m_prefs.globals.lastTrackId;

        if (!owner.IsActive<UIBackgroundContext>())
            owner.Add<UIBackgroundContext>();


        RefreshTopPanel(raceMode);
    }

    /// <summary>
    /// Rebuilds the rows. Passing false keeps tracksList as it is, as Awake does, and only the
    /// internal rows change.
    /// </summary>
    void ReloadTracks(bool fillVisualList = true)
    {
        m_trackList.Clear();
        m_trackList = GetItemList();
        if (fillVisualList)
        {
            tracksList.Clear();
            tracksList.AddRange(m_trackList);
            tracksList.RecalcList();
        }

        LoadingResources();
    }

    /// <summary>
    /// Placeholder cup text for entries without norms; the only input is whether the mode is
    /// TimeAttack.
    /// </summary>
    static string GetCupDimmyNormAsString(RaceMode mode)
    {
        return UIUtils.CupNormToString(mode == RaceMode.TimeAttack);
    }

    void LoadingResources()
    {
        if (tracksList == null)
            return;

        foreach (var item in m_trackList)
        {
            item.LoadResources();
            item.UpdatePreview();
        }
    }

    /// <summary>
    /// Started by SetRaceMode. After half a second it restores a selection and pushes the selected
    /// entry to the detail panel.
    /// </summary>
    IEnumerator UpdateSelection()
    {
        yield return new WaitForSeconds(0.5f);
        SetSelection(GetSelection()?.track.id ?? m_prefs.globals.lastTrackId); // a track the player moved to stays chosen
        SetTrackInfo(GetSelection());
    }

    /// <summary>
    /// Builds rows for the current raceMode: tracks are sorted, disabled and hidden ones are
    /// dropped, mode filters apply, and the survivors are packed four to a row. This also resets
    /// and recomputes m_subconfigsMode.
    /// </summary>
    protected List<TrackSelectorListItem> GetItemList()
    {
        var list = new List<TrackSelectorListItem>();

        List<Track> trackList = m_model.QueryAll<Track>();
        // Orders by sortId, then requiredLevel, then name. For example, two tracks with equal
        // sortId and requiredLevel 3 and 1 put the level-1 track first.
        trackList.Sort((lhs, rhs) =>
        {
            int result = lhs.sortId.CompareTo(rhs.sortId);
            if (result != 0)
                return result;

            result = lhs.requiredLevel.CompareTo(rhs.requiredLevel);
            if (result != 0)
                return result;

            return lhs.name.CompareTo(rhs.name);
        });

        // Buffer for one row. It has five slots, but the check below flushes it at four, so the
        // fifth slot stays null in every row.
        TrackSubItem[] items = new TrackSubItem[5];
        int count = 0;
        m_subconfigsMode = false;

        // XDS pre-pass: the first enabled, visible "Default" track whose scene has configurations
        // for this mode turns on subconfiguration mode for the whole list.
        if (raceMode == RaceMode.XDS)
        {
            foreach (var track in trackList)
            {
                if (!track.enabled || track.hidden)
                    continue;
                if (track.configuration != "Default")
                    continue;

                var listConfig = TrackLayout.Data.TrackMetaDB.GetConfigList(track.scene, raceMode);
                if (listConfig.Count > 0)
                {
                    m_subconfigsMode = true;
                    break;
                }
            }
        }

        // In the Halloween event, and in subconfiguration mode, only "Default" tracks whose scene
        // has configurations are kept; in other modes every enabled, visible track is listed.
        foreach (var track in trackList)
        {
            if (!track.enabled || track.hidden)
                continue;

            if (raceMode == RaceMode.HalloweenEvent)
            {
                if (track.configuration != "Default")
                    continue;
                var listConfig = TrackLayout.Data.TrackMetaDB.GetConfigList(track.scene, raceMode);
                if (listConfig.Count == 0)
                    continue;

            }
            else if (
                m_subconfigsMode
                &&
                (track.configuration != "Default" ||
                TrackLayout.Data.TrackMetaDB.GetConfigList(track.scene, raceMode).Count == 0)
            )
            {
                continue;
            }

            // Each entry is built with the player's current level.
            items[count] = new TrackSubItem(this, track, m_prefs.playerProfile.level);
            ++count;
            // Flushes at four entries: for nine kept tracks, the rows get 4, 4 and 1 entries.
            if (count > 3)
            {
                list.Add(MakeListItem(ref items));
                count = 0;
            }
        }

        // The last partial row is added only if it holds at least one entry.
        if (count > 0)
            list.Add(MakeListItem(ref items));

        return list;
    }

    /// <summary>
    /// Moves the buffer into a new row, links each entry to its row, and nulls every slot so the
    /// next row starts empty.
    /// </summary>
    TrackSelectorListItem MakeListItem(ref TrackSubItem[] subItems)
    {
        var item = new TrackSelectorListItem();
        for (int i = 0; i < subItems.Length; ++i)
        {
            if (subItems[i] != null)
                subItems[i].parentItem = item;
            item.SetSubItem(i, subItems[i]);
            subItems[i] = null;
        }

        return item;
    }

    /// <summary>
    /// Walks tracks in model order, not the sorted order, and returns the first one that is neither
    /// locked by default nor hidden, or -1 if there is none.
    /// </summary>
    public int FindDefaultUnlockedTrackId()
    {
        List<Track> trackList = m_model.QueryAll<Track>();
        foreach (Track track in trackList)
        {
            if (track.defaultLocked || track.hidden)
                continue;

            return track.id;
        }

        return -1;
    }

    /// <summary>
    /// Switches mode: it sets the mode flags, rebuilds the list, fills the counters, schedules the
    /// selection restore, records the selected track if unlocked, and fills the car info and
    /// per-entry cups and results.
    /// </summary>
    public void SetRaceMode(RaceMode mode)
    {
        raceMode = mode;

        isTimeattack.value = mode == RaceMode.TimeAttack;
        // Freeride and XDS count as training; the event mode sets it too, just below.
        isTraining.value = mode == RaceMode.Freeride || mode == RaceMode.XDS;

        this.isEventMode.value = mode == RaceMode.HalloweenEvent;
        if (this.isEventMode.value)
            isTraining.value = true;

        lastCarId = m_prefs.globals.lastCarId;

        ReloadTracks();
        SetTrackInfo(m_prefs.globals.lastTrackId);

        // Counts the non-null entries across all rows. For example, 3 unlocked event tracks out of
        // 10 listed gives a text built from 3 and 10, and tracksCount 0.3.
        if (m_trackList.Count > 0)
        {
            int totalTracks = 0;
            foreach (var tmp in m_trackList)
            {
                totalTracks += tmp.subItems.Count(x => x != null);
            }

            tracksCountText.value = LocalizationKeys.halloweenEventTracksCount.LocalizedFormat(
                Mathf.Min(m_prefs.eventsData.halloweenLocksTracks.Count, totalTracks),
                totalTracks
            );

            tracksCount.value = (float)m_prefs.eventsData.halloweenLocksTracks.Count / (float)totalTracks;
        }

        // Pumpkin counters are updated only when event settings exist; the text caps the count at
        // the maximum, the fraction does not.
        if (Singleton<GameplayEvents>.instance.eventSettings != null) {
            var maxCount = Singleton<GameplayEvents>.instance.eventSettings.maxCountPumpkins;
            pumpkinsCountText.value = LocalizationKeys.halloweenEventPumpkinsCount.LocalizedFormat(
                Mathf.Min(m_prefs.eventsData.pumpkinsCount, maxCount),
                maxCount
            );

            pumpkinsCount.value = (float)m_prefs.eventsData.pumpkinsCount / (float)maxCount;
        }


        StartCoroutine(UpdateSelection());
        UpdateByLockedState();

        RefreshTopPanel(mode);


        // The setup shown and used for norms is the profile currently assigned to lastCarId.
        int currentSetupId = m_prefs.carSettings.GetProfileIdForCar(lastCarId);
        var car = m_model.GetById<PlayerCar>(lastCarId);
        carTitle.value = car.name;
        var currentSetup = m_model.GetById<PlayerCarProfile>(currentSetupId);
        setupIcon.value = "ico_" + currentSetup.name.ToLower();

        // Walks the visual list, so it relies on ReloadTracks above having filled tracksList.
        foreach (var item in tracksList.items)
        {
            foreach (var sItem in item.subItems)
            {
                if (sItem != null)
                {
                    int trackId = sItem.track.id;

                    var norm = m_model.GetNorms(lastCarId, currentSetupId, trackId, raceMode);
                    // Without norms for this car, setup, track and mode, all three cups fall back
                    // to the placeholder text.
                    string cup1 = norm != null ? UIUtils.GetCupNormAsString(norm, UIUtils.ECup.First) : GetCupDimmyNormAsString(raceMode);
                    string cup2 = norm != null ? UIUtils.GetCupNormAsString(norm, UIUtils.ECup.Second) : GetCupDimmyNormAsString(raceMode);
                    string cup3 = norm != null ? UIUtils.GetCupNormAsString(norm, UIUtils.ECup.Third) : GetCupDimmyNormAsString(raceMode);
                    sItem.SetCupsInfo(cup1, cup2, cup3);

                    RaceResult bestRaceResult = UIUtils.GetRaceResult(trackId, raceMode);
                    // Drift shows best points and TimeAttack the best lap time; the other modes
                    // show the placeholder.
                    switch (raceMode)
                    {
                        case RaceMode.Drift:
                            var pointsStr = UIUtils.MakeViewBestDriftPoints(trackId);
                            sItem.SetBestResult(pointsStr);
                            break;

                        case RaceMode.TimeAttack:
                            sItem.SetBestResult(UIUtils.TimeToMSMString(bestRaceResult?.GetBestLapTime()));
                            break;

                        default:
                            sItem.SetBestResult(GetCupDimmyNormAsString(raceMode));
                            break;
                    }

                    // A cup index is set only when both norms and a stored result exist.
                    if (norm != null && bestRaceResult != null)
                    {
                        sItem.SetCupIndex(norm.GetCupIndex(bestRaceResult));
                    }

                    sItem.UpdatePreview();
                }
            }
        }

    }

    /// <summary>
    /// Modes without their own title key, such as the event, show the title state with no text.
    /// </summary>
    public void RefreshTopPanel(RaceMode mode)
    {
        switch (mode)
        {
            case RaceMode.Drift:
                ShowTopPanel(ETopPanelState.Title, LocalizationKeys.singlemode_dirft.Localized());
                break;
            case RaceMode.TimeAttack:
                ShowTopPanel(ETopPanelState.Title, LocalizationKeys.singlemode_timeattack.Localized());
                break;
            case RaceMode.Freeride:
                ShowTopPanel(ETopPanelState.Title, LocalizationKeys.singlemode_training.Localized());
                break;
            case RaceMode.XDS:
                ShowTopPanel(ETopPanelState.Title, LocalizationKeys.singlemode_xds.Localized());
                break;
            default:
                ShowTopPanel(ETopPanelState.Title);
                break;
        }
    }

    /// <summary>
    /// Linear search over every row and slot; returns null when the id is not listed in the current
    /// mode.
    /// </summary>
    TrackSubItem FindTrackSubItem(int trackId)
    {
        foreach (var item in tracksList.items)
        {
            foreach (var sItem in item.subItems)
            {
                if (sItem != null && sItem.track.id == trackId)
                    return sItem;
            }
        }

        return null;
    }

    /// <summary>
    /// Falls back to the first row and its first column when the id is not listed. An empty list
    /// still gets selectedIndex 0.
    /// </summary>
    void SetSelection(int trackId)
    {
        ClearSelection();
        TrackSubItem foundSubItem = FindTrackSubItem(trackId);
        if (foundSubItem != null)
        {
            SetSelectionFromSubItem(foundSubItem);
        }
        else
        {
            // Default select
            tracksList.selectedIndex = 0;
            if (tracksList.items.Count > 0)
                tracksList.items[0].selectionIndex = 0;
        }
    }

    /// <summary>
    /// Returns null when nothing is selected, or when the selected row has no selected entry.
    /// </summary>
    public TrackSubItem GetSelection()
    {
        if (tracksList.selectedIndex > -1)
            return tracksList.GetSelectedItem()?.GetSelectedSubItem();

        return null;
    }

    void SetTrackInfo(int trackId)
    {
        SetTrackInfo(FindTrackSubItem(trackId));
    }

    /// <summary>
    /// Fills the detail panel from one entry and moves the list selection onto it; a null entry
    /// only hides the panel.
    /// </summary>
    public void SetTrackInfo(TrackSubItem trackInfo)
    {
        visibleDetailPanel.value = trackInfo != null;
        if (visibleDetailPanel.value)
        {
            isReverse.value = trackInfo.isReverse;
            trackInfo?.UpdatePreview();

            trackName.value = trackInfo.name;
            goldLimit.value = trackInfo.goldLimit;
            // Frees the previous minimap before loading the new one, so textures do not pile up
            // while the player navigates.
            UnloadResources();

            m_textureSprite = UIUtils.LoadUITexture("NewUI/Sprites/Icons/Tracks/Minimaps/" + trackInfo.track.largeIcon);
            spriteTrack.value = UIUtils.CreateSprite(m_textureSprite);

            silverLimit.value = trackInfo.silverLimit;
            bronzeLimit.value = trackInfo.bronzeLimit;
            // Empty results, and results containing "---", are shown as blank.
            bestResult.value = string.IsNullOrEmpty(trackInfo.bestResult) || trackInfo.bestResult.Contains("---") ? "" : trackInfo.bestResult;

            cupsLevel.value = trackInfo.cupIndex;
            if (cupsLevel.value < 1)
                cupsLevel.value = 4;

            ClearSelection();
            SetSelectionFromSubItem(trackInfo);
        }
    }

    /// <summary>
    /// -1 marks no selection, both for the list and for the column inside each row.
    /// </summary>
    public void ClearSelection()
    {
        tracksList.selectedIndex = -1;
        foreach (var item in tracksList.items)
        {
            item.selectionIndex = -1;
        }
    }

    /// <summary>
    /// Selects the entry's row, then its column. For example, the third entry of the second row
    /// gives selectedIndex 1 and selectionIndex 2.
    /// </summary>
    public void SetSelectionFromSubItem(TrackSubItem subItem)
    {
        tracksList.selectedIndex = tracksList.items.IndexOf(subItem.parentItem);
        for (var i = 0; i < subItem.parentItem.subItems.Length; ++i)
        {
            if (subItem.parentItem.subItems[i] == subItem)
            {
                subItem.parentItem.selectionIndex = i;
                break;
            }
        }
    }

    void UnloadResources()
    {
        spriteTrack.value = null;
        UIUtils.UnloadTex(m_textureSprite);
    }

    /// <summary>
    /// Only an unlocked selection is stored as the last race mode for that track and as
    /// lastTrackId.
    /// </summary>
    void UpdateByLockedState()
    {
        if (m_selectedTrackId.HasValue && !IsLockedTrack(m_selectedTrackId))
        {
            m_prefs.stats.SetLastRaceModeForTrack(m_selectedTrackId.Value, raceMode);
            m_prefs.globals.lastTrackId = m_selectedTrackId.HasValue ? m_selectedTrackId.Value : -1;
        }
    }

    /// <summary>
    /// Treated as locked when the id, the services or the track are missing. A DLC unlock or the
    /// installed free-content DLC unlocks the track; otherwise it is locked by a required level
    /// above the player's or by a stored lock state.
    /// </summary>
    bool IsLockedTrack(int? id)
    {
        if (!id.HasValue)
            return true;
        if (m_model == null || m_prefs == null)
            return true;
        Track track = m_model.GetById<Track>(id.Value);
        if (track == null)
            return true;

        if (m_prefs.locks.IsTrackUnlockedByDLC(id.Value))
            return false;

        if (GameOverlay.Overlay.instance.IsDLCInstalled(GameOverlay.DLCCode.FreeContent))
        {
            return false;
        }

        return track.requiredLevel > m_prefs.playerProfile.level || m_prefs.locks.GetTrackLockState(id.Value) == true;
    }

    public void SetSelectedItemId(int? id)
    {
        m_selectedTrackId = id;
        UpdateByLockedState();
    }

    /// <summary>
    /// Records the id first. In subconfiguration mode it only opens the configuration screen for
    /// the selected entry's scene.
    /// </summary>
    public void DoLoadRace(int? id)
    {
        SetSelectedItemId(id);

        if (m_subconfigsMode)
        {
            var info = GetSelection();
            owner
            .HideStackAndPush<UISelectorTrackMetaConfigContext>()
            .Setup(LocalizationService.Localize(info.track.name), info.track.scene, raceMode)
            ;
            return;
        }

        var trackInfo = GetSelection();
        if (trackInfo != null)
        {
            // Looks up the entry's own configuration; if none is found, a normal local race is
            // loaded at the end of the method.
            var configMeta = TrackLayout.Data.TrackMetaDB.GetConfig(trackInfo.track.scene, trackInfo.track.configuration, raceMode);
            if (configMeta != null)
            {
                m_prefs.globals.lastMetaConfig = configMeta;

                var curVisual = m_prefs.carSettings.GetVisualForCar(lastCarId);

                // Ids in this literal array switch the car's visual to winter tires and show a
                // notice; every other id switches them off. The visual is saved back for lastCarId
                // before loading.
                if (new int[] { 37, 38 }.Contains(id.Value))
                {
                    GUICommonGodVoice.ShowText(LocalizationKeys.tires_changed_to_winter_type.Localized());

                    curVisual.winterTires = true;
                }
                else
                {
                    curVisual.winterTires = false;
                }

                m_prefs.carSettings.SetVisualForCar(lastCarId, curVisual);

                States.State<LoadRaceState>().LoadLocalRace(configMeta.data);
                SoundController.Play2DUISound(SoundSample.RaceStart);
                return;
            }
        }

        States.State<LoadRaceState>().LoadLocalRace(LoadRaceState.StartArgs.LoadingType.Normal);
        SoundController.Play2DUISound(SoundSample.RaceStart);
    }

    public void OnClickClose()
    {
        Hide();
    }

    /// <summary>
    /// Confirms through the selected entry's double-click handler, so the gamepad and the pointer
    /// share one path.
    /// </summary>
    public void OnSelect()
    {
        if (tracksList.selectedIndex > -1)
        {
            var subItem = tracksList.GetSelectedItem()?.GetSelectedSubItem();
            if (subItem == null)
                return;
            subItem.OnDoubleClick();
        }
    }

    /// <summary>
    /// Each move is made by the list, which returns the newly focused entry; that entry refreshes
    /// the detail panel and the selection.
    /// </summary>
    [GameHotkey(GameInput.ActionType.NavUp, false, true)]
    public void NavigationUp()
    {
        SetTrackInfo(tracksList.NavigationUp());
    }

    [GameHotkey(GameInput.ActionType.NavDown, false, true)]
    public void NavigationDown()
    {
        SetTrackInfo(tracksList.NavigationDown());
    }

    [GameHotkey(GameInput.ActionType.NavLeft, false, true)]
    public void NavigateLeft()
    {
        SetTrackInfo(tracksList.NavigationLeft());
    }

    [GameHotkey(GameInput.ActionType.NavRight, false, true)]
    public void NavigateRight()
    {
        SetTrackInfo(tracksList.NavigationRight());
    }
}


/// <summary>
/// Screen for choosing one configuration of a scene; Setup must be called to fill it, as in
/// UISelectorTrackContext.DoLoadRace.
/// </summary>
public class UISelectorTrackMetaConfigContext : BaseBindingBehaviourTarget
{
    public readonly Property<string> trackName = new StringProperty();
    public readonly Property<string> configName = new StringProperty();

    public RaceMode raceMode { get; private set; } = RaceMode.Freeride;
    public string sceneName = "";

    public TrackMetaConfigSelectorList tracksList;
    List<TrackConfigMetaItem> m_trackList = new List<TrackConfigMetaItem>();

    public GameObject previewNode;

    public GameObject rewardList;
    public Transform rewardPrefab;

    public GameObject bestFirstList;
    public GameObject bestSecondList;
    public Transform bestPrefab;

    GamePrefs m_prefs;

    /// <summary>
    /// Stores the scene and mode, then rebuilds the list, which also shows the first configuration.
    /// </summary>
    public void Setup(string trackName, string sceneName, RaceMode raceMode)
    {
        this.trackName.value = trackName;
        this.sceneName = sceneName;
        this.raceMode = raceMode;

        ReloadTracks();
    }

    /// <summary>
    /// Prefs are resolved here, before the base activation runs.
    /// </summary>
    protected override void OnActivate()
    {
        m_prefs = DependencyInjector.Resolve<GamePrefs>();

        base.OnActivate();

        BringForwardByDepth();

        ShowBottomPanel(new ActionHintData[] {
            new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = OnClickClose },
            new ActionHintData { hint = LocalizationKeys.nav_hint_select.Localized(), type = GameInput.ActionType.NavSelectBtnA, action = OnSelect }
        });

        if (!owner.IsActive<UIBackgroundContext>())
            owner.Add<UIBackgroundContext>();
    }

    /// <summary>
    /// After rebuilding, it shows the current selection, or the first item when nothing is
    /// selected.
    /// </summary>
    void ReloadTracks(bool fillVisualList = true)
    {
        m_trackList.Clear();
        m_trackList = GetItemList();
        if (fillVisualList)
        {
            tracksList.Clear();
            tracksList.AddRange(m_trackList);
            tracksList.RecalcList();
        }

        SetTrackInfo(GetSelection());
    }

    /// <summary>
    /// One item per configuration the metadata gives for this scene and mode, in that order.
    /// </summary>
    protected List<TrackConfigMetaItem> GetItemList()
    {
        var list = new List<TrackConfigMetaItem>();

        var configs = TrackLayout.Data.TrackMetaDB.GetConfigList(sceneName, raceMode);

        foreach (var config in configs)
        {
            list.Add(new TrackConfigMetaItem(this, config));
        }

        return list;
    }

    void SetSelection(int trackId)
    {
        for (int i = 0; i < tracksList.GetCount(); ++i)
        {
            var item = tracksList.items[i];
        }
    }

    /// <summary>
    /// Falls back to the first item when nothing is selected, and returns null only when the list
    /// is empty.
    /// </summary>
    public TrackConfigMetaItem GetSelection()
    {
        if (tracksList.selectedIndex > -1)
            return tracksList.GetSelectedItem();

        if(tracksList.GetCount() > 0)
            return tracksList.GetItem(0);

        return null;
    }


    /// <summary>
    /// Rebuilds rewards and top scores, then selects the item. For a null item the name is blank
    /// and the preview is left as it was.
    /// </summary>
    public void SetTrackInfo(TrackConfigMetaItem trackInfo)
    {
        UpdateRewardList(trackInfo);
        UpdateBestLists(trackInfo);

        tracksList.selectedIndex = tracksList.IndexOf(trackInfo);

        var name = "";
        if (trackInfo != null)
        {
            name = trackInfo.meta.GetLocalizedName();

            // The layout data is loaded into the shared controller before the preview is attached
            // under previewNode.
            TrackLayout.Behaviours.TrackLayoutController.instance.SetDataRAW(trackInfo.meta.data);
            TrackLayout.Behaviours.TrackLayoutController.instance.BindPreview(previewNode.transform);
        }

        configName.value = name;
    }

    /// <summary>
    /// Old reward nodes are always cleared; new ones are made only when there is an item and a
    /// prefab.
    /// </summary>
    void UpdateRewardList(TrackConfigMetaItem trackInfo)
    {
        if (rewardList)
            UIUtils.DestroyChildren(rewardList.transform);

        if (trackInfo == null || rewardPrefab == null)
            return;

        // The prefab stays inactive as a template; each clone is activated after it is created.
        rewardPrefab.gameObject.SetActive(false);

        foreach (var r in trackInfo.meta.GetRewardListFor(raceMode))
        {
            var item = UnityExtensions.GetOrAddComponent<RewardItemNode>(GameObject.Instantiate(rewardPrefab, rewardList.transform, false).gameObject);
            item.gameObject.SetActive(true);

            item.FillFrom(r);
        }
    }

    /// <summary>
    /// Both top lists are cleared first and stay empty if there is no item, no prefab or no stored
    /// stat.
    /// </summary>
    void UpdateBestLists(TrackConfigMetaItem trackInfo)
    {
        if(bestFirstList)
            UIUtils.DestroyChildren(bestFirstList.transform);
        if (bestSecondList)
            UIUtils.DestroyChildren(bestSecondList.transform);

        if (trackInfo == null || bestPrefab == null)
            return;

        // Stats are looked up under a key built from the configuration, the mode and the scene.
        var key = trackInfo.meta.EncodeName(raceMode, sceneName);

        bestPrefab.gameObject.SetActive(false);

        if (!m_prefs.stats.xdsRaceTop.TryGetValue(key, out var stat))
            return;

        {
            int pos = 0;
            // Positions start at 1 because pos is incremented before use.
            foreach (var r in stat.firstRaceTop)
            {
                var item = UnityExtensions.GetOrAddComponent<BestItemNode>(GameObject.Instantiate(bestPrefab, bestFirstList.transform).gameObject);
                item.gameObject.SetActive(true);

                item.FillFrom(++pos, r);
            }
        }


        {
            int pos = 0;
            foreach (var r in stat.secondRaceTop)
            {
                var item = UnityExtensions.GetOrAddComponent<BestItemNode>(GameObject.Instantiate(bestPrefab, bestSecondList.transform).gameObject);
                item.gameObject.SetActive(true);

                item.FillFrom(++pos, r);
            }
        }
    }
    /// <summary>
    /// One reward row: its score threshold is formatted as an XDS result string, with coins and
    /// experience as plain numbers.
    /// </summary>
    private class RewardItemNode : BaseBindingBehaviourTarget
    {
        public StringProperty points = new StringProperty();
        public StringProperty exp = new StringProperty();
        public StringProperty coins = new StringProperty();

        public void FillFrom(TrackLayout.Data.RewardNode reward)
        {
            points.value = DriftControllerXDS.ConvertScoresToResultString(reward.value);
            coins.value = reward.coinsReward.ToString();
            exp.value = reward.expReward.ToString();
        }
    }

    /// <summary>
    /// One top-score row: a 1-based position and the score formatted as an XDS result string.
    /// </summary>
    private class BestItemNode : BaseBindingBehaviourTarget
    {
        public StringProperty points = new StringProperty();
        public StringProperty pos = new StringProperty();

        public void FillFrom(int pos,  float points)
        {
            this.pos.value = pos.ToString();
            this.points.value = DriftControllerXDS.ConvertScoresToResultString(points);
        }
    }

    bool IsLockedTrack(int? id)
    {
        return false;
    }

    
    /// <summary>
    /// Stores the configuration as lastMetaConfig before loading the race from its data.
    /// </summary>
    public void LoadTrack(TrackConfigMetaItem trackInfo)
    {
        m_prefs.globals.lastMetaConfig = trackInfo.meta;
        States.State<LoadRaceState>().LoadLocalRace(trackInfo.meta.data);
        SoundController.Play2DUISound(SoundSample.RaceStart);
    }

    public void OnClickClose()
    {
        Hide();
    }

    public void OnSelect()
    {
        if (tracksList.selectedIndex > -1)
        {
            var item = tracksList.GetSelectedItem();
            if (item == null)
                return;
            item.OnDoubleClick();
        }
    }

    /// <summary>
    /// Stops at the first item without wrapping; the list and panel change only when the selection
    /// moves.
    /// </summary>
    [GameHotkey(GameInput.ActionType.NavLeft, false, false)]
    public void NavigateLeft()
    {
        if(tracksList.selectedIndex > 0)
        {
            --tracksList.selectedIndex;
            SetTrackInfo(tracksList.GetSelectedItem());
        }
    }

    /// <summary>
    /// Stops at the last item without wrapping.
    /// </summary>
    [GameHotkey(GameInput.ActionType.NavRight, false, false)]
    public void NavigateRight()
    {
        if (tracksList.selectedIndex < tracksList.GetCount() - 1)
        {
            ++tracksList.selectedIndex;
            SetTrackInfo(tracksList.GetSelectedItem());
        }
    }
}
