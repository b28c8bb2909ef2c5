/*
 * Runs the car tuning screen for the player's last-used car. Activation gets a race car: a new one
 * in dyno mode, or the garage 3D view's car otherwise. It builds category header actions from the
 * profile's dyno controller list and fills two parameter lists for the chosen category: separated
 * controllers on top, the rest below. Edits go into profileInfoPreview, a copy of the saved
 * controller values, which ApplyChanges applies to the car. Saved values change only when the user
 * confirms on exit. Hotkeys move the selection across and between the lists, and Update eases the
 * front wheels toward a steer target that the selected parameter picks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Binding.Base;
using PelvaLix;
using DB;
using DI;
using PrefsModels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIDynostandContext : Binding.Base.BaseBindingBehaviourTarget
{
    /// <summary>
    /// Which parameter list has focus: TopLine is m_topListParams and BottomLine is
    /// m_bottomListParams.
    /// </summary>
    public enum ENavLayer
    {
        TopLine, 
        BottomLine
    }

    [Dependency]
    private GamePrefs m_prefs;

    [Dependency]
    private DB.BaseModel m_model;

    [Dependency]
    private PlayerCarFactory m_carFactory;

    [ContextDependency]
    private GarageCar3dViewContext m_car3dView;

    /// <summary>
    /// One view model per non-null controller of the profile, across all categories, whereas the
    /// two lists get only the current category's items. ResetCategory walks this list.
    /// </summary>
    private List<DynoParamsItemViewModel> m_items = new List<DynoParamsItemViewModel>();

    /// <summary>
    /// Set by Reselect. Update clears it once the steer is within 0.001 of m_targetSteer.
    /// </summary>
    private bool m_steerChanging;

    /// <summary>
    /// SmoothDamp velocity. It is carried across frames so the easing stays continuous.
    /// </summary>
    private float m_smoothVelo;

    /// <summary>
    /// Either 0 (straight) or ±1 (full lock), chosen in Reselect.
    /// </summary>
    private float m_targetSteer;

    /// <summary>
    /// Last steer written by Update. ApplyChanges writes it again after applying the profile to the
    /// car.
    /// </summary>
    private float m_currentSteer;

    /// <summary>
    /// DB record for the current car and profile. Its dynoInfo.controllers list defines the
    /// categories and items, and an item's position in that list becomes its id.
    /// </summary>
    private DB.Meta.PlayerCarProfile m_playerCarProfile;

    private DynoMenuState m_dynoState;

    private const int MaxPlatesCount = 8;

    private const float MinCameraHeight = 0.05f;

    private const float MaxCameraHeight = 0.4f;

    public ProfilesInfo.Profile profileInfo { get; private set; }

    /// <summary>
    /// Working copy that holds the edits. It is cleared on deactivate and rebuilt or taken from
    /// DynoRaceModeState in SpawnCar.
    /// </summary>
    public ProfilesInfo.Profile profileInfoPreview { get; private set; }

    public int profileId { get; private set; }

    public int carId { get; private set; }

    public RaceCar userCar { get; private set; }

    private float m_entryTime;

    public readonly Binding.Base.Property<string> categoryFilterTitle = new Binding.StringProperty();

    public readonly Binding.Base.Property<bool> suspensionHintsVisible = new Binding.BoolProperty(false);

    /// <summary>
    /// Localization keys for category headers. Enum value i uses entry i - 1, so the order must
    /// follow the enum from value 1 on; value 0 has no header.
    /// </summary>
    private string[] m_headers = new string[]
    {
        "car_profile_category_caption_suspension",
        "car_profile_category_caption_wheels",
        "car_profile_category_caption_engine",
        "car_profile_category_caption_transmission",
        "car_profile_category_caption_brakes"
    };

    private ENavLayer m_navLayer;

    [SerializeField]
    private DynoParamsList m_topListParams;

    [SerializeField]
    private DynoParamsList m_bottomListParams;

    public readonly Binding.Base.Property<bool> showInfo = new Binding.BoolProperty(false);

    /// <summary>
    /// True while RebuildParameters refills the lists. ApplyChanges does nothing while it is set.
    /// </summary>
    private bool m_rebuildingElements;

    public readonly Binding.Base.Property<bool> topListVisible = new Binding.BoolProperty(false);

    public readonly Binding.Base.Property<bool> bottomListVisible = new Binding.BoolProperty(false);

    public readonly Binding.Base.Property<string> titleParameter = new Binding.StringProperty();

    public readonly Binding.Base.Property<string> descriptionParameter = new Binding.StringProperty();

    public readonly Binding.Base.Property<bool> showEngineInfo = new Binding.BoolProperty(false);

    public readonly Binding.Base.Property<string> engineHp = new Binding.StringProperty();

    public readonly Binding.Base.Property<string> engineTorque = new Binding.StringProperty();

    public readonly Binding.Base.Property<string> engineSpeed = new Binding.StringProperty();

    public readonly Binding.Base.Property<string> engineAccel = new Binding.StringProperty();

    public readonly Binding.Base.Property<string> engineGraphMark1 = new Binding.StringProperty();

    public readonly Binding.Base.Property<string> engineGraphMark2 = new Binding.StringProperty();

    public readonly Binding.Base.Property<string> engineGraphMark3 = new Binding.StringProperty();

    public readonly Binding.Base.Property<string> frontCamberHint = new Binding.StringProperty();

    public readonly Binding.Base.Property<string> rearCamberHint = new Binding.StringProperty();

    public readonly Binding.Base.Property<string> frontToeHint = new Binding.StringProperty();

    public readonly Binding.Base.Property<string> rearToeHint = new Binding.StringProperty();

    /// <summary>
    /// Captured on activation. It decides where the car comes from and where exit and test drive
    /// lead.
    /// </summary>
    private bool m_isDynoStateCurrent;

    public PlayerCarFactory carFactory
    {
        get
        {
            return this.m_carFactory;
        }
    }

    public DB.BaseModel model
    {
        get
        {
            return this.m_model;
        }
    }

    /// <summary>
    /// Starts at enum value 0, which InitializeCategories never offers as a header.
    /// </summary>
    private CarProfile.CarProfileControllerType m_currentCategory;

    public CarProfile.CarProfileControllerType currentCategory
    {
        get
        {
            return this.m_currentCategory;
        }
    }

    /// <summary>
    /// The order is needed: SpawnCar sets carId and profileId, which InitializeCategories uses to
    /// find the DB profile. InitializeCategories then selects the first enabled category before
    /// ReloadItems refills the lists for it.
    /// </summary>
    protected override void OnActivate()
    {
        base.OnActivate();
        this.m_dynoState = States.State<DynoMenuState>();
        this.m_isDynoStateCurrent = States.current is DynoMenuState;
        this.SpawnCar();
        this.InitializeCategories();
        this.ReloadItems();
        // Binds B to exit, X to reset one parameter, expand to reset all, and Y to test drive. The
        // L2/R2 entries only show "-" and "+" hints with no action here.
        this.ShowBottomPanel(new ActionHintData[]
        {
            new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = new System.Action(this.NavigationCancel) },
            new ActionHintData { hint = LocalizationKeys.nav_hint_reset.Localized(), type = GameInput.ActionType.NavAdditional0BtnX, action = new System.Action(this.NavigationReset) },
            new ActionHintData { hint = LocalizationKeys.nav_hint_reset_all.Localized(), type = GameInput.ActionType.NavBtnExpand, action = new System.Action(this.NavigationResetAll) },
            new ActionHintData { hint = LocalizationKeys.nav_hint_goto_testdrive.Localized(), type = GameInput.ActionType.NavAdditional1BtnY, action = new System.Action(this.NavigationGoToTestDrive) },
            new ActionHintData { hint = "-", type = GameInput.ActionType.NavAdditionalPrevBtnL2, action = null },
            new ActionHintData { hint = "+", type = GameInput.ActionType.NavAdditionalNextBtnR2, action = null },
        });
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        // Dropping the preview means the next activation starts from saved values or from a stored
        // test-drive preview.
        this.profileInfoPreview = null;
    }

    /// <summary>
    /// Builds the preview with the same id and a new dictionary copied from the saved controllers,
    /// so later edits don't touch profileInfo.controllers. Applying it puts the car back to the
    /// saved setup.
    /// </summary>
    private void ResetPreview()
    {
        this.profileInfoPreview = new ProfilesInfo.Profile(this.profileInfo.id)
        {
            controllers = new Dictionary<string, float>(this.profileInfo.controllers),
        };
        this.userCar.ApplyAdvancedProfile(this.m_model, this.profileInfoPreview);
    }

    private void SpawnCar()
    {
        this.carId = this.m_prefs.globals.lastCarId;
        this.profileId = this.m_prefs.carSettings.GetProfileIdForCar(this.carId);

        // In garage mode the existing 3D model is shown and its car reused. In dyno mode a fresh
        // RaceCar is built from the car and profile ids.
        if (!this.m_isDynoStateCurrent)
            this.m_car3dView.Set3DModelVisible(true);

        this.userCar = m_isDynoStateCurrent ? this.m_carFactory.CreateRaceCar(this.carId, this.profileId, null) : this.m_car3dView.GetRaceCar();
        if (this.userCar == null)
        {
            return;
        }
        this.profileInfo = this.m_prefs.carSettings.GetProfileInfo(this.profileId);
        var raceModeState = States.State<DynoRaceModeState>();
        // A preview left by NavigationGoToTestDrive is used once: it is taken, cleared on the
        // race-mode state so later activations ignore it, and applied to the car.
        if (raceModeState.profileInfoPreview == null)
        {
            this.ResetPreview();
        }
        else
        {
            this.profileInfoPreview = raceModeState.profileInfoPreview;
            raceModeState.SetPreviewProfile(null);
            this.userCar.ApplyAdvancedProfile(this.m_model, this.profileInfoPreview);
            this.GetChangedVarsId();
        }

        // If a SetupCarDescUI exists anywhere in the scene, it is pointed at this car.
        var setupCarDesc = FindObjectOfType<SetupCarDescUI>();
        if(setupCarDesc)
            setupCarDesc.car = this.userCar;
    }

    private void Update()
    {
        if (this.m_steerChanging)
        {
            // Eases from the car's actual steer toward the target with a smoothing time of 0.2 s.
            // Starting from GetSteer keeps the easing correct if the steer was changed elsewhere.
            this.m_currentSteer = Mathf.SmoothDamp(this.userCar.carX.GetSteer(), this.m_targetSteer, ref this.m_smoothVelo, 0.2f);
            this.userCar.carX.SetSteer(this.m_currentSteer, false);
            // The threshold ends the easing. Without it SmoothDamp would keep writing the steer
            // every frame.
            if (Mathf.Abs(this.m_currentSteer - this.m_targetSteer) < 0.001f)
            {
                this.m_steerChanging = false;
            }
        }

        // Hints are refreshed every frame while the suspension category is shown.
        if (this.m_currentCategory == CarProfile.CarProfileControllerType.Suspension)
            UpdateSuspensionHints();
    }

    /// <summary>
    /// Reads wheels 0 and 2 for the front and rear values: the hub parent's local Y angle for toe
    /// and local Z angle for camber. DeltaAngle(0, a) maps the 0..360 Euler range to -180..180, so
    /// 358 shows as -2.00. Cars with fewer than 3 wheels are skipped.
    /// </summary>
    private void UpdateSuspensionHints()
    {
        if (this.userCar == null || this.userCar.carModel.carWheels.Length < 3)
            return;

        frontToeHint.value = Mathf.DeltaAngle(0, this.userCar.carModel.carWheels[0].hub.parent.localRotation.eulerAngles.y).ToString("N2");
        rearToeHint.value = Mathf.DeltaAngle(0, this.userCar.carModel.carWheels[2].hub.parent.localRotation.eulerAngles.y).ToString("N2");
        frontCamberHint.value = Mathf.DeltaAngle(0, this.userCar.carModel.carWheels[0].hub.parent.localRotation.eulerAngles.z).ToString("N2");
        rearCamberHint.value = Mathf.DeltaAngle(0, this.userCar.carModel.carWheels[2].hub.parent.localRotation.eulerAngles.z).ToString("N2");
    }

    private void InitializeCategories()
    {
        // Picks the profile whose id matches profileId among the DB profiles for this carId.
        this.m_playerCarProfile = this.m_model.QueryRecordsByColumnValue<DB.Meta.PlayerCarProfile>("carId", this.carId, x => x.carId == carId).Find(x => x.id == profileId);

        var actions = new List<HeaderActionData>();
        var enumValues = Enum.GetValues(typeof(CarProfile.CarProfileControllerType));
        // Starts at 1, skipping enum value 0. Only categories with at least one enabled controller
        // get a header.
        for (var i = 1; i < enumValues.Length; i++)
            if (UIDynostandContext.IsCategoryEnabled(this.m_playerCarProfile.dynoInfo, (CarProfile.CarProfileControllerType)i))
            {
                // The for variable i is shared by all iterations, so each lambda needs its own
                // copy. Without it, every header would select enumValues.Length, the value i has
                // after the loop.
                var indexType = i;
                actions.Add( new HeaderActionData
                {
                    text = LocalizationService.Localize(this.m_headers[i - 1]),
                    action = () => { this.SelectCategory((CarProfile.CarProfileControllerType)indexType); },
                });
            }

        ShowTopPanel(ETopPanelState.Actions, null, actions.ToArray());
        // The first enabled category is selected at once, so the screen opens with content.
        if(actions.Count > 0)
            actions[0].action.SafeCall();
    }

    private void RebuildParameters(CarProfile.CarProfileControllerType controllerType)
    {
        // Selecting the category already shown keeps the current lists, scroll and selection.
        if (this.m_currentCategory == controllerType)
        {
            return;
        }
        this.m_rebuildingElements = true;
        this.m_items.Clear();
        this.m_topListParams.Clear();
        this.m_bottomListParams.Clear();
        this.m_currentCategory = controllerType;
        // The title is built from the enum name lowercased with the invariant culture, so the
        // result doesn't depend on the device locale.
        this.categoryFilterTitle.value = LocalizationKeys.car_profile_category_caption_.FormatLocalized(this.m_currentCategory.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture));
        this.suspensionHintsVisible.value = controllerType == CarProfile.CarProfileControllerType.Suspension;
        this.ReloadItems();
        // The engine info panel and graph only belong to the engine category. The graph is rebuilt
        // only if it is assigned.
        if (controllerType == CarProfile.CarProfileControllerType.Engine)
        {
            this.showEngineInfo.value = true;
            if (this.m_engineGraph != null)
            {
                this.RebuildEngineGraph();
            }
        }
        else
        {
            this.showEngineInfo.value = false;
        }

        this.showInfo.value = false;
        // Lists are shown only if ReloadItems put something in them.
        this.topListVisible.value = this.m_topListParams.GetCount() > 0;
        this.bottomListVisible.value = this.m_bottomListParams.GetCount() > 0;
        this.m_rebuildingElements = false;
    }

    private void ReloadItems()
    {
        this.m_items.Clear();
        this.m_topListParams.Clear();
        this.m_bottomListParams.Clear();
        if (this.m_topListParams == null || this.m_bottomListParams == null)
        {
            GameLog.Print(AlertLevel.Error, "UI", "Not found lists for Dynostand parameters", null);
            return;
        }
        DynoParamsItemViewModel dynoParamsItemViewModel = null;
        // The item id is the controller's index in the DB list, and the sort key comes from the
        // controller.
        for (var i = 0; i < this.m_playerCarProfile.dynoInfo.controllers.Count; i++)
        {
            var profileController = this.m_playerCarProfile.dynoInfo.controllers[i];
            if (profileController != null)
            {
                dynoParamsItemViewModel = new DynoParamsItemViewModel(this, profileController, i, profileController.sort);
                this.m_items.Add(dynoParamsItemViewModel);
                // Controllers of the current category go to the top list if separated and to the
                // bottom list otherwise. Others stay only in m_items.
                if (profileController.separated && profileController.type == this.m_currentCategory)
                {
                    this.m_topListParams.AddItem(dynoParamsItemViewModel, false);
                }
                else if (!profileController.separated && profileController.type == this.m_currentCategory)
                {
                    this.m_bottomListParams.AddItem(dynoParamsItemViewModel, false);
                }
            }
        }

        // A non-empty list shorter than the other is padded with placeholders: null controller,
        // ids after the last real index, and int.MaxValue sort so they end up last. With top 2 and
        // bottom 5, top gets 3 placeholders. Equal lengths let up/down navigation keep the same
        // index. An empty list is not padded.
        if (this.m_topListParams.GetCount() > 0)
        {
            var num = Mathf.Max(this.m_topListParams.GetCount(), this.m_bottomListParams.GetCount());
            var count = this.m_playerCarProfile.dynoInfo.controllers.Count;
            var scrollRects = this.m_topListParams.GetCount();
            for (var j = 0; j < Mathf.Max(0, num - scrollRects); j++)
            {
                this.m_topListParams.AddItem(new DynoParamsItemViewModel(this, null, count + j, int.MaxValue), false);
            }
        }
        if (this.m_bottomListParams.GetCount() > 0)
        {
            var num = Mathf.Max(this.m_topListParams.GetCount(), this.m_bottomListParams.GetCount());
            var count = this.m_playerCarProfile.dynoInfo.controllers.Count;
            var scrollRects = this.m_bottomListParams.GetCount();
            for (var j = 0; j < Mathf.Max(0, num - scrollRects); j++)
            {
                this.m_bottomListParams.AddItem(new DynoParamsItemViewModel(this, null, count + j, int.MaxValue), false);
            }
        }
        // Scrolls both lists back to the start and clears old selections before sorting.
        // SetSelectedId then selects index 0 in the focused layer.
        this.m_topListParams.scrollRect.horizontalNormalizedPosition = 0f;
        this.m_bottomListParams.scrollRect.horizontalNormalizedPosition = 0f;
        this.m_topListParams.ClearSelection();
        this.m_bottomListParams.ClearSelection();
        this.m_topListParams.Sort ((DynoParamsItemViewModel item1, DynoParamsItemViewModel item2) =>
        {
            return item1.CompareTo(item2);
        });
        this.m_topListParams.RecalcList();
        this.m_bottomListParams.Sort((DynoParamsItemViewModel item1, DynoParamsItemViewModel item2) =>
        {
            return item1.CompareTo(item2);
        });
        this.m_bottomListParams.RecalcList();
        this.SetSelectedId(m_navLayer, 0);
    }

    /// <summary>
    /// Returns -1 for a layer it doesn't know.
    /// </summary>
    private int GetSelectedId(ENavLayer layerNav)
    {
        switch (layerNav)
        {
            case ENavLayer.TopLine:
                return this.m_topListParams.selectedIndex;
            case ENavLayer.BottomLine:
                return this.m_bottomListParams.selectedIndex;
        }
        return -1;
    }

    private DynoParamsItemViewModel GetSelectedItem(ENavLayer layerNav)
    {
        switch (layerNav)
        {
            case ENavLayer.TopLine:
                return this.m_topListParams.GetSelectedItem();
            case ENavLayer.BottomLine:
                return this.m_bottomListParams.GetSelectedItem();
        }
        return null;
    }

    private int GetItemsCount(ENavLayer layerNav)
    {
        switch (layerNav)
        {
            case ENavLayer.TopLine:
                return this.m_topListParams.GetCount();
            case ENavLayer.BottomLine:
                return m_bottomListParams.GetCount();
        }
        return 0;
    }

    /// <summary>
    /// The other list always ends at -1, so only one list shows a selection. Reselect then
    /// refreshes the title, description and steer target.
    /// </summary>
    private void SetSelectedId(ENavLayer layerNav, int newIndex)
    {
        switch (layerNav)
        {
            case ENavLayer.TopLine:
                this.m_bottomListParams.selectedIndex = newIndex;
                this.m_bottomListParams.selectedIndex = -1;
                this.m_topListParams.selectedIndex = newIndex;
                break;
            case ENavLayer.BottomLine:
                this.m_topListParams.selectedIndex = newIndex;
                this.m_topListParams.selectedIndex = -1;
                this.m_bottomListParams.selectedIndex = newIndex;
                break;
        }
        Reselect(layerNav);
    }

    /// <summary>
    /// Makes the given layer current and shows the selected item's text. If that list is empty and
    /// the other isn't, it moves focus to the other list. If both are empty, it clears the text. If
    /// nothing is selected, it selects index 0.
    /// </summary>
    private void Reselect(ENavLayer layerNav)
    {
        this.m_navLayer = layerNav;
        DynoParamsItemViewModel selected = null;
        switch (layerNav)
        {
            case ENavLayer.TopLine:
                if (this.m_topListParams.GetCount() == 0 && this.m_bottomListParams.GetCount() > 0)
                {
                    Reselect(ENavLayer.BottomLine);
                    return;
                }
                else if (this.m_topListParams.GetCount() == 0)
                {
                    titleParameter.value = "";
                    descriptionParameter.value = "";
                    return;
                }
                selected = this.m_topListParams.GetSelectedItem();
                if (selected == null)
                {
                    this.m_topListParams.selectedIndex = 0;
                    selected = this.m_topListParams.GetSelectedItem();
                }
                break;
            case ENavLayer.BottomLine:
                if (this.m_bottomListParams.GetCount() == 0 && this.m_topListParams.GetCount() > 0)
                {
                    Reselect(ENavLayer.TopLine);
                    return;
                }
                else if (this.m_bottomListParams.GetCount() == 0)
                {
                    this.titleParameter.value = "";
                    this.descriptionParameter.value = "";
                    return;
                }
                selected = this.m_bottomListParams.GetSelectedItem();
                if (selected == null)
                {
                    this.m_bottomListParams.selectedIndex = 0;
                    selected = this.m_bottomListParams.GetSelectedItem();
                }
                break;
        }
        this.titleParameter.value = selected.title;
        this.descriptionParameter.value = selected.description;
        var controller = selected.controller;
        if (controller != null)
        {
            // For these three parameters the wheels turn to full lock. InverseTransformPoint gives
            // the camera's position in car space, and the steer sign is the opposite of its local
            // x: camera at x = 2 gives -1. Mathf.Sign(0) is 1. Any other item straightens the
            // wheels to 0.
            if (controller.name.Equals("front_caster") || controller.name.Equals("front_ackerman") || controller.name.Equals("front_lock"))
            {
                var vector3 = userCar.transform.InverseTransformPoint (Camera.main.transform.position);
                var num2 = 1f * Mathf.Sign(-vector3.x);
                this.m_targetSteer = num2;
                this.m_steerChanging = true;
                return;
            }
        }
        this.m_targetSteer = 0f;
        this.m_steerChanging = true;
    }

    [SerializeField]
    private EngineGraph m_engineGraph;

    /// <summary>
    /// Fills the engine panel from the car's physics. Power is rounded and shown in hp. Torque is
    /// shown in lb-ft, then in N·m in brackets. Top speed is multiplied by 3.6, so 50 → 180 km/h.
    /// Acceleration time runs from 0 to 27.777779, which is 100 km/h on that same ×3.6 scale. The
    /// graph marks are 0, half and the full value SetCar returns: 8000 gives "0", "4000", "8000".
    /// </summary>
    public void RebuildEngineGraph()
    {
        if (this.m_engineGraph == null)
        {
            return;
        }
        PelvaLix.Car carX = this.userCar.carX;
        carX.CalcMaxPowerMaxTorque(out float power, out float num, out float torque, out float num2);
        this.engineHp.value = string.Format("{0} {1}", Mathf.RoundToInt(power), LocalizationKeys.car_profile_prm_units_hp.Localized());
        this.engineTorque.value = string.Format("{0} {1} {2} {3}", new object[]
        {
            Mathf.RoundToInt(PelvaLix.Car.ConvertNMtoLbFt(torque)),
            LocalizationKeys.car_profile_prm_units_lbft.Localized(),
            "(" + Mathf.RoundToInt(torque),
            LocalizationKeys.car_profile_prm_units_.FormatLocalized("n_m") + ")"
        });
        this.engineSpeed.value = string.Format("{0} {1}", Mathf.RoundToInt(carX.CalcTopSpeed() * 3.6f), LocalizationKeys.car_profile_prm_units_km_h.Localized());
        this.engineAccel.value = string.Format("{0:F2} {1}", carX.CalcAccelTime(0f, 27.777779f), LocalizationKeys.car_profile_prm_units_sec.Localized());
        float num4;
        this.m_engineGraph.SetCar(carX, out num4);
        this.engineGraphMark1.value = (num4 * 0f / 10f).ToString("F0");
        this.engineGraphMark2.value = (num4 * 5f / 10f).ToString("F0");
        this.engineGraphMark3.value = num4.ToString("F0");
    }

    /// <summary>
    /// A disabled category shows a message box instead of switching.
    /// </summary>
    private void SelectCategory(CarProfile.CarProfileControllerType controllerType)
    {
        if (UIDynostandContext.IsCategoryEnabled(this.m_playerCarProfile.dynoInfo, controllerType))
        {
            this.RebuildParameters(controllerType);
            return;
        }
        UIMessageBox.ShowMode0(LocalizationKeys.car_profile_window_category_disabled_text.Localized(), LocalizationKeys.car_profile_window_category_disabled_caption.Localized(), true, LocalizationKeys.Close.Localized(), null);
    }

    /// <summary>
    /// A profile named exactly "Stock" (case-sensitive) is never adjustable. Any other profile can
    /// be adjusted if some category from value 1 on has an enabled controller.
    /// </summary>
    public static bool IsCanDynoAdjust(string profileName, DB.Meta.PlayerCarProfile.DynoInfo dynoInfo)
    {
        if (profileName.Equals("Stock"))
        {
            return false;
        }
        var enumValues = Enum.GetValues(typeof(CarProfile.CarProfileControllerType));
        for (var i = 1; i < enumValues.Length; i++)
        {
            if (UIDynostandContext.IsCategoryEnabled(dynoInfo, (CarProfile.CarProfileControllerType)i))
            {
                return true;
            }
        }
        return false;
    }

    private static bool IsCategoryEnabled(DB.Meta.PlayerCarProfile.DynoInfo dynoInfo, CarProfile.CarProfileControllerType controllerType)
    {
        // A category is enabled when any of its controllers has enabled set.
        return dynoInfo.controllers.Exists(x => x.type == controllerType && x.enabled);
    }

    /// <summary>
    /// Collects keys that exist on only one side or whose values differ exactly. Preview {a:1, b:2}
    /// against saved {b:3, c:4} gives {a, b, c}.
    /// </summary>
    private HashSet<string> GetChangedVarsId()
    {
        var result = new HashSet<string>();
        var dictionary1 = profileInfoPreview.controllers;
        var dictionary2 = this.profileInfo.controllers;
        foreach (var keyValuePair in dictionary1)
        {
            if (!dictionary2.TryGetValue(keyValuePair.Key, out var controllers) || keyValuePair.Value != controllers)
                result.Add(keyValuePair.Key);
        }

        foreach (var keyValuePair in dictionary2)
        {
            if (!dictionary1.ContainsKey(keyValuePair.Key))
                result.Add(keyValuePair.Key);
        }

        return result;
    }

    private void HandleExit()
    {
        // Removes preview entries that equal the controller's default within 1e-5 before
        // comparing. A parameter moved back to default then counts as unchanged when the saved
        // profile has no entry for it. Controllers with no changers are skipped.
        foreach (CarProfile.CarProfileController profileController in this.m_playerCarProfile.dynoInfo.controllers)
        {
            var value = 0.0f;
            if (profileController.changers.Count > 0)
            {
                if (profileInfoPreview.controllers.TryGetValue(profileController.name, out value) &&
                    Mathf.Abs(profileController.changers[0].EvaluatePhase(profileController.changers[0].defaultValue, false) - value) < 1e-05f)
                {
                    profileInfoPreview.controllers.Remove(profileController.name);
                }
            }
        }

        var changedVarsId = this.GetChangedVarsId();
        // With nothing changed there is no prompt and it goes straight to the garage.
        if (changedVarsId.Count == 0)
        {
            this.GotoGarage();
            return;
        }
        // Cancel keeps the user on the screen. Yes stores a copy of the preview, reports the
        // changed names, returns to the garage, plays a sound and saves prefs. No drops the edits
        // and returns.
        UIMessageBox.ShowComplexDialog(LocalizationKeys.car_profile_window_save_changes_text.Localized(), delegate()
        {
        }, LocalizationKeys.Cancel.Localized(), delegate()
        {
            this.m_prefs.carSettings.SetProfileInfo (profileId, profileInfoPreview.Copy());
            this.SendAnalytics(changedVarsId);
            this.GotoGarage();
            SoundController.Play2DUISound(SoundSample.ProSetup, 0.1f, 1f);
            BasePrefsModel.SaveAllQueries(false);
        }, LocalizationKeys.Yes.Localized(), delegate()
        {
            this.ResetPreview();
            this.GotoGarage();
        }, LocalizationKeys.No.Localized());
    }

    private void GotoGarage()
    {
        // Sends the time spent here: Time.time minus m_entryTime.
        GameAnalyticsService.DynoTime(Time.time - m_entryTime);

        // In dyno mode it returns to the garage state at the stored context and clears that field.
        // Otherwise it hides and pushes the garage context on the same owner.
        if (m_isDynoStateCurrent)
        {
            States.State<GarageGUIState>().GotoContext(this.m_dynoState.startContextOnExitToGarage);
            this.m_dynoState.startContextOnExitToGarage = null;
        }
        else
        {
            Hide();
            owner.Push<UIGarageContext>();
        }
    }

    private void SendAnalytics(ICollection<string> changedVars)
    {
        GameAnalyticsService.DynoChangedParams(changedVars);
        // Only a change to front_lock sends the extra wheel-angle event. Its value is the
        // preview's entry converted by the first changer's EvaluateValue times its multiplier, or
        // the changer's default value when the preview has no entry.
        var paramName = "front_lock";
        if (changedVars.Contains(paramName))
        {
            var carId = m_prefs.globals.lastCarId;
            var profileId = m_prefs.carSettings.GetProfileIdForCar (carId);
            var changer = this.m_model.QueryRecordsByColumnValue<DB.Meta.PlayerCarProfile>("carId", carId, x => x.carId == carId).Find( x => x.id == profileId)
                .dynoInfo.controllers.Find( x => x.name == paramName).changers[0];

            if (this.profileInfoPreview.controllers.TryGetValue(paramName, out var num))
            {
                num = (changer.EvaluateValue(num, false) * changer.multiplier);
            }
            else
            {
                num = changer.defaultValue;
            }
            GameAnalyticsService.DynoWheelAngel (m_model.GetNameById<DB.Meta.PlayerCar>(carId), num);
        }
    }

    /// <summary>
    /// Applies the whole preview to the car and resets the transmission. In the engine category it
    /// also refreshes the engine panel.
    /// </summary>
    public void ApplyChanges()
    {
        if (this.m_rebuildingElements)
        {
            return;
        }
        this.userCar.ApplyAdvancedProfile(this.m_model, this.profileInfoPreview);
        this.userCar.carX.ResetTransmission();
        if (this.currentCategory == CarProfile.CarProfileControllerType.Engine)
        {
            this.RebuildEngineGraph();
        }
        var selectedItem = GetSelectedItem(this.m_navLayer);
        if (selectedItem?.controller != null)
        {
            // A suspension item writes the eased steer again after the profile is applied. A
            // wheels item reloads the tyre visuals only when its first changer sets front or rear
            // tyre type.
            switch (selectedItem.controller.type)
            {
                case CarProfile.CarProfileControllerType.Suspension:
                    this.userCar.carX.SetSteer(this.m_currentSteer, false);
                    break;
                case CarProfile.CarProfileControllerType.Wheels:
                    if (selectedItem.controller.changers[0].parameter.type == DB.Meta.CarProfile.CarProfileParameterType.FrontTireType ||
                        selectedItem.controller.changers[0].parameter.type == DB.Meta.CarProfile.CarProfileParameterType.RearTireType)
                    {
                        this.carFactory?.visualManager?.LoadTyres(this.userCar, false);
                    }
                    break;
            }
        }

        this.UpdateLists();
    }

    /// <summary>
    /// Sets each real item in m_items to its default, then applies everything once.
    /// </summary>
    private void ResetCategory()
    {
        foreach(var item in this.m_items)
        {
            if (item.controller != null)
            {
                item.SetControllerValue(item.controller, this.GetControllerDefValue(item.controller));
                item.value = this.GetControllerDefValue(item.controller);
            }
        }

        this.ApplyChanges();
    }

    /// <summary>
    /// Puts the selected parameter back to its saved value, or to the default if the saved profile
    /// has none. ApplyChanges runs even when nothing is selected.
    /// </summary>
    private void RevertParameter()
    {
        var selectedItem = GetSelectedItem(this.m_navLayer);
        if (selectedItem != null && selectedItem.controller != null)
        {
            float num;
            if (!this.profileInfo.controllers.TryGetValue(selectedItem.controller.name, out num))
            {
                num = this.GetControllerDefValue(selectedItem.controller);
            }
            selectedItem.value = num;
        }
        this.ApplyChanges();
    }

    /// <summary>
    /// The default is the first changer's default value passed through EvaluatePhase. The
    /// controller needs at least one changer.
    /// </summary>
    private float GetControllerDefValue(CarProfile.CarProfileController profileController)
    {
        return profileController.changers[0].EvaluatePhase(profileController.changers[0].defaultValue, false);
    }

    /// <summary>
    /// Each item sits in only one list, so only one of the two lookups selects it.
    /// </summary>
    public void OnClick(DynoParamsItemViewModel item)
    {
        var num = this.m_topListParams.IndexOf(item);
        if (num >= 0)
        {
            this.SetSelectedId(UIDynostandContext.ENavLayer.TopLine, num);
        }
        num = this.m_bottomListParams.IndexOf(item);
        if (num >= 0)
        {
            this.SetSelectedId(UIDynostandContext.ENavLayer.BottomLine, num);
        }
    }

    public void OnDoubleClick(DynoParamsItemViewModel item)
    {
    }

    public void UpdateLists()
    {
        this.m_topListParams.UpdateList();
        this.m_bottomListParams.UpdateList();
    }

    [GameHotkey(GameInput.ActionType.NavUp, false, false)]
    public void NavigationUp()
    {
        var navLayer = this.m_navLayer;
        // Moves from the bottom list to the top and keeps the index. The padding in ReloadItems
        // makes that index exist in the top list.
        if (navLayer != ENavLayer.TopLine && navLayer == ENavLayer.BottomLine && this.m_topListParams.GetCount() > 0)
        {
            this.SetSelectedId (UIDynostandContext.ENavLayer.TopLine, this.m_bottomListParams.selectedIndex);
        }
    }

    [GameHotkey(GameInput.ActionType.NavDown, false, false)]
    public void NavigationDown()
    {
        switch (this.m_navLayer)
        {
            case UIDynostandContext.ENavLayer.TopLine:
                if (this.m_bottomListParams.GetCount() > 0)
                {
                    // Moves to the bottom list at the same index. Pressing down while on the
                    // bottom list does nothing.
                    this.SetSelectedId(UIDynostandContext.ENavLayer.BottomLine, this.m_topListParams.selectedIndex);
                    return;
                }
                break;
            case UIDynostandContext.ENavLayer.BottomLine:
                break;
            default:
                return;
        }
    }

    [GameHotkey(GameInput.ActionType.NavRight, false, true)]
    public void NavigationRight()
    {
        // Stops at the last item, placeholders included.
        var newIndex = this.GetSelectedId(this.m_navLayer) + 1;
        var itemsCount  = this.GetItemsCount(this.m_navLayer);
        if (newIndex >= itemsCount)
        {
            return;
        }
        this.SetSelectedId(this.m_navLayer, newIndex);
    }

    [GameHotkey(GameInput.ActionType.NavLeft, false, true)]
    public void NavigationLeft()
    {
        var newIndex = this.GetSelectedId(this.m_navLayer) - 1;
        if (newIndex < 0)
        {
            return;
        }
        this.SetSelectedId(this.m_navLayer, newIndex);
    }

    public void NavigationCancel()
    {
        HandleExit();
    }

    public void NavigationReset()
    {
        UIMessageBox.ShowQuestion(LocalizationKeys.dyno_ask_reset_single_to_default.Localized(), null, LocalizationKeys.Cancel.Localized(), delegate()
        {
            this.RevertParameter();
        }, LocalizationKeys.Ok.Localized());
    }

    public void NavigationResetAll()
    {
        UIMessageBox.ShowQuestion(LocalizationKeys.dyno_ask_reset_all_to_defaults.Localized(), null, LocalizationKeys.Cancel.Localized(), delegate()
        {
            this.ResetCategory();
        }, LocalizationKeys.Ok.Localized());
    }

    public void NavigationGoToTestDrive()
    {
        // The preview is stored so SpawnCar can pick it up on return. In dyno mode saves are
        // locked and the state changes directly. Otherwise the dyno track is loaded with
        // DynoRaceModeState as the target state.
        States.State<DynoRaceModeState>().SetPreviewProfile(this.profileInfoPreview);
        if (this.m_isDynoStateCurrent)
        {
            BasePrefsModel.LockSaves(true);
            States.Change<DynoRaceModeState>();
            return;
        }
        States.State<LoadRaceState>().LoadRaceCommon(new LoadRaceState.StartArgs(RaceMode.Dyno, States.State<DynoMenuState>().TrackSceneName, "Default", typeof(DynoRaceModeState), LoadRaceState.StartArgs.LoadingType.Normal, null), true);
    }
}
