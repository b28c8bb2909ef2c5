/*
 * Runs the garage screen, where the player browses owned and catalog cars, sees the selected car's
 * info and opens the customization, setup and dyno screens. Activation hides the background,
 * applies DLC money, turns on camera rotation and zoom, shows the 3D car and switches to the
 * garage category. It then subscribes to car-change, overlay and catalog-selection events, and
 * OnDeactivate removes those subscriptions and panels again. Each time the 3D view's selected car
 * changes, the bound properties are refilled from it. Picking a car in the catalog runs event,
 * DLC, level, lock and money checks, then either selects the car or offers a purchase.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Binding;
using Binding.Base;
using DB;
using DB.Meta;
using DI;
using GameOverlay;
using TrackLayout.Data;
using UI;
using UnityEngine;

public class UIGarageContext : BaseBindingBehaviourTarget
{
    /// <summary>
    /// Navigation buttons. On activation the first one is selected, but only when the array is not
    /// empty and nothing is selected yet.
    /// </summary>
    public ElementNavigate[] buttonsNavigate;

    /// <summary>
    /// Indexed by car class minus one, so class 1 uses element 0. classColors uses the same
    /// indexing and is not bounds-checked.
    /// </summary>
    public Sprite[]         classGradients;
    public Color[]          classColors;

    /// <summary>
    /// Source of the selected car, its lock and DLC info and the 3D model visibility; every
    /// property refresh reads from it.
    /// </summary>
    [ContextDependency] private GarageCar3dViewContext m_car3dView;
    public GarageCar3dViewContext car3dView => m_car3dView;

    [Dependency] private GamePrefs       m_prefs;
    [Dependency] private BaseModel       m_baseModel;
    [Dependency] private PlayerCarFactory m_carFactory;

    /// <summary>
    /// Found with FindObjectOfType on each activation and may be null. Zoom stays on while this
    /// screen is active, and the component is enabled only in the garage category.
    /// </summary>
    private CameraRotation m_cameraRotation;

    public GamePrefs prefs => m_prefs;
    public PlayerCarFactory carFactory => m_carFactory;

    /// <summary>
    /// Header switcher holding the previous/next car actions. SwitchToGarage fills it once, when
    /// its list is empty.
    /// </summary>
    public  SwitcherActions      switcherActions = new SwitcherActions();
    /// <summary>
    /// Starts as Catalog, but OnActivate calls SwitchToGarage, so the garage is what shows.
    /// Selection and GoToBack branch on this value.
    /// </summary>
    public readonly Property<int> indexCategory = new IntProperty { value = (int)ECategory.Catalog };

    public readonly Property<string> carName  = new StringProperty();
    public readonly Property<string> carClass = new StringProperty();
    public readonly Property<Sprite> spriteClassGradient = new SpriteProperty();
    public readonly Property<string> profileName      = new StringProperty();
    public readonly Property<string> coinFactor       = new StringProperty();

    public readonly Property<bool> isShowUnlock    = new BoolProperty();
    public readonly Property<bool> isShowUnlockDLC = new BoolProperty();
    public readonly Property<bool> isLockedByLevel = new BoolProperty();

    public readonly Property<int>    requiredLevel = new IntProperty();
    public readonly Property<int>    moneyType     = new IntProperty();
    public readonly Property<string> cost          = new StringProperty();

    public readonly Property<string> dlcName       = new StringProperty();

    /// <summary>
    /// Filled as "ico_" plus the lower-cased profile name, so "ico_" alone when the car has no
    /// profile.
    /// </summary>
    public readonly StringProperty setupIcon       = new StringProperty();
                                                

    protected override void OnActivate()
    {
        base.OnActivate();

        owner.Hide<UIBackgroundContext>();

        m_prefs.money.ApplyDLCMoney();

        // The rotation context is added only when it exists but its GameObject is inactive.
        var rotation = owner.Get<UI.UICameraRotationContext>();
        if (rotation != null && !rotation.gameObject.activeSelf)
            owner.Add<UI.UICameraRotationContext>();

        m_cameraRotation = FindObjectOfType<CameraRotation>();
        if (m_cameraRotation != null)
        {
            m_cameraRotation.useZoom = true;
        }

        m_car3dView.Set3DModelVisible(true);

        // The category and panels are set before the handlers are attached. The handler is then
        // called once directly so the properties are filled without waiting for a change event.
        SwitchToGarage();

        m_car3dView.SelectedCarChangedEvent += OnCarChangedHandler;

        OnCarChangedHandler();

        GameEvents.OnOverlayStateChanged += OnOverlayStateChangedHander;

        m_carsCatalog                    =  owner.Get<UICarsCatalogContext>();
        // Removing the handler before adding it keeps repeated activations on the same catalog
        // from calling SelectedCarCatalog twice.
        m_carsCatalog.onSelectionCarAction -= SelectedCarCatalog;
        m_carsCatalog.onSelectionCarAction += SelectedCarCatalog;

        if (buttonsNavigate.Length > 0 && selectedItem == null)
        {
            buttonsNavigate[0].Select();
        }

        BringForwardByDepth();

        UpdateEventInfo();
    }

    private UICarsCatalogContext m_carsCatalog;
    private EventSettings        m_eventSettings;

    /// <summary>
    /// Number of tracks taking part in the event. It is computed only while it is zero, so a count
    /// of zero is recomputed on every activation.
    /// </summary>
    int m_eventsTracksCount = 0;

    /// <summary>
    /// SmoothDamp state used by Update to ease the shown car's steering toward m_targetSteer.
    /// </summary>
    float m_smoothVelo;
    float m_targetSteer;
    float m_currentSteer;

    /// <summary>
    /// Loads the event settings once by resource name and counts the eligible event tracks. It then
    /// marks the event complete when the pumpkin goal is met and the locked-track list has one
    /// entry per eligible track.
    /// </summary>
    private void UpdateEventInfo()
    {
        if (m_eventSettings == null)
        {
            m_eventSettings = Resources.Load<EventSettings>("HalloweenEventSettings");
        }

        if (m_eventsTracksCount == 0)
        {
            foreach (var i in m_baseModel.QueryAll<DB.Meta.Track>())
            {
                // Only the enabled, visible "Default" configuration of a track counts, and only if
                // its scene has at least one HalloweenEvent configuration.
                if (i.configuration != "Default" || !i.enabled || i.hidden)
                    continue;

                if (TrackMetaDB.GetConfigList(i.scene, RaceMode.HalloweenEvent).Count == 0)
                    continue;

                m_eventsTracksCount++;
            }
        }

        // Example: 4 eligible tracks and maxCountPumpkins 10. The player needs at least 10
        // pumpkins and exactly 4 entries in halloweenLocksTracks. The halloweenComplete flag keeps
        // the stat from being incremented again on later activations.
        if (!m_prefs.eventsData.halloweenComplete && m_prefs.eventsData.pumpkinsCount >= m_eventSettings.maxCountPumpkins && m_prefs.eventsData.halloweenLocksTracks.Count == m_eventsTracksCount)
        {
            m_prefs.eventsData.halloweenComplete = true;
            StatsManager.IncStat(StatsManager.EStats.HalloweenWin);
        }
    }

    /// <summary>
    /// Undoes OnActivate: zoom off, handlers removed, rotation and catalog contexts hidden, model
    /// hidden and panels cleared.
    /// </summary>
    protected override void OnDeactivate()
    {
        if (m_cameraRotation != null)
        {
            m_cameraRotation.useZoom = false;
        }

        if (m_carsCatalog != null)
        {
            m_carsCatalog.onSelectionCarAction -= SelectedCarCatalog;
        }

        GameEvents.OnOverlayStateChanged -= OnOverlayStateChangedHander;

        owner.Hide<UI.UICameraRotationContext>();

        m_car3dView.Set3DModelVisible(false);

        HideTopPanel();
        HideBottomPanel();

        m_carsCatalog?.Hide();

        m_car3dView.SelectedCarChangedEvent -= OnCarChangedHandler;

        base.OnDeactivate();
    }

    /// <summary>
    /// Each frame reads the car's current steer, damps it toward the target with a 0.2 s smoothing
    /// time and writes it back. Nothing happens while no race car is loaded.
    /// </summary>
    private void Update()
    {
        if (m_car3dView != null)
        {
            var racecar = m_car3dView.GetRaceCar();
            
            if (racecar != null)
            {
                m_currentSteer = Mathf.SmoothDamp(racecar.carX.GetSteer(), m_targetSteer, ref m_smoothVelo, 0.2f);
                racecar.carX.SetSteer(m_currentSteer, false);
            }
        }
    }

    /// <summary>
    /// Looks up the profile assigned to the selected car in the preferences. Returns an empty
    /// string when no car is selected or the profile id is not in the database.
    /// </summary>
    private string GetProfileName()
    {
        var carId = m_car3dView.GetCarId();
        if (carId != null)
        {
            var profilId  = m_prefs.carSettings.GetProfileIdForCar(carId.Value);
            var profile = m_baseModel.GetById<PlayerCarProfile>(profilId);
            if (profile != null)
                return profile.name;
        }

        return "";
    }

    /// <summary>
    /// Copies the selected car's name, class, profile, coin factor and icon into the bound
    /// properties. The coin factor doubles as the class number.
    /// </summary>
    private void UpdateInfo()
    {
        var car = m_car3dView.selectedCarData;

        carName.value  = car.name;
        carClass.value = FormatClassCar(car);

        profileName.value = GetProfileName();

        coinFactor.value = car.coinsFactor.ToString(CultureInfo.InvariantCulture);
        // Only the upper bound is checked. Example: coinsFactor 3 with 5 gradients picks index 2;
        // coinsFactor 6 leaves the previous sprite in place.
        if (car.coinsFactor <= classGradients.Length)
            spriteClassGradient.value = GetClassGradient(car);

        setupIcon.value = $"ico_{GetProfileName().ToLower()}";
    }

    /// <summary>
    /// F0 rounds to a whole number, so 3 becomes "class 3".
    /// </summary>
    public string FormatClassCar(float classCar) => $"class {classCar:F0}";
    public string FormatClassCar(PlayerCar   car) => FormatClassCar(car.coinsFactor);

    /// <summary>
    /// The cast truncates before subtracting one, so class 1 maps to index 0 and class 5 to index
    /// 4.
    /// </summary>
    public Sprite GetClassGradient(float classCar) => classGradients[(int)classCar-1];
    public Sprite GetClassGradient(PlayerCar   car) => GetClassGradient(car.coinsFactor);

    public Color GetClassColor(float classCar) => classColors[(int)classCar-1];
    public Color GetClassColor(PlayerCar   car) => GetClassColor(car.coinsFactor);

    private void ClearUnlcokItems()
    {
        isShowUnlock.value     = false;
        isShowUnlockDLC.value = false;
    }
    
    /// <summary>
    /// A car without DLC shows the currency unlock with its currency type and formatted cost. A DLC
    /// car shows only the DLC unlock, and only while that DLC is not installed.
    /// </summary>
    private void SetupUnlockButtons(GarageCar3dViewContext.CarLockedInfo info)
    {
        if(info.dlcCode == DLCCode.NONE)
        {
            isShowUnlock.value   = info.locked;
            isShowUnlockDLC.value= false;
            moneyType.value = (int)info.currencyType;
            cost.value       = UIUtils.MoneyToString(info.cost);
        }
        else
        {
            isShowUnlock.value    = false;
            isShowUnlockDLC.value = !Overlay.instance.IsDLCInstalled(info.dlcCode);
        }
    }

    /// <summary>
    /// Values written to the inherited integer state: Default is 0, CarLocked is 1.
    /// </summary>
    enum EStateType
    {
        Default,
        CarLocked
    }

    /// <summary>
    /// Clears the unlock flags first so a previous car's buttons do not remain. It then works out
    /// whether the selected car is locked by level, by currency or DLC, or not at all.
    /// </summary>
    private void UpdateLockedInfo()
    {
        ClearUnlcokItems();
        if (m_car3dView.IsSelected())
        {
            var unlockInfo = m_car3dView.GetCarLockedInfo();
            var dlcCode    = m_car3dView.GetDLCCode();

            requiredLevel.value = m_prefs.globals.gameFeaturesRequiredLevels[m_car3dView.AsGameFeature()];

            // The level lock applies only to cars with no DLC code that are not unlocked by DLC,
            // and only while the player's level is below the requirement.
            isLockedByLevel.value = dlcCode == DLCCode.NONE && !Customization.CarPartDatabase.IsCarUnlockedByDLC(m_car3dView.GetCarId().Value) 
                                    && m_prefs.playerProfile.level < requiredLevel.value;

            // The level lock takes priority: no unlock buttons are set up and the DLC name is
            // cleared.
            if (isLockedByLevel.value)
            {
                state      = (int)EStateType.CarLocked;
                dlcName.value = "";
            }
            else
            {
                if (unlockInfo.locked)
                {
                    SetupUnlockButtons(unlockInfo);
                    state      = (int)EStateType.CarLocked;
                }
                else
                    state      = (int)EStateType.Default;

                dlcName.value = dlcCode == DLCCode.NONE ? "" : Overlay.instance.GetDLCName(dlcCode);
            }
        }
        else
        {
            state      = (int)EStateType.Default;
        }
    }

    /// <summary>
    /// Returns the id of the first track, in query order, whose defaultLocked is false, or -1 if
    /// every track is locked by default. The dyno entries use it when no last track is stored.
    /// </summary>
    public int FindDefaultUnlockedTrackId()
    {
        foreach (var track in m_baseModel.QueryAll<Track>())
        {
            if (!track.defaultLocked)
                return track.id;
        }

        return -1;
    }

    #region Callbacks
    private void OnCarChangedHandler()
    {
        UpdateInfo();
    }

    /// <summary>
    /// The overlay info is ignored. Any overlay change, such as a DLC install, just refreshes the
    /// car info.
    /// </summary>
    private void OnOverlayStateChangedHander(GameEvents.OverlayStateInfo info)
    {
        OnCarChangedHandler();
    }

    #endregion

    #region Actions

    public void GoToCustomize()
    {
        Hide();
        owner.Push<UIBodyCustomizationContext>();
    }

    public void GoToPaint()
    {
        Hide();
        owner.Push<UIPaintCustomizationContext>();
    }

    public void GoToDesign()
    {
        Hide();
        owner.Push<UIDesignMenuContext>();
    }
    
    public void GoToSetup()
    {
        Hide();
        owner.Push<UISetupsContext>();
    }

    /// <summary>
    /// Unlike GoToDyno, this does not check the profile before opening the dyno stand.
    /// </summary>
    public void GoToOldDyno()
    {
        Hide();
        if (m_prefs.globals.lastTrackId == -1)
            m_prefs.globals.lastTrackId = FindDefaultUnlockedTrackId();

        owner.Push<UIDynostandContext>();
    }

    /// <summary>
    /// False when no car is selected or its profile is missing. Otherwise the dyno stand decides
    /// from the profile name and its dyno info.
    /// </summary>
    private bool IsCanEnterToDyno()
    {
        var carId = m_car3dView.GetCarId();
        if (carId != null)
        {
            var profileId = m_prefs.carSettings.GetProfileIdForCar(carId.Value);
            var profile = m_baseModel.GetById<PlayerCarProfile>(profileId);
            if (profile != null)
                return UIDynostandContext.IsCanDynoAdjust(profile.name, profile.dynoInfo);
        }

        return false;
    }

    public void GoToDyno()
    {
        // When the dyno is not allowed, a hint is shown and the garage stays open.
        if (!IsCanEnterToDyno())
        {
            GUICommonGodVoice.ShowText(LocalizationKeys.garage_hint_profile_dyno_stock.Localized());
            return;
        }
        Hide();
        if (m_prefs.globals.lastTrackId == -1)
            m_prefs.globals.lastTrackId = FindDefaultUnlockedTrackId();

        owner.Push<UIDynostandContext>();
    }

    /// <summary>
    /// In the garage this submits the focused element. In the catalog it forwards to the catalog's
    /// selected sub-item, and the null-conditional calls make this a no-op when there is no catalog
    /// or no sub-item.
    /// </summary>
    public void Selection()
    {
        if (indexCategory.value == (int) ECategory.Garage)
        {
            SubmitCurrentSelected();
        }
        else
        {
            m_carsCatalog?.GetSelectionSubItem()?.DoSelectionCarAction();
        }
    }

    /// <summary>
    /// Garage goes back to the main menu; catalog returns to the garage. Any other category value
    /// does nothing.
    /// </summary>
    public void GoToBack()
    {
        switch((ECategory)indexCategory.value)
        {
            case ECategory.Garage:
                Hide();
                owner.Push<UIMainMenuContext>();
                break;
            
            case ECategory.Catalog:
                SwitchToGarage();
                BringForwardByDepth();
                break;
        }
    }

    public void SelectNextCar()
    {
        // Switching is ignored while the main menu is active or while the current car is missing
        // or still loading. The Unity object conversion treats a null or destroyed car as false.
        if(!owner.IsActive<UIMainMenuContext>()        &&
           m_car3dView.GetRaceCar()                    &&
           m_car3dView.GetRaceCar().isLoaded)
        {
            m_car3dView.SelectNextCar();
            // Highlights the Next header entry so the switcher shows which way the player moved.
            switcherActions.Select((int)AdditionalActions.Next);
        }
    }

    public void SelectPrevCar()
    {
        if(!owner.IsActive<UIMainMenuContext>()   &&  
           m_car3dView.GetRaceCar()               &&
           m_car3dView.GetRaceCar().isLoaded)
        {
            m_car3dView.SelectPrevCar();
            switcherActions.Select((int)AdditionalActions.Prev);
        }
    }

    public void SwitchToCatalog()
    {
        SwitchTo((int)ECategory.Catalog);
        UpdateInfo();
    }

    /// <summary>
    /// Sets the garage category and title, fills the prev/next switcher only once and highlights
    /// its element area.
    /// </summary>
    public void SwitchToGarage()
    {
        SwitchTo((int)ECategory.Garage);

        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.garage_window_title.Localized());

        if (switcherActions.listActions.Count == 0)
        {
            switcherActions.AddActions(
                new HeaderActionData
                {
                    text   = LocalizationKeys.garage_switch_prev_car.Localized(),
                    action = SelectPrevCar
                },
                new HeaderActionData
                {
                    text   = LocalizationKeys.garage_switch_next_car.Localized(),
                    action = SelectNextCar
                }
            );
        }

        switcherActions.Select((int)AdditionalActions.Elements);
        
        BringForwardByDepth();
    }

    /// <summary>
    /// Stores the category first so bindings and later Selection and GoToBack calls see it. Both
    /// categories bind B to GoToBack and A to Selection.
    /// </summary>
    public void SwitchTo(int index)
    {
        indexCategory.value = index;

        switch((ECategory)index)
        {
            case ECategory.Garage:
                // The garage hides the catalog, shows the 3D model and turns camera rotation back
                // on.
                owner.Hide<UICarsCatalogContext>();
                ShowTopPanel(ETopPanelState.Title, LocalizationKeys.garage_window_title.Localized());
                m_car3dView.Set3DModelVisible(true);
                if (m_cameraRotation)
                    m_cameraRotation.enabled = true;
                ShowBottomPanel(new ActionHintData
                                {
                                    hint   = LocalizationKeys.nav_hint_goto_back.Localized(),
                                    type   = GameInput.ActionType.NavCancelBtnB,
                                    action = GoToBack
                                },
                                new ActionHintData
                                {
                                    hint   = LocalizationKeys.nav_hint_select.Localized(),
                                    type   = GameInput.ActionType.NavSelectBtnA,
                                    action = Selection
                                });
                break;

            case ECategory.Catalog:
                ShowTopPanel(ETopPanelState.Title, LocalizationKeys.catalog_title.Localized());
                // The catalog reference is replaced by the result of Add, so later calls work on
                // the instance added here.
                m_carsCatalog = owner.Add<UICarsCatalogContext>();
                m_carsCatalog?.BringForwardByDepth();
                m_car3dView.Set3DModelVisible(false);
                if (m_cameraRotation)
                    m_cameraRotation.enabled = false;
                ShowBottomPanel(new ActionHintData
                                {
                                    hint   = LocalizationKeys.nav_hint_goto_back.Localized(),
                                    type   = GameInput.ActionType.NavCancelBtnB,
                                    action = GoToBack
                                },
                                new ActionHintData
                                {
                                    hint   = LocalizationKeys.nav_hint_select.Localized(),
                                    type   = GameInput.ActionType.NavSelectBtnA,
                                    action = Selection
                                });
                break;
        }
    }

    /// <summary>
    /// Selects the car in the 3D view by id, then returns to the garage category.
    /// </summary>
    private void SelectCar(PlayerCar car)
    {
        car3dView.SelectCarById(car.id);
        SwitchToGarage();
    }

    /// <summary>
    /// Tries each route in order and stops at the first that applies: content already available and
    /// unlocked by DLC, event car, DLC car, level too low, already unlocked, not enough coins, and
    /// finally the purchase dialog.
    /// </summary>
    private void SelectedCarCatalog(GarageCatalogSubItemController item)
    {
        var car = item.car;
        var requiredLevel = prefs.globals.gameFeaturesRequiredLevels[car.AsGameFeature()];

        // Shortcut that selects at once when both the event content is available and the car is
        // unlocked by DLC.
        if (Singleton<GameplayEvents>.instance.IsContentAvailable(car.eventCode) && Customization.CarPartDatabase.IsCarUnlockedByDLC(car.id))
        {
            SelectCar(car);
            return;
        }
        
        if (car.eventCode != GameEventCode.Unknown)
        {
            if (!Singleton<GameplayEvents>.instance.IsContentAvailable(car.eventCode))
            {
                Singleton<GameplayEvents>.instance.ShowEventDialog(owner);
            }
            else
            {
                SelectCar(car);
            }
        }
        else if (car.dlcCode != DLCCode.NONE)
        {
            var ol = Overlay.instance;
            if (!ol.IsDLCInstalled(car.dlcCode))
            {
                ol.ShowBuyDLCPage(car.dlcCode);
            }
            else
            {
                SelectCar(car);
            }
        }
        else if (prefs.playerProfile.level < requiredLevel)
        {
            UIMessageBox.ShowHint(LocalizationKeys.locked_level_message_track.LocalizedFormat(requiredLevel), owner: owner);
        }
        else if (!prefs.locks.GetCarLockState(car.id))
        {
            SelectCar(car);
        }
        else if (prefs.money.coins < car.cost)
        {
            UIMessageBox.ShowHint(LocalizationKeys.not_enough_money.Localized(), owner: owner);
        }
        else
        {
            // Buy performs a coin unlock transaction. Only the analytics log depends on its
            // result; selecting the car, refilling the catalog and posting the story follow either
            // way.
            var btns = new List<DialogButtonData>();
            btns.Add(new DialogButtonData
            {
                action = () =>
                {
                    var currencyType = ECurrencyType.Coins;
                    if (DependencyInjector.Resolve<TransactionManager>().TryToPerformUnlockTransaction(TransactionManager.UnlockType.Car,
                                                                                                       car.id,
                                                                                                       car.cost,
                                                                                                       currencyType))
                    {
                        if(!Application.isEditor)
                            GameAnalyticsService.LogUnlockCar(car.name);
                    }
                    SelectCar(car);
                    
                    m_carsCatalog.FillCatalogList();

                    ActivityFeedService.ProcessStory(ActivityFeedService.StoryType.BuyCar, car.name);
                },
                text = LocalizationKeys.ShopBuy.Localized()
            });
            btns.Add(new DialogButtonData
            {
                action = () => { },
                text   = LocalizationKeys.Cancel.Localized()
            });
            // A negative discounted price means there is no subscription price, so only Buy and
            // Cancel are offered.
            if (item.discountedPrice.value < 0)
            {
                UIMessageBox.ShowDialog(LocalizationKeys.message_buy_track.LocalizedFormat(car.name, item.cost.value), btns.Last()?.action, btns.ToArray());
            }
            else
            {
                // Inserting at index 1 gives the order Buy, Subscription, Cancel, so btns.Last()
                // stays Cancel and serves as the dialog's dismiss action.
                btns.Insert(1, new DialogButtonData
                {
                    action = () => { owner?.HideStackAndPush<UISubscriptionContext>(); },
                    text = LocalizationKeys.subscription_title.Localized()
                });
                UIMessageBox.ShowDialog(LocalizationKeys.buy_element_with_subscription_price.LocalizedFormat(car.name, item.cost.value, item.discountedPrice.value),
                                        btns.Last()?.action, btns.ToArray());
            }
        }
    }
    #endregion // Actions
}
