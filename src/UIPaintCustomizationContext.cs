/*
 * Runs the garage paint screen. The player picks one of five categories (body, rims, spokes,
 * glass, smoke), edits up to three color layers and a material on a live 3D preview, and pays
 * coins before the changes are kept. Every edit goes into m_previewSettings and is drawn through
 * ApplyPreviewSettings. m_currentSettings is written from the preview when a purchase completes or
 * a reset is confirmed, and is then saved through CarVisualManager. Each category is a
 * BasePaintState subclass that maps ids and colors onto the shared settings and reads the shared
 * wheelMode. Pending purchases are collected per category in m_itemsToBuy by ColorChanger and
 * UpdateMaterialSelector, and CheckBuyColor settles them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Binding;
using Binding.Base;
using DB;
using DB.Meta;
using DG.Tweening;
using DI;
using UI;
using UI.Unlock;
using UI.Unlock.Items;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using WheelMode = UIBodyCustomizationContext.WheelMode;

/// <summary>
/// The slider handlers subscribed in Awake call ColorChanger on every property change. Three flags
/// decide what happens to such a change: m_changeColorInProgress lets it be drawn, m_needBuy
/// records it as a purchase, and m_categorySelected makes ColorChanger ignore it while a category's
/// values are being loaded.
/// </summary>
public class UIPaintCustomizationContext : BaseBindingBehaviourTarget
{
    /// <summary>
    /// Accepts an optional leading '#' followed by exactly six or eight hex digits. A '0x' prefix
    /// fails the match, even though HexToColor would strip it.
    /// </summary>
    private const string HEX_PATTERN = "^[#]?([A-Fa-f0-9]{6}|[A-Fa-f0-9]{8})$";
    private const float MAX_ALPHA    = 0.7f;

    /// <summary>
    /// The values double as indices. InitStates stores each state at the int of its value,
    /// modeIndex holds the selected value or -1, and the material navigation treats modeIndex 0 to
    /// 2 (Body, Rims, Spokes) as the categories that have materials.
    /// </summary>
    public enum EStateType
    {
        Body,
        Rims,
        Spokes,
        Glass,
        Smoke
    }

    #region StateActions

    /// <summary>
    /// A pending purchase for one category, kept in m_itemsToBuy. settings is assigned
    /// m_previewSettings, and GetBuyItem reads its ids when the purchase is made. The guids are
    /// filled only by ApplyFavoriteColor: prevGuid is the favorite recorded for the category
    /// before, and newGuid is the applied preset.
    /// </summary>
    public class ColorBuyMeta
    {
        public EStateType             settingsType;
        public CarVisualManager.VisualSettings settings;
        public Guid                   prevGuid;
        public Guid                   newGuid;
    }

    /// <summary>
    /// Strategy for one category. Subclasses say where their material id and colors live in the
    /// shared preview and current settings, which database table holds their material metadata, and
    /// how missing ids get defaults. All editing state lives on the owning context. A state
    /// instance holds its display data and, for smoke, the preview car handling.
    /// </summary>
    public abstract class BasePaintState
    {
        public string       buttonTemplateName;
        public Sprite       spriteIcon;

        private readonly UIPaintCustomizationContext m_context;

        public UIPaintCustomizationContext context => m_context;

        protected BasePaintState( UIPaintCustomizationContext context )
        {
            m_context = context;
        }

        public void ClearLastId()
        {
        }

        /// <summary>
        /// The material cost is a percentage of carCost, rounded to the nearest int. For example,
        /// carCost 20000 with a material cost of 15 gives 20000 * 0.15 = 3000. An id with no
        /// metadata costs 0.
        /// </summary>
        public int GetCostColor( int idMaterial, int carCost )
        {
            var materialData = GetColorData( idMaterial );
            if ( materialData != null ) {
                return Mathf.RoundToInt( carCost *  ( materialData.cost * 0.01f ) );
            }

            return 0;
        }

        public abstract EStateType GetStateType();

        protected abstract int GetDefaultColorId();

        public abstract bool IsLocked( int id );

        /// <summary>
        /// These accessors give the preview id for this state. The getters substitute a default
        /// when the preview has no id.
        /// </summary>
        protected abstract int? GetPreviewColorIdFromSource();
        protected abstract void SetPreviewColorIdToSource( int? id );
        protected abstract CarVisualTuningMeta GetColorData( int id );

        /// <summary>
        /// Returns the id currently held in m_currentSettings for this state, using the wheelMode
        /// axle for rims and spokes.
        /// </summary>
        public abstract int? GetEquipColorId();
        protected abstract void OnSetEquipColor( Color color, Color specularColor, Color duoColor );
        /// <summary>
        /// Implementations fill a missing id in the given settings with a default. They return true
        /// when they changed something and false when the id was already set.
        /// </summary>
        public abstract bool SetupAndSetDefaultColor( CarVisualManager.VisualSettings settings );

        /// <summary>
        /// Commits a color straight into m_currentSettings, not the preview, for this state's
        /// customization type. specularColor and duoColor are stored for the body only. Rims and
        /// spokes write the front axle, the rear axle or both, depending on wheelMode. Glass and
        /// smoke take just the id and the color. With redrawAndSave the settings are persisted
        /// through UpdatePreviewsAndSave.
        /// </summary>
        public void SetEquipColor( int? id, Color color, Color specularColor, Color duoColor, bool redrawAndSave = true )
        {
            var wheelMode = (WheelMode)m_context.wheelMode.value;

            switch ( UIPaintCustomizationContext.ConvertType( GetStateType() ) ) {
            case CarVisualManager.CustomizationType.BodyColor:
                m_context.m_currentSettings.colorId          = id;
                m_context.m_currentSettings.bodyColor        = color;
                m_context.m_currentSettings.bodySpecularColor = specularColor;
                m_context.m_currentSettings.bodyDuoColor = duoColor;
                break;
            case CarVisualManager.CustomizationType.GlassColor:
                m_context.m_currentSettings.glassColorId = id;
                m_context.m_currentSettings.glassColor   = color;
                break;
            case CarVisualManager.CustomizationType.RimColor:
                // Forward and Rear each enter one of the two branches. All enters both, so one id
                // and one color are copied to both axles.
                if ( wheelMode == WheelMode.Forward || wheelMode == WheelMode.All ) {
                    m_context.m_currentSettings.wheelRimColorFrontId = id;
                    m_context.m_currentSettings.wheelRimFrontColor   = color;
                }
                if ( wheelMode == WheelMode.Rear || wheelMode == WheelMode.All ) {
                    m_context.m_currentSettings.wheelRimColorRearId = id;
                    m_context.m_currentSettings.wheelRimRearColor   = color;
                }
                break;
            case CarVisualManager.CustomizationType.SpokesColor:
                if ( wheelMode == WheelMode.Forward || wheelMode == WheelMode.All ) {
                    m_context.m_currentSettings.wheelSpokeColorFrontId = id;
                    m_context.m_currentSettings.wheelSpokeFrontColor   = color;
                }
                if ( wheelMode == WheelMode.Rear || wheelMode == WheelMode.All ) {
                    m_context.m_currentSettings.wheelSpokeColorRearId = id;
                    m_context.m_currentSettings.wheelSpokeRearColor   = color;
                }
                break;
            case CarVisualManager.CustomizationType.SmokeColor:
                m_context.m_currentSettings.smokeColorId = id;
                m_context.m_currentSettings.smokeColor = color;
                break;
            }

            // Passing false leaves the change in m_currentSettings without saving it.
            if ( redrawAndSave ) {
                m_context.UpdatePreviewsAndSave();
            }
        }

        /// <summary>
        /// Checks that the material id exists in this state's metadata table and throws an
        /// exception naming the state and the id otherwise. The returned unlock item takes no
        /// fields from that metadata.
        /// </summary>
        public ColorUnlockItem MakeUnlockData( int materialId )
        {
            var data = GetColorData( materialId );
            if ( data == null ) {
                throw new Exception( $"Couldn't find {GetStateType()} color with id {materialId}" );
            }

            return new ColorUnlockItem();
        }

        /// <summary>
        /// Activate, Deactivate and Update are hooks. The context calls Activate at the end of
        /// ActivateState, Deactivate from DeactivateCurrentState, and Update every frame for the
        /// open state. Only SmokeState overrides them.
        /// </summary>
        public virtual void Activate()
        {
        }

        public virtual void Deactivate()
        {
        }

        public virtual void Update()
        {
        }
    }

    /// <summary>
    /// Body materials come from the CarColorMeta table. When the preview has no id, the car's
    /// defaultColorId is used.
    /// </summary>
    class BodyState : BasePaintState
    {
        public BodyState( UIPaintCustomizationContext context ) : base( context )
        {
        }

        public override EStateType GetStateType()
        {
            return EStateType.Body;
        }

        protected override int GetDefaultColorId()
        {
            return context.m_playerCar.defaultColorId;
        }

        public override bool IsLocked( int id )
        {
            return false;
        }

        protected override int? GetPreviewColorIdFromSource()
        {
            return context.m_previewSettings.colorId ?? context.m_playerCar.defaultColorId;
        }

        protected override void SetPreviewColorIdToSource( int? id )
        {
            var colorId = id ?? context.m_playerCar.defaultColorId;
            context.m_previewSettings.colorId = colorId;
        }

        protected override CarVisualTuningMeta GetColorData( int id )
        {
            return context.m_db.GetById<CarColorMeta>( id );
        }

        public override int? GetEquipColorId()
        {
            return context.m_currentSettings.colorId;
        }

        protected override void OnSetEquipColor( Color color, Color specularColor, Color duoColor )
        {
            context.m_currentSettings.bodyColor = color;
            context.m_currentSettings.bodySpecularColor = specularColor;
            context.m_currentSettings.bodyDuoColor      = duoColor;
        }

        public override bool SetupAndSetDefaultColor( CarVisualManager.VisualSettings settings )
        {
            if (settings.colorId == null) {
                settings.colorId = context.m_playerCar.defaultColorId;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Rims keep separate front and rear ids. Reads use the front id in Forward and All modes and
    /// the rear id in Rear mode, with 1 as the fallback when the id is unset.
    /// </summary>
    class RimsState : BasePaintState
    {
        public RimsState( UIPaintCustomizationContext context ) : base( context )
        {
        }

        public override EStateType GetStateType()
        {
            return EStateType.Rims;
        }

        protected override int GetDefaultColorId()
        {
            return context.m_playerCar.id;
        }

        public override bool IsLocked( int id )
        {
            return false;
        }

        protected override int? GetPreviewColorIdFromSource()
        {
            var wheelMode = (WheelMode)context.wheelMode.value;
            if ( wheelMode == WheelMode.Forward || wheelMode == WheelMode.All ) {
                return context.m_previewSettings.wheelRimColorFrontId ?? 1;
            }

            return context.m_previewSettings.wheelRimColorRearId ?? 1;
        }

        /// <summary>
        /// A null id becomes 1. All mode writes the same id to both axles.
        /// </summary>
        protected override void SetPreviewColorIdToSource( int? id )
        {
            var colorId = id ?? 1;
            var wheelMode = (WheelMode)context.wheelMode.value;
            if(wheelMode == WheelMode.Forward)
                context.m_previewSettings.wheelRimColorFrontId = colorId;
            else if(wheelMode == WheelMode.Rear)
                context.m_previewSettings.wheelRimColorRearId = colorId;
            else {
                context.m_previewSettings.wheelRimColorFrontId = colorId;
                context.m_previewSettings.wheelRimColorRearId  = colorId;
            }
        }

        protected override CarVisualTuningMeta GetColorData( int id )
        {
            return context.m_db.GetById<WheelRimColorMeta>( id );
        }

        public override int? GetEquipColorId()
        {
            var wheelMode = (WheelMode)context.wheelMode.value;
            if ( wheelMode == WheelMode.Forward || wheelMode == WheelMode.All ) {
                return context.m_currentSettings.wheelRimColorFrontId ?? 1;
            }

            return context.m_currentSettings.wheelRimColorRearId ?? 1;
        }

        protected override void OnSetEquipColor( Color color, Color specularColor, Color duoColor )
        {
            var wheelMode = (WheelMode)context.wheelMode.value;
            if ( wheelMode == WheelMode.Forward || wheelMode == WheelMode.All ) {
                context.m_currentSettings.wheelRimFrontColor = color;
            }
            if ( wheelMode == WheelMode.Rear || wheelMode == WheelMode.All ) {
                context.m_currentSettings.wheelRimRearColor = color;
            }
        }

        /// <summary>
        /// If either axle lacks an id, both are set to 1. A car with only a front id set therefore
        /// loses that id and gets 1 on both axles.
        /// </summary>
        public override bool SetupAndSetDefaultColor( CarVisualManager.VisualSettings settings )
        {
            if (settings.wheelRimColorFrontId == null || settings.wheelRimColorRearId == null) {
                settings.wheelRimColorFrontId = 1;
                settings.wheelRimColorRearId = 1;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Spokes mirror RimsState but read their materials from the WheelSpokeColorMeta table.
    /// </summary>
    class SpokesState : BasePaintState
    {
        public SpokesState( UIPaintCustomizationContext context ) : base( context )
        {
        }

        public override EStateType GetStateType()
        {
            return EStateType.Spokes;
        }

        protected override int GetDefaultColorId()
        {
            return context.m_playerCar.id;
        }

        public override bool IsLocked( int id )
        {
            return false;
        }

        protected override int? GetPreviewColorIdFromSource()
        {
            var wheelMode = (WheelMode)context.wheelMode.value;
            if ( wheelMode == WheelMode.Forward || wheelMode == WheelMode.All ) {
                return context.m_previewSettings.wheelSpokeColorFrontId ?? 1;
            }

            return context.m_previewSettings.wheelSpokeColorRearId ?? 1;
        }

        /// <summary>
        /// Forward and All modes write the front id, and Rear mode writes the rear id. A null id
        /// falls back to the car id here instead of 1.
        /// </summary>
        protected override void SetPreviewColorIdToSource( int? id )
        {
            var colorId = id ?? context.m_playerCar.id;
            var wheelMode = (WheelMode)context.wheelMode.value;
            if ( wheelMode == WheelMode.Forward || wheelMode == WheelMode.All ) {
                context.m_previewSettings.wheelSpokeColorFrontId = colorId;
            } else {
                context.m_previewSettings.wheelSpokeColorRearId = colorId;
            }
        }

        protected override CarVisualTuningMeta GetColorData( int id )
        {
            return context.m_db.GetById<WheelSpokeColorMeta>( id );
        }

        /// <summary>
        /// Unlike RimsState, a missing id is returned as null.
        /// </summary>
        public override int? GetEquipColorId()
        {
            var wheelMode = (WheelMode)context.wheelMode.value;
            if ( wheelMode == WheelMode.Forward || wheelMode == WheelMode.All ) {
                return context.m_currentSettings.wheelSpokeColorFrontId;
            }

            return context.m_currentSettings.wheelSpokeColorRearId;

        }

        protected override void OnSetEquipColor( Color color, Color specularColor, Color duoColor )
        {
            var wheelMode = (WheelMode)context.wheelMode.value;
            if ( wheelMode == WheelMode.Forward || wheelMode == WheelMode.All ) {
                context.m_currentSettings.wheelSpokeFrontColor = color;
            }
            if ( wheelMode == WheelMode.Rear || wheelMode == WheelMode.All ) {
                context.m_currentSettings.wheelSpokeRearColor = color;
            }
        }

        public override bool SetupAndSetDefaultColor( CarVisualManager.VisualSettings settings )
        {
            if (settings.wheelSpokeColorFrontId == null || settings.wheelSpokeColorRearId == null) {
                settings.wheelSpokeColorFrontId = 1;
                settings.wheelSpokeColorRearId = 1;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Glass reads its materials from GlassColorMeta and falls back to the car's
    /// defaultGlassColorId.
    /// </summary>
    class GlassState : BasePaintState
    {
        public GlassState( UIPaintCustomizationContext context ) : base( context )
        {
        }

        public override EStateType GetStateType()
        {
            return EStateType.Glass;
        }

        protected override int GetDefaultColorId()
        {
            return context.m_playerCar.defaultGlassColorId;
        }

        public override bool IsLocked( int id )
        {
            return false;
        }

        protected override int? GetPreviewColorIdFromSource()
        {
            return context.m_previewSettings.glassColorId ?? context.m_playerCar.defaultGlassColorId;
        }

        protected override void SetPreviewColorIdToSource( int? id )
        {
            var colorId = id ?? context.m_playerCar.defaultGlassColorId;
            context.m_previewSettings.glassColorId = colorId;
        }

        protected override CarVisualTuningMeta GetColorData( int id )
        {
            return context.m_db.GetById<GlassColorMeta>( id );
        }

        public override int? GetEquipColorId()
        {
            return context.m_currentSettings.glassColorId;
        }

        protected override void OnSetEquipColor( Color color, Color specularColor, Color duoColor )
        {
            context.m_currentSettings.glassColor = color;
        }

        public override bool SetupAndSetDefaultColor( CarVisualManager.VisualSettings settings )
        {
            if (settings.glassColorId == null) {
                settings.glassColorId = context.m_playerCar.defaultGlassColorId;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Besides handling colors, this state makes the preview car produce visible smoke while the
    /// category is open. It raises the smoke graphics level if it was 0 and turns the camera to the
    /// direction and elevation set on the context. It also disables auto clutch, sets clutch and
    /// viscoDiffCoef, and eases the engine rpm toward a target.
    /// </summary>
    private class SmokeState : BasePaintState
    {
        /// <summary>
        /// The Lerp factor is applied once per frame in Update, so the easing depends on frame
        /// rate. From 1000 rpm toward 5250, one frame gives 1000 + 0.8 * 4250 = 4400.
        /// </summary>
        private const float RpmChangeSpeed     = 0.8f;
        /// <summary>
        /// The target rpm as a percentage of engineRPMAtMaxTorque. 105 means 5% above it, so 5000
        /// gives 5250.
        /// </summary>
        private const byte  AdditionalRpmPersent = 105;

        private float m_targetCarRPM;
        private RaceCar m_raceCar;
        
        private GraphicsQuality m_graphicsQuality;
        /// <summary>
        /// True when smoke was at level 0 when this state activated and the state raised it.
        /// Deactivate uses this to know it must switch smoke back off.
        /// </summary>
        private bool m_smokeDisabled;
        /// <summary>
        /// The enumerator is created in Activate and started only in Deactivate. The coroutine
        /// handle marks a switch-off that a later Activate can cancel.
        /// </summary>
        private Coroutine m_switchOffSmokeCoroutine;
        private IEnumerator m_switchOffSmokeEnumerator;

        public SmokeState( UIPaintCustomizationContext context ) : base( context )
        {
        }

        public override EStateType GetStateType()
        {
            return EStateType.Smoke;
        }
        
        /// <summary>
        /// Does nothing unless rotateCameraOnSmokeSelection is set. Otherwise the camera rotates to
        /// the configured direction and elevation over rotationDurationOnSmokeSelection seconds.
        /// </summary>
        private void StartCameraRotationBySmoke()
        {
            if ( context.rotateCameraOnSmokeSelection ) {
                var position = new CameraRotation.SphCoord
                {
                    direction = context.directionToRotateToOnSmokeSelection,
                    elevation = context.elevationToRotateToOnSmokeSelection
                };
                context.m_cameraRotationContext.cameraRotation.RotateToPositionResetCenterAndDistance( position, context.rotationDurationOnSmokeSelection, false );
            }
        }

        protected override int GetDefaultColorId()
        {
            return context.m_playerCar.defaultSmokeColorId;
        }

        public override bool IsLocked( int id )
        {
            return false;
        }

        protected override int? GetPreviewColorIdFromSource()
        {
            return context.m_previewSettings.smokeColorId ?? context.m_playerCar.defaultSmokeColorId;
        }

        protected override void SetPreviewColorIdToSource( int? id )
        {
            var colorId =
                id
                ?? context.m_playerCar.defaultSmokeColorId;
            context.m_previewSettings.smokeColorId = colorId;
        }

        protected override CarVisualTuningMeta GetColorData( int id )
        {
            return context.m_db.GetById<SmokeColorMeta>( id );
        }

        public override int? GetEquipColorId()
        {
            return context.m_currentSettings.smokeColorId;
        }

        protected override void OnSetEquipColor( Color color, Color specularColor, Color duoColor )
        {
            context.m_currentSettings.smokeColor = color;
        }

        public override bool SetupAndSetDefaultColor( CarVisualManager.VisualSettings settings )
        {
            if (settings.smokeColorId == null) {
                settings.smokeColorId = context.m_playerCar.defaultSmokeColorId;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The car view may still be loading. The car setup therefore runs either right away or
        /// from CarViewLoadedEvent, and Deactivate unsubscribes in both cases.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            if (context.m_car3dView.IsCarViewCreated()) {
                ActivateOnCarViewLoaded();
            } else {
                context.m_car3dView.CarViewLoadedEvent += ActivateOnCarViewLoaded;
            }

            m_graphicsQuality = DependencyInjector.Resolve<GraphicsQuality>();
            // If a switch-off is still pending from the last Deactivate, it is cancelled and the
            // level is set straight to 0. The check below then sees smoke as off and raises it
            // again.
            if (m_switchOffSmokeCoroutine != null) {
                m_switchOffSmokeCoroutine = null;
                TimeController.StopNow( m_switchOffSmokeEnumerator );
                m_graphicsQuality.smokeLevel = 0;
            }
            m_smokeDisabled = m_graphicsQuality.smokeLevel == 0;
            if (m_smokeDisabled) {
                // 3 is the level applied while this state is open.
                m_graphicsQuality.smokeLevel = 3;
            }

            m_switchOffSmokeEnumerator = SwitchOffSmokeCoroutine();
        }
        
        /// <summary>
        /// Runs once the race car exists: it turns the camera and prepares the drivetrain. The
        /// target rpm is engineRPMAtMaxTorque * 105 / 100, so 6000 gives 6300.
        /// </summary>
        private void ActivateOnCarViewLoaded()
        {
            StartCameraRotationBySmoke();
            m_raceCar = context.m_car3dView.GetRaceCar();
            m_raceCar.carX.autoClutch = false;
            m_raceCar.carX.clutch     = 0f;
            m_raceCar.carX.viscoDiffCoef = 30f;
            m_targetCarRPM = m_raceCar.carX.engineRPMAtMaxTorque * ( AdditionalRpmPersent / 100f );
        }
        
        /// <summary>
        /// Waits two seconds of unscaled time before setting smoke back to 0, so the wait still
        /// ends when Time.timeScale is 0.
        /// </summary>
        private IEnumerator SwitchOffSmokeCoroutine()
        {
            yield return new WaitForSecondsRealtime( 2f );
            m_graphicsQuality.smokeLevel = 0;
        }

        /// <summary>
        /// Starts the delayed switch-off only if this state raised the smoke level and it is still
        /// above 0. The rpm is zeroed and the car reference dropped so that Update stops driving
        /// the engine.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            context.m_car3dView.CarViewLoadedEvent -= ActivateOnCarViewLoaded;

            if ( m_smokeDisabled && m_graphicsQuality.smokeLevel > 0 ) {
                m_switchOffSmokeCoroutine = TimeController.StartNow( m_switchOffSmokeEnumerator );
            }

            if ( m_raceCar != null ) {
                m_raceCar.carX.rpm = 0f;
                m_raceCar = null;
            }
        }

        /// <summary>
        /// Eases the engine rpm toward m_targetCarRPM every frame until Deactivate clears
        /// m_raceCar.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if ( m_raceCar == null )
                return;
            var rpm = m_raceCar.carX.rpm;
            rpm = Mathf.Lerp( rpm, m_targetCarRPM, RpmChangeSpeed );
            m_raceCar.carX.rpm = rpm;
        }
    }

    #endregion

    #region Binding

    /// <summary>
    /// Resolved in OnActivate. Methods that read prefs need the context to have been activated
    /// first.
    /// </summary>
    public GamePrefs prefs { get; private set; }
    /// <summary>
    /// -1 means the category list is shown, and 0 to 4 is the selected EStateType. OnEnable hooks
    /// UpdateTopPanel and UpdateBottomPanel to changes of this value.
    /// </summary>
    public readonly Property<int> modeIndex = new IntProperty( -1 );
    /// <summary>
    /// Which axle rim and spoke edits target, stored as an int and cast to WheelMode.
    /// ToggleWheelMode cycles it through 0, 1 and 2.
    /// </summary>
    public readonly Property<int> wheelMode = new IntProperty( (int)WheelMode.All );
    /// <summary>
    /// The highlighted category while modeIndex is -1.
    /// </summary>
    public readonly Property<int> navCategoryIndex = new IntProperty();
    /// <summary>
    /// Index of the selected row in m_colorChangers, moved by NavigationUp and NavigationDown and
    /// wrapped by CheckChanger.
    /// </summary>
    public readonly Property<int> navigationIndex = new IntProperty();
    /// <summary>
    /// While true, up/down navigation and smooth-slide edits are ignored, and left/right move
    /// through m_colorPresets.
    /// </summary>
    public readonly Property<bool> favoritesMode = new BoolProperty();
    public readonly Property<int> navFavColorsIndex = new IntProperty();

    /// <summary>
    /// Set from the race car's vinylsNotSupport in OnActivate. When it is true, SelectCategory
    /// refuses to open Body.
    /// </summary>
    private BoolProperty m_paintBodyNotSupport = new BoolProperty( false );

    #endregion

    #region Data

    /// <summary>
    /// All CarColorMeta rows, loaded in Awake. UpdateMaterialSelector looks up materialIndex here
    /// to get the displayed material name, whatever the category.
    /// </summary>
    private List<CarColorMeta> m_materialsCar = new List<CarColorMeta>();
    /// <summary>
    /// The color changer rows under this object. Awake numbers them by position so the ids sent
    /// through clickAction match array indices.
    /// </summary>
    private UIColorChangerContext[] m_colorChangers;

    [Dependency]
    private BaseModel m_db;

    [ContextDependency]
    private GarageCar3dViewContext m_car3dView;

    [Dependency]
    private CarVisualManager m_carVisualManager;

    /// <summary>
    /// Camera move used by SmokeState when it activates.
    /// </summary>
    public bool    rotateCameraOnSmokeSelection         = true;
    public float   directionToRotateToOnSmokeSelection  = 30.0f;
    public float   elevationToRotateToOnSmokeSelection  = 5.0f;
    public float   rotationDurationOnSmokeSelection     = 1.5f;

    private UICameraRotationContext m_cameraRotationContext;
    private CameraRotation m_cameraRotation;

    /// <summary>
    /// The car being painted, taken from prefs.globals.lastCarId on activation.
    /// </summary>
    private int m_carId;
    /// <summary>
    /// m_previewSettings receives every edit and is what the 3D view shows. m_currentSettings is
    /// what gets saved. The two differ while a purchase is pending.
    /// </summary>
    private CarVisualManager.VisualSettings m_previewSettings;
    private CarVisualManager.VisualSettings m_currentSettings;
    private ShopInfo                        m_shopInfo;
    private PlayerCar                       m_playerCar;

#pragma warning disable 649
    /// <summary>
    /// Category icons in EStateType order. InitStates reads five entries.
    /// </summary>
    [SerializeField]
    private Sprite[] m_categorySprites;
#pragma warning restore 649

    /// <summary>
    /// Category buttons, created on first activation, one per state in m_states order.
    /// </summary>
    private List<UIPaintCategory> m_categories = new List<UIPaintCategory>();

    [SerializeField] private RectTransform m_categoriesContainer;
    [SerializeField] private GameObject    m_prefabCategory;

    /// <summary>
    /// Seconds left during which NavigationUp and NavigationDown are ignored. A smooth slide sets
    /// it to 0.2, and Update counts it down in unscaled time.
    /// </summary>
    private float m_navLockTime;

    /// <summary>
    /// Base coin price per category, indexed by coinsFactor - 1 in CalcCostColor. For example,
    /// coinsFactor 3 gives index 2, so Body costs 15000 and each other category 13500.
    /// </summary>
    private readonly Dictionary<EStateType, int[]> m_costs = new Dictionary<EStateType, int[]>()
    {
        { EStateType.Body, new[] { 3000, 8000, 15000, 50000, 85000 } },
        { EStateType.Rims, new[] { 2500, 6500, 13500, 35000, 65000 } },
        { EStateType.Spokes, new[] { 2500, 6500, 13500, 35000, 65000 } },
        { EStateType.Glass, new[] { 2500, 6500, 13500, 35000, 65000 } },
        { EStateType.Smoke, new[] { 2500, 6500, 13500, 35000, 65000 } }
    };

    /// <summary>
    /// Indexed by the int of each EStateType and created once in InitStates.
    /// </summary>
    private BasePaintState[] m_states;

    #endregion

    #region Base

    /// <summary>
    /// Wires input before any activation. Pointer down on any UpDownPointerHandler child marks the
    /// following changes as edits that need buying, and pointer up ends the edit. Each channel
    /// property is hooked to the handler for its layer, so a slider change recolors the preview.
    /// </summary>
    private void Awake()
    {
        InitStates();
        foreach ( var item in GetComponentsInChildren<UpDownPointerHandler>(true) ) {
            item.onUpHandler.AddListener( () => m_changeColorInProgress = false );
            item.onDownHandler.AddListener( () =>
            {
                m_changeColorInProgress = true;
                m_needBuy               = true;
            } );
        }

        colorH.OnValueChanged  += MainLayerChanger;
        colorS.OnValueChanged  += MainLayerChanger;
        colorV.OnValueChanged  += MainLayerChanger;
        colorA.OnValueChanged  += MainLayerChanger;

        colorH2.OnValueChanged += LayerOneChanger;
        colorS2.OnValueChanged += LayerOneChanger;
        colorV2.OnValueChanged += LayerOneChanger;

        colorH3.OnValueChanged += LayerTwoChanger;
        colorS3.OnValueChanged += LayerTwoChanger;
        colorV3.OnValueChanged += LayerTwoChanger;

        // Resolved here so the query below has the database during Awake.
        m_db = DependencyInjector.Resolve<BaseModel>();
        m_materialsCar = m_db.QueryAll<CarColorMeta>();

        m_colorChangers = GetComponentsInChildren<UIColorChangerContext>( true );
        for ( var index = 0; index < m_colorChangers.Length; index++ ) {
            var item = m_colorChangers[index];
            if ( item == null ) {
                continue;
            }

            // The id passed back through clickAction, which CheckChanger uses as the navigation
            // index.
            item.id = index;

            // Smooth-slide edits are ignored when no category is open or in favorites mode.
            // Otherwise the edit locks up/down navigation for 0.2 s, marks the change as a paid
            // edit, writes the slider value and pushes all three layers to the preview through
            // AllColorsChanger.
            item.AddSmoothSlideTrait( () => item.slider.value, x =>
            {
                if ( modeIndex.value == -1 || favoritesMode.value ) {
                    return;
                }

                m_navLockTime                                        = 0.2f;
                m_changeColorInProgress = true;
                m_needBuy                                            = true;
                item.slider.value                                    = x;
                AllColorsChanger();
                m_changeColorInProgress = false;
            } );

            item.clickAction += id =>
            {
                CheckChanger( id, true );
            };
        }
        
        // The favorite color slots. Their count bounds navFavColorsIndex.
        m_colorPresets = GetComponentsInChildren<UIColorPresetContext>( true );
    }

    /// <summary>
    /// The subscriptions exist only while the object is enabled, so a disabled screen does not
    /// rebuild its panels on modeIndex changes.
    /// </summary>
    private void OnEnable()
    {
        modeIndex.OnValueChanged += UpdateTopPanel;
        modeIndex.OnValueChanged += UpdateBottomPanel;
        
    }

    private void OnDisable()
    {
        modeIndex.OnValueChanged -= UpdateTopPanel;
        modeIndex.OnValueChanged -= UpdateBottomPanel;
    }

    /// <summary>
    /// Counts the navigation lock down in unscaled time and ticks the open paint state, which for
    /// smoke eases the rpm.
    /// </summary>
    public void Update()
    {
        m_navLockTime -= Time.unscaledDeltaTime;
        if ( m_navLockTime < 0 )
            m_navLockTime = 0;
        m_currentPaintState?.Update();
    }

    /// <summary>
    /// The order matters. prefs, the car id and the car record are set before ReloadVisualSettings
    /// reads them, and settings are loaded before categories, favorites and changers read the
    /// preview. The camera rotation context is reused from the owner, or added if the owner has
    /// none.
    /// </summary>
    protected override void OnActivate()
    {
        base.OnActivate();

        m_cameraRotation = FindObjectOfType<CameraRotation>();
        if ( m_cameraRotation != null ) {
            m_cameraRotation.useZoom = true;
        }

        prefs         = DependencyInjector.Resolve<GamePrefs>();
        m_car3dView.Set3DModelVisible( true );
        m_carId       = prefs.globals.lastCarId;
        m_playerCar   = m_db.GetById<PlayerCar>( m_carId );
        m_shopInfo    = m_db.GetById<ShopInfo>( m_carId );
        
        ReloadVisualSettings();
        m_cameraRotationContext = owner.Get<UICameraRotationContext>();
        if (m_cameraRotationContext == null) {
            m_cameraRotationContext = owner.Add<UICameraRotationContext>();
        }

        // The first activation creates the category buttons. Later activations only refresh their
        // locked state.
        if ( m_categories.Count == 0 ) {
            foreach ( var item in m_states ) {
                m_categories.Add( InstantiateCategory( item ) );
            }
        } else {
            foreach ( var item in m_categories ) {
                item.UpdateLockedState();
            }
        }

        LoadFavoriteColors();
        SelectionNavigation( navCategoryIndex.value );
        
        CheckChanger( navigationIndex.value, false );
        UpdateTopPanel();
        UpdateBottomPanel();
        BringForwardByDepth();

        // Reads the race car directly, so the 3D view's car has to exist at this point.
        m_paintBodyNotSupport.value = m_car3dView.GetRaceCar().vinylsNotSupport;

        // Every activation starts on the category list.
        modeIndex.value = -1;

        // A favorites mode left on from the last visit is closed and its selection cleared.
        if ( favoritesMode.value ) {
            favoritesMode.value = false;
            ResetSelectionFavoriteColor();
        }
    }

    /// <summary>
    /// Leaves the screen. The open state is deactivated, which lets SmokeState restore smoke and
    /// rpm. Zoom and the rotation context are released, and the car view goes back to its default
    /// customization.
    /// </summary>
    protected override void OnDeactivate()
    {
        DeactivateCurrentState();

        if ( m_cameraRotation != null ) {
            m_cameraRotation.useZoom = false;
        }

        if ( m_cameraRotationContext != null ) {
            m_cameraRotationContext.disabled = false;
        }

        m_cameraRotationContext = null;

        m_car3dView.ApplyDefaultCustomization();

        base.OnDeactivate();
    }

    #endregion

    #region Section Selector

    /// <summary>
    /// Settles the pending purchase for the open category. Without enough coins, a hint shows and
    /// the preview edits are dropped by reloading the saved settings. Otherwise a dialog offers Buy
    /// (charges cost.value coins and commits the preview), No (drops the edits and all pending
    /// items) and Cancel (keeps editing and clears m_needBuy). With changeMode, the no-money,
    /// successful Buy and No paths also return to the category list. If items are pending only for
    /// other categories, GetBuyItem returns null and nothing happens.
    /// </summary>
    private void CheckBuyColor( bool changeMode )
    {
        if ( m_itemsToBuy.Count > 0 ) {
            // GetBuyItem also refreshes cost.value and discountedPrice.value, which the check and
            // the dialog text below read.
            var itemToBuy = GetBuyItem(m_statePaint);
            if (itemToBuy is ColorUnlockItem) {
                if ( cost.value > prefs.money.coins ) {
                    UIMessageBox.ShowHint( LocalizationKeys.not_enough_money.Localized(), "", null, owner );
                    ReloadVisualSettings();
                    if ( changeMode ) {
                        UpdateBottomPanel();
                        modeIndex.value = -1;
                        m_itemsToBuy.Clear();
                    }
                } else {
                    List<DialogButtonData> buttons = new List<DialogButtonData>();
                    buttons.Add( new DialogButtonData
                    {
                        action = () =>
                        {
                            // Commits only when the coin transaction succeeds. On failure nothing
                            // is committed and the pending item stays.
                            if ( DependencyInjector.Resolve<TransactionManager>()
                                                   .TryToPerformUnlockTransaction( TransactionManager.UnlockType.CarColor,
                                                                                   0,
                                                                                   cost.value,
                                                                                   ECurrencyType.Coins ) ) {
                                SaveToCurrentSettings();
                                if ( changeMode ) {
                                    UpdateBottomPanel();
                                    modeIndex.value = -1;
                                }
                            }
                        },
                        text = LocalizationKeys.ShopBuy.Localized()
                    } );
                    buttons.Add( new DialogButtonData
                    {
                        action = () =>
                        {
                            ReloadVisualSettings();
                            m_itemsToBuy.Clear();
                            showBuyButton.value = false;
                            if ( changeMode ) {
                                UpdateBottomPanel();
                                modeIndex.value = -1;
                            }
                        },
                        text = LocalizationKeys.No.Localized()
                    } );
                    buttons.Add( new DialogButtonData
                    {
                        action = () =>
                        {
                            m_needBuy  = false;
                        },
                        text = LocalizationKeys.Cancel.Localized()
                    } );
                    //popup покупки шикарного цвета.
                    if ( discountedPrice.value >= 0 ) {
                        // The subscription button goes in at index 1, between Buy and No, so
                        // Cancel stays last. Cancel's action is also passed separately as the
                        // second ShowDialog argument.
                        buttons.Insert( 1, new DialogButtonData
                        {
                            action = () => { },
                            text   = LocalizationKeys.subscription_title.Localized()
                        } );
                        // The discount text shows both the full cost and discountedPrice.
                        UIMessageBox.ShowDialog( LocalizationKeys.buy_group_with_subscription_price.LocalizedFormat( cost.value, discountedPrice.value ),
                                                 buttons.Last().action,
                                                 buttons.ToArray() );
                    } else {
                        UIMessageBox.ShowDialog( LocalizationKeys.message_buy.LocalizedFormat( cost.value ), buttons.Last().action, buttons.ToArray() );
                    }
                }
            }
        } else if ( changeMode ) {
            UpdateBottomPanel();
            modeIndex.value = -1;
        }
    }

    /// <summary>
    /// Commits the preview for the open category into m_currentSettings, saves it, then drops the
    /// pending purchase and hides the buy button. Rims and spokes copy every front and rear id and
    /// color, so both axles match the preview whatever wheelMode is. Other categories go through
    /// the state's SetEquipColor, which also saves.
    /// </summary>
    private void SaveToCurrentSettings()
    {
        SoundController.Play2DUISound( SoundSample.ColorCustomize, 0.1f, 1f );

        if (m_statePaint == EStateType.Rims) {
            m_currentSettings.wheelRimColorFrontId = m_previewSettings.wheelRimColorFrontId;
            m_currentSettings.wheelRimColorRearId  = m_previewSettings.wheelRimColorRearId;
            m_currentSettings.wheelRimFrontColor = m_previewSettings.wheelRimFrontColor;
            m_currentSettings.wheelRimFrontSpecColor = m_previewSettings.wheelRimFrontSpecColor;
            m_currentSettings.wheelRimFrontDuoColor = m_previewSettings.wheelRimFrontDuoColor;
            m_currentSettings.wheelRimRearColor  = m_previewSettings.wheelRimRearColor;
            m_currentSettings.wheelRimRearSpecColor = m_previewSettings.wheelRimRearSpecColor;
            m_currentSettings.wheelRimRearDuoColor = m_previewSettings.wheelRimRearDuoColor;
            UpdatePreviewsAndSave();
        } else if (m_statePaint == EStateType.Spokes) {
            m_currentSettings.wheelSpokeColorFrontId = m_previewSettings.wheelSpokeColorFrontId;
            m_currentSettings.wheelSpokeColorRearId  = m_previewSettings.wheelSpokeColorRearId;
            m_currentSettings.wheelSpokeFrontColor = m_previewSettings.wheelSpokeFrontColor;
            m_currentSettings.wheelSpokeFrontSpecColor = m_previewSettings.wheelSpokeFrontSpecColor;
            m_currentSettings.wheelSpokeFrontDuoColor = m_previewSettings.wheelSpokeFrontDuoColor;
            m_currentSettings.wheelSpokeRearColor  = m_previewSettings.wheelSpokeRearColor;
            m_currentSettings.wheelSpokeRearSpecColor = m_previewSettings.wheelSpokeRearSpecColor;
            m_currentSettings.wheelSpokeRearDuoColor = m_previewSettings.wheelSpokeRearDuoColor;
            UpdatePreviewsAndSave();
        } else {
            // The body specular and duo colors are passed for every state, but SetEquipColor
            // stores them for the body only.
            GetPreviewStateColor( m_statePaint, out var color, out var colorId );

            var baseState = m_states[(int)m_statePaint];
            baseState.SetEquipColor( colorId, color, 
                                     m_previewSettings.bodySpecularColor ?? Color.white, 
                                     m_previewSettings.bodyDuoColor ?? Color.white);
        }

        RemoveBuyItem( m_statePaint );
        showBuyButton.value = false;
    }

    /// <summary>
    /// Drops unsaved edits. Both preview and current are rebuilt with Copy() from the stored
    /// settings for the car, then the open category's part of the preview is redrawn.
    /// </summary>
    private void ReloadVisualSettings()
    {
        var settings = prefs.carSettings.GetVisualForCar(m_carId);
        m_previewSettings = settings.Copy();
        m_currentSettings = settings.Copy();

        ApplyPreviewSettings( GetApplyFlags( m_statePaint ) );
    }

    /// <summary>
    /// SetData gives the button a reference back to this context and its state type, which
    /// NavigationSubmit later reads as stateType.
    /// </summary>
    private UIPaintCategory InstantiateCategory(BasePaintState state)
    {
        var obj = Instantiate( m_prefabCategory, m_categoriesContainer ).GetComponent<UIPaintCategory>();
        obj.SetData( this, state.GetStateType(), state.spriteIcon );
        return obj;
    }

    /// <summary>
    /// Opens a category. m_categorySelected stays true during ActivateState, so the slider handlers
    /// that fire while the category's colors load do not pass through ColorChanger as edits.
    /// </summary>
    public void SelectCategory( EStateType stateType )
    {
        if ( stateType == EStateType.Body && m_paintBodyNotSupport.value ) {
            GUICommonGodVoice.ShowText( LocalizationKeys.paint_not_support.Localized(), 3 );
            return;
        }
        // Clears the price here; CheckColorStates inside ActivateState then sets the new
        // category's price.
        cost.value     = 0;
        UpdateBottomPanel();
        modeIndex.value = (int)stateType;
        m_categorySelected = true;
        ActivateState( stateType );
        m_categorySelected = false;
    }

    private void DetachSmoothSliderListener()
    {
        UISmoothSlideTrait.activeInstance = null;
    }

    /// <summary>
    /// Selects a changer row by index and wraps out-of-range values, so -1 becomes the last row and
    /// Length becomes 0. If the row or its parent is hidden, GetActiveChanger searches onward in
    /// the direction of travel, where reverse means upwards. The chosen row gets left/right key
    /// listening, and its index is stored in navigationIndex.
    /// </summary>
    private void CheckChanger( int index, bool reverse )
    {
        DetachSmoothSliderListener();

        foreach ( var item in m_colorChangers ) {
            item.selected.value = false;
        }

        if ( index < 0 ) {
            index = m_colorChangers.Length - 1;
        } else if ( index >= m_colorChangers.Length ) {
            index = 0;
        }

        navigationIndex.value = index;

        if ( !m_colorChangers[index].gameObject.activeSelf
             || !m_colorChangers[index].transform.parent.gameObject.activeSelf ) {
            var newIndex = GetActiveChanger( index, reverse );

            m_colorChangers[newIndex].selected.value = true;
            m_colorChangers[newIndex].StartListenKeys( GameInput.ActionType.NavLeft, GameInput.ActionType.NavRight, false );
            navigationIndex.value = newIndex;
        } else {
            m_colorChangers[index].selected.value = true;
            m_colorChangers[index].StartListenKeys( GameInput.ActionType.NavLeft, GameInput.ActionType.NavRight, false );
        }
    }

    /// <summary>
    /// Going forward, returns the first active row from index to the end, else 0. Going in reverse,
    /// returns the first active row from index down to 1, else the last row. The fallback rows are
    /// returned as they are, without an active check. For example, with Length 6, index 4 hidden,
    /// reverse, and row 3 active, the result is 3.
    /// </summary>
    private int GetActiveChanger( int index, bool reverse )
    {
        if ( !reverse ) {
            if ( index >= 0 && index < m_colorChangers.Length ) {
                for ( var i = index; i < m_colorChangers.Length; i++ ) {
                    if ( m_colorChangers[i].gameObject.activeSelf &&
                         m_colorChangers[i].transform.parent.gameObject.activeSelf ) {
                        return i;
                    }
                }
            }

            return 0;
        } else {
            if ( index >= 0 && index < m_colorChangers.Length ) {
                for ( var i = index; i > 0; i-- ) {
                    if ( m_colorChangers[i].gameObject.activeSelf &&
                         m_colorChangers[i].transform.parent.gameObject.activeSelf ) {
                        return i;
                    }
                }
            }

            return m_colorChangers.Length - 1;
        }
    }

    /// <summary>
    /// Steps materialIndex through 1 to 7 and wraps, so 7 becomes 1. The two flags make
    /// UpdateMaterialSelector write the new id into the preview and register a purchase.
    /// </summary>
    public void NavigationNextMaterial()
    {
        // A modeIndex above 2 means Glass or Smoke, which have no material choice.
        if ( modeIndex.value == -1 || modeIndex.value > 2 )
            return;
        m_changeColorInProgress = true;
        m_needBuy               = true;
        materialIndex.value++;
        if ( materialIndex.value > 7 )
            materialIndex.value = 1;
        UpdateMaterialSelector();
        m_changeColorInProgress = false;
    }

    /// <summary>
    /// Same as NavigationNextMaterial, but steps down and wraps from 1 to 7.
    /// </summary>
    public void NavigationPrevMaterial()
    {
        if ( modeIndex.value == -1 || modeIndex.value > 2 )
            return;
        m_changeColorInProgress = true;
        m_needBuy               = true;
        materialIndex.value--;
        if ( materialIndex.value < 1 )
            materialIndex.value = 7;
        UpdateMaterialSelector();
        m_changeColorInProgress = false;
    }

    /// <summary>
    /// Cycles the int value 0, 1, 2, 0. Later reads and writes for rims and spokes use the new axle
    /// choice.
    /// </summary>
    public void ToggleWheelMode()
    {
        wheelMode.value++;
        if (wheelMode.value > 2) {
            wheelMode.value = 0;
        }
    }

    /// <summary>
    /// Ignored while the 0.2 s slide lock runs, on the category list, and in favorites mode.
    /// Decrementing past 0 is wrapped by CheckChanger.
    /// </summary>
    [GameHotkey( GameInput.ActionType.NavUp )]
    public void NavigationUp()
    {
        if (m_navLockTime > 0 || modeIndex.value == -1 || favoritesMode.value) {
            return;
        }

        navigationIndex.value--;
        CheckChanger( navigationIndex.value, true );
    }

    [GameHotkey( GameInput.ActionType.NavDown )]
    public void NavigationDown()
    {
        if (m_navLockTime > 0 || modeIndex.value == -1 || favoritesMode.value) {
            return;
        }

        navigationIndex.value++;
        CheckChanger( navigationIndex.value, false );
    }

    /// <summary>
    /// On the category list, moves the highlight with wrap over the five states. In favorites mode,
    /// moves through the presets with wrap and selects the slot. Inside a category with favorites
    /// off, nothing happens here, because the selected changer row listens for left/right itself.
    /// </summary>
    [GameHotkey( GameInput.ActionType.NavRight )]
    public void NavigationRight()
    {
        if ( modeIndex.value == -1 ) {
            navCategoryIndex.value++;
            if ( navCategoryIndex.value > m_states.Length - 1 ) {
                navCategoryIndex.value = 0;
            }
            SelectionNavigation( navCategoryIndex.value );
            return;
        }

        if ( favoritesMode.value ) {
            navFavColorsIndex.value++;
            if ( navFavColorsIndex.value >= m_colorPresets.Length ) {
                navFavColorsIndex.value = 0;
            }
            SelectFavoriteColor( navFavColorsIndex.value );
        }
    }

    [GameHotkey( GameInput.ActionType.NavLeft )]
    public void NavigationLeft()
    {
        if ( modeIndex.value == -1 ) {
            navCategoryIndex.value--;
            if ( navCategoryIndex.value < 0 ) {
                navCategoryIndex.value = m_states.Length - 1;
            }
            SelectionNavigation( navCategoryIndex.value );
            return;
        }

        if ( favoritesMode.value ) {
            navFavColorsIndex.value--;
            if ( navFavColorsIndex.value < 0 ) {
                navFavColorsIndex.value = m_colorPresets.Length - 1;
            }
            SelectFavoriteColor( navFavColorsIndex.value );
        }
    }

    /// <summary>
    /// Shows the purchase dialog without leaving the category.
    /// </summary>
    public void NavigationBuy()
    {
        CheckBuyColor(false);
    }


    /// <summary>
    /// Goes back one level. Favorites mode closes first. Inside a category, the purchase check runs
    /// with changeMode, so the screen returns to the list once the purchase is settled. On the
    /// list, the screen hides and pushes the design menu.
    /// </summary>
    public void NavigationCancel()
    {
        if ( modeIndex.value > -1 ) {
            if ( favoritesMode.value ) {
                favoritesMode.value = false;
                ResetSelectionFavoriteColor();
                UpdateBottomPanel();
                return;
            }
            CheckBuyColor( true );
        } else {
            Hide();
            owner.Push<UIDesignMenuContext>();
        }
    }

    /// <summary>
    /// Opens the highlighted category unless its button reports it as locked.
    /// </summary>
    public void NavigationSubmit()
    {
        if ( modeIndex.value == -1 && !m_categories[navCategoryIndex.value].isLocked ) {
            SelectCategory( m_categories[navCategoryIndex.value].stateType );
            UpdateBottomPanel();
        }
    }

    public void NavigationApplyFavoriteColor()
    {
        if ( favoritesMode.value ) {
            ApplyFavoriteColor( navFavColorsIndex.value );
        }
    }

    public void NavigationSaveFavoriteColor()
    {
        if ( favoritesMode.value ) {
            SaveFavoriteColor( navFavColorsIndex.value );
        }
    }

    /// <summary>
    /// Enters favorites mode at slot 0.
    /// </summary>
    public void NavigationFavoriteColors()
    {
        favoritesMode.value   = true;
        navFavColorsIndex.value = 0;
        SelectFavoriteColor( navFavColorsIndex.value );
        UpdateBottomPanel();
    }

    /// <summary>
    /// After confirmation, puts the open category back to defaults and commits them without charge.
    /// m_needBuy is false, so UpdateMaterialSelector registers no purchase, and
    /// SaveToCurrentSettings stores the result.
    /// </summary>
    public void NavigationResetColors()
    {
        if ( m_previewSettings == null || m_playerCar == null) {
            return;
        }
        UIMessageBox.ShowQuestion( LocalizationKeys.dyno_ask_reset_single_to_default.Localized(), 
                                   null,
                                   LocalizationKeys.Cancel.Localized(),
                                   () => 
                                   {
                                       m_changeColorInProgress = true;
                                       m_needBuy = false;
                                       // Material 1 is written into the preview first. For rims
                                       // and spokes, the default materials set below then replace
                                       // it.
                                       materialIndex.value = 1;
                                       UpdateMaterialSelector();
                                       switch ( m_statePaint ) {
                                       case EStateType.Body:
                                           m_previewSettings.bodyColor = m_playerCar.defaultColor;
                                           m_previewSettings.bodySpecularColor = m_playerCar.defaultSpecularColor;
                                           m_previewSettings.bodyDuoColor = m_playerCar.defaultDuoColor;
                                           break;
                                       case EStateType.Rims: 
                                           var f = m_playerCar.defaultWheelsColors.defaultFrontRimColors;
                                           m_previewSettings.wheelRimColorFrontId = f.defaultMaterial;
                                           m_previewSettings.wheelRimFrontColor = f.defaultColor;
                                           m_previewSettings.wheelRimFrontSpecColor = f.defaultSpecularColor;
                                           m_previewSettings.wheelRimFrontDuoColor = f.defaultDuoColor;
                                           var r = m_playerCar.defaultWheelsColors.defaultRearRimColors;
                                           m_previewSettings.wheelRimColorRearId = r.defaultMaterial;
                                           m_previewSettings.wheelRimRearColor = r.defaultColor;
                                           m_previewSettings.wheelRimRearSpecColor = r.defaultSpecularColor;
                                           m_previewSettings.wheelRimRearDuoColor = r.defaultDuoColor;
                                           break;
                                       case EStateType.Spokes:
                                           var fS = m_playerCar.defaultWheelsColors.defaultFrontSpokeColors;
                                           m_previewSettings.wheelSpokeColorFrontId = fS.defaultMaterial;
                                           m_previewSettings.wheelSpokeFrontColor = fS.defaultColor;
                                           m_previewSettings.wheelSpokeFrontSpecColor = fS.defaultSpecularColor;
                                           m_previewSettings.wheelSpokeFrontDuoColor = fS.defaultDuoColor;
                                           var rS = m_playerCar.defaultWheelsColors.defaultRearSpokeColors;
                                           m_previewSettings.wheelSpokeColorRearId = rS.defaultMaterial;
                                           m_previewSettings.wheelSpokeRearColor = rS.defaultColor;
                                           m_previewSettings.wheelSpokeRearSpecColor = rS.defaultSpecularColor;
                                           m_previewSettings.wheelSpokeRearDuoColor = rS.defaultDuoColor;
                                           break;
                                       case EStateType.Glass:
                                           // Glass resets to opaque white and smoke to grey, not
                                           // to car-specific defaults.
                                           m_previewSettings.glassColor = new Color( 1, 1, 1, 1 );
                                           break;
                                       case EStateType.Smoke:
                                           m_previewSettings.smokeColor = Color.grey;
                                           break;
                                       }
                                       // Loads the reset colors into the sliders. Because the
                                       // in-progress flag is still set, they also pass back
                                       // through ColorChanger into the preview.
                                       SetColorValues();
                                       m_changeColorInProgress = false;
                                       ApplyPreviewSettings( GetApplyFlags( m_statePaint ) );
                                       SaveToCurrentSettings();
                                   },
                                   LocalizationKeys.Ok.Localized() );
    }

    /// <summary>
    /// Drops the pending purchase for one category. A missing key is ignored.
    /// </summary>
    private void RemoveBuyItem( EStateType type )
    {
        if ( m_itemsToBuy.ContainsKey( type ) ) {
            m_itemsToBuy.Remove( type );
        }
    }

    /// <summary>
    /// Reads the preview's main color and material id for a category. The color falls back to the
    /// car's default body color when GetStateColor has none. Rims and spokes override it with the
    /// axle chosen by wheelMode (front in Forward and All, rear in Rear), with white as the
    /// fallback.
    /// </summary>
    public void GetPreviewStateColor( EStateType stateType, out Color color, out int? colorId )
    {
        var type = ConvertType( stateType );
        color = m_previewSettings.GetStateColor( type ) ?? m_playerCar.defaultColor;
        var wheelMode = (WheelMode)this.wheelMode.value;

        switch ( stateType ) {
        case EStateType.Body:
            colorId = m_previewSettings.colorId;
            break;
        case EStateType.Glass:
            colorId = m_previewSettings.glassColorId;
            break;
        case EStateType.Rims:
            if ( wheelMode == WheelMode.Forward || wheelMode == WheelMode.All ) {
                colorId = m_previewSettings.wheelRimColorFrontId;
                color   = m_previewSettings.wheelRimFrontColor ?? Color.white;
            } else {
                colorId = m_previewSettings.wheelRimColorRearId;
                color   = m_previewSettings.wheelRimRearColor ?? Color.white;
            }
            break;
        case EStateType.Spokes:
            if ( wheelMode == WheelMode.Forward || wheelMode == WheelMode.All ) {
                colorId = m_previewSettings.wheelSpokeColorFrontId;
                color   = m_previewSettings.wheelSpokeFrontColor ?? Color.white;
            } else {
                colorId = m_previewSettings.wheelSpokeColorRearId;
                color   = m_previewSettings.wheelSpokeRearColor ?? Color.white;
            }
            break;
        case EStateType.Smoke:
            colorId = m_previewSettings.smokeColorId;
            break;
        default:
            colorId = 1;
            break;
        }
    }

    /// <summary>
    /// Builds the unlock item for a pending purchase. As a side effect it sets cost.value and
    /// discountedPrice.value from the base price passed through SubscriptionDiscounts. Returns null
    /// when no state is open or nothing is pending for stateType. The material id comes from the
    /// pending settings, with the axle chosen by wheelMode. MakeUnlockData, called on the open
    /// state, throws if that id has no metadata.
    /// </summary>
    public BaseUnlockItem GetBuyItem( EStateType stateType )
    {
        if ( m_currentPaintState != null ) {
            if (!m_itemsToBuy.ContainsKey(stateType) || m_itemsToBuy[stateType] == null)
                return null;

            var wheelMode = (WheelMode)this.wheelMode.value;

            var state = m_currentPaintState;
            var settings = m_itemsToBuy[stateType].settings;

            var carCost = CalcCostColor((int)stateType);
            var materialCost = 1;
            // carCost and materialCost are passed by ref and may be rewritten. materialCost starts
            // at 1 and ends up in discountedPrice, which CheckBuyColor compares with 0 to choose
            // the dialog.
            ScriptableSingleton<SubscriptionDiscounts>.instance.GetCostAndDiscount( (int)m_playerCar.coinsFactor, 
                                                                                    ref carCost, ref materialCost );
            cost.value           = carCost;
            discountedPrice.value = materialCost;

            switch ( stateType ) {
            case EStateType.Body:
                return state.MakeUnlockData( settings.colorId ?? m_playerCar.defaultColorId );

            case EStateType.Glass:
                return state.MakeUnlockData( settings.glassColorId ?? m_playerCar.defaultGlassColorId );

            case EStateType.Rims:
                if (wheelMode == WheelMode.Forward || wheelMode == WheelMode.All) {
                    return state.MakeUnlockData(settings.wheelRimColorFrontId ?? 1);
                }
                if (wheelMode == WheelMode.Rear || wheelMode == WheelMode.All)
                {
                    return state.MakeUnlockData( settings.wheelRimColorRearId ?? 1 );
                }

                return null;
            case EStateType.Spokes:
                if (wheelMode == WheelMode.Forward || wheelMode == WheelMode.All)
                {
                    return state.MakeUnlockData( settings.wheelSpokeColorFrontId ?? 1 );
                }
                if (wheelMode == WheelMode.Rear || wheelMode == WheelMode.All)
                {
                    return state.MakeUnlockData( settings.wheelSpokeColorRearId ?? 1 );
                }

                return null;
            case EStateType.Smoke:
                return state.MakeUnlockData( settings.smokeColorId ?? m_playerCar.defaultSmokeColorId );

            default:
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Highlights the category whose state type equals index and stores the index. Indices follow
    /// EStateType order.
    /// </summary>
    public void SelectionNavigation( int index )
    {
        var stateType = (EStateType)index;
        foreach ( var item in m_categories ) {
            item.selected.value = item.stateType == stateType;
        }

        navCategoryIndex.value = index;
    }

    /// <summary>
    /// Creates the states once. State i sits at index i and takes sprite i, which
    /// InstantiateCategory uses as the button icon.
    /// </summary>
    void InitStates()
    {
        if ( m_states == null ) {
            m_states = new BasePaintState[5];
            m_states[(int)EStateType.Body] = new BodyState( this ) { buttonTemplateName = "custom_body", spriteIcon = m_categorySprites[0] };
            m_states[(int)EStateType.Rims] = new RimsState( this ) { buttonTemplateName = "custom_rim", spriteIcon = m_categorySprites[1] };
            m_states[(int)EStateType.Spokes] = new SpokesState( this ) { buttonTemplateName = "custom_spokes", spriteIcon = m_categorySprites[2] };
            m_states[(int)EStateType.Glass] = new GlassState( this ) { buttonTemplateName = "custom_glasses", spriteIcon = m_categorySprites[3] };
            m_states[(int)EStateType.Smoke] = new SmokeState( this ) { buttonTemplateName = "custom_smoke", spriteIcon = m_categorySprites[4] };
        }
    }

    /// <summary>
    /// Runs each state's ClearLastId and drops every pending purchase.
    /// </summary>
    void ClearLastColors()
    {
        if ( m_states != null ) {
            foreach ( var item in m_states ) {
                item.ClearLastId();
            }
        }

        m_itemsToBuy.Clear();
    }

    private BasePaintState FindState( EStateType value )
    {
        return m_states[(int)value];
    }

    #endregion

    #region Favorite Colors

    /// <summary>
    /// Ignores out-of-range indices. Coming from outside favorites mode switches the mode on first.
    /// The previous highlight is cleared before the new slot is marked.
    /// </summary>
    public void SelectFavoriteColor( int index )
    {
        if ( index < 0 || index >= m_colorPresets.Length ) {
            return;
        }

        if ( !favoritesMode.value ) {
            favoritesMode.value = true;
            UpdateBottomPanel();
        }

        ResetSelectionFavoriteColor();

        m_colorPresets[index].selected.value = true;
        navFavColorsIndex.value              = index;
        UpdateBottomPanel();
    }

    public void ResetSelectionFavoriteColor()
    {
        foreach ( var item in m_colorPresets ) {
            item.selected.value = false;
        }
    }

    /// <summary>
    /// Snapshots the open category's preview colors as a favorite. Specular and duo start as black
    /// and stay black for glass and smoke. Rims and spokes read the front layers in Forward and All
    /// modes and the rear layers in Rear mode, with white as the fallback.
    /// </summary>
    public CarColorFavorite MakeFavoriteColor()
    {
        GetPreviewStateColor( m_statePaint, out var color, out _ );

        Color specularColor = Color.black, duoColor = Color.black;
        var wheelMode = (WheelMode)this.wheelMode.value;

        switch ( m_statePaint ) {
        case EStateType.Body:
            specularColor = m_previewSettings.bodySpecularColor ?? Color.black;
            duoColor      = m_previewSettings.bodyDuoColor      ?? Color.black;
            break;
        case EStateType.Rims:
            if ( wheelMode == WheelMode.Forward || wheelMode == WheelMode.All ) {
                specularColor = m_previewSettings.wheelRimFrontSpecColor ?? Color.white;
                duoColor      = m_previewSettings.wheelRimFrontDuoColor ?? Color.white;
            }
            if ( wheelMode == WheelMode.Rear ) {
                specularColor = m_previewSettings.wheelRimRearSpecColor ?? Color.white;
                duoColor      = m_previewSettings.wheelRimRearDuoColor ?? Color.white;
            }
            break;
        case EStateType.Spokes:
            if ( wheelMode == WheelMode.Forward || wheelMode == WheelMode.All ) {
                specularColor = m_previewSettings.wheelSpokeFrontSpecColor ?? Color.white;
                duoColor      = m_previewSettings.wheelSpokeFrontDuoColor ?? Color.white;
            }
            if ( wheelMode == WheelMode.Rear ) {
                specularColor = m_previewSettings.wheelSpokeRearSpecColor ?? Color.white;
                duoColor      = m_previewSettings.wheelSpokeRearDuoColor ?? Color.white;
            }
            break;
        }

        return new CarColorFavorite( color, specularColor, duoColor );
    }

    /// <summary>
    /// Puts each stored favorite into the preset slot named by its favoriteColorsIndex. An index
    /// past the end of m_colorPresets throws.
    /// </summary>
    public void LoadFavoriteColors()
    {
        foreach ( var item in prefs.globals.favoriteColors ) {
            m_colorPresets[item.favoriteColorsIndex].SetColor( item );
        }
    }

    /// <summary>
    /// Loads a non-empty preset into the sliders at the current material. It marks the change as a
    /// pending purchase carrying the previous and new favorite guids. It then records the preset's
    /// guid as this category's selected favorite in prefs. The previous guid string is parsed with
    /// new Guid, and Guid.Empty is used when none was recorded.
    /// </summary>
    public void ApplyFavoriteColor( int index )
    {
        if ( index < 0 || index >= m_colorPresets.Length || m_colorPresets[index].isEmpty.value ) {
            return;
        }

        var paintNames = m_colorPresets[index];
        // With the in-progress flag set, SetColorValues pushes the preset through ColorChanger
        // into the preview.
        m_changeColorInProgress = true;
        // TryGetValue leaves colorId null when this category has no recorded favorite. The braces
        // that follow only form a scope.
        prefs.globals.selectedFavoriteId.TryGetValue( m_statePaint, out string colorId ); {
            SetColorValues( materialIndex.value, paintNames.color.colorMain, paintNames.color.colorSpecular, paintNames.color.colorDuo );
        }
        showBuyButton.value = true;
        SetBuyColor( m_statePaint,
                     new ColorBuyMeta
                     {
                         settingsType = m_statePaint,
                         settings     = m_previewSettings,
                         prevGuid     = new Guid( colorId ?? Guid.Empty.ToString() ),
                         newGuid      = paintNames.color.guid
                     } );

        // The selection is stored in prefs.globals without calling Save here.
        if ( !prefs.globals.selectedFavoriteId.ContainsKey( m_statePaint ) ) {
            prefs.globals.selectedFavoriteId.Add( m_statePaint, paintNames.color.strGuid );
        } else {
            prefs.globals.selectedFavoriteId[m_statePaint] = paintNames.color.strGuid;
        }

        m_changeColorInProgress = false;
    }

    public void ApplySelectFavoriteColor()
    {
        ApplyFavoriteColor( navFavColorsIndex.value );
    }

    public void SaveSelectFavoriteColor()
    {
        SaveFavoriteColor( navFavColorsIndex.value );
    }

    /// <summary>
    /// Writes the current preview colors into the slot. It appends to the saved list and saves
    /// prefs only when the list does not already Contain an equal entry.
    /// </summary>
    public void SaveFavoriteColor( int index )
    {
        if ( index >= 0 && index < m_colorPresets.Length ) {
            var list  = prefs.globals.favoriteColors;
            var color = MakeFavoriteColor();
            color.favoriteColorsIndex = index;

            m_colorPresets[index].SetColor( color );

            if ( !list.Contains( color ) ) {
                prefs.globals.favoriteColors.Add( color );
                prefs.globals.Save();
            }
        }
    }

    #endregion

    #region Hex

    /// <summary>
    /// chameleonEnable follows CheckChameleonScheme. ActivateState sets metalicEnable and
    /// alphaEnable to false for every category.
    /// </summary>
    public readonly Property<bool>   chameleonEnable = new BoolProperty( false );
    public readonly Property<bool>   metalicEnable   = new BoolProperty(true);
    public readonly Property<bool>   alphaEnable     = new BoolProperty();

    /// <summary>
    /// When true, the nine H/S/V properties hold red, green and blue components instead of hue,
    /// saturation and brightness. Every conversion in this region branches on it.
    /// </summary>
    public readonly Property<bool>   rgbScheme = new BoolProperty();
    public readonly Property<string> rgbTitle  = new StringProperty( "RGB" );

    public readonly Property<string> firstColor  = new StringProperty( "Hue" );
    public readonly Property<string> secondColor = new StringProperty( "Saturation" );
    public readonly Property<string> thirdColor  = new StringProperty( "Brightness" );
    public readonly Property<string> alphaColor  = new StringProperty( "Alpha" );

    /// <summary>
    /// Three layers of three channels each: main (colorH, colorS, colorV plus colorA), layer one,
    /// the specular color (suffix 2), and layer two, the duo color (suffix 3).
    /// </summary>
    public readonly Property<float> colorH  = new FloatProperty();
    public readonly Property<float> colorS  = new FloatProperty();
    public readonly Property<float> colorV  = new FloatProperty();
    public readonly Property<float> colorA  = new FloatProperty();
    public readonly Property<float> colorH2 = new FloatProperty();
    public readonly Property<float> colorS2 = new FloatProperty();
    public readonly Property<float> colorV2 = new FloatProperty();
    public readonly Property<float> colorH3 = new FloatProperty();
    public readonly Property<float> colorS3 = new FloatProperty();
    public readonly Property<float> colorV3 = new FloatProperty();

    /// <summary>
    /// Colors at full saturation and brightness for each layer's hue, refreshed by
    /// UpdateSaturateBrightnessGradient in HSB mode.
    /// </summary>
    public readonly Property<Color> colorGradient  = new ColorProperty( Color.white );
    public readonly Property<Color> colorGradient2 = new ColorProperty( Color.white );
    public readonly Property<Color> colorGradient3 = new ColorProperty( Color.white );

    /// <summary>
    /// Hex text per layer. The main layer has eight digits including alpha, the two other layers
    /// six.
    /// </summary>
    public readonly Property<string> mainHex     = new StringProperty();
    public readonly Property<string> layerOneHex = new StringProperty();
    public readonly Property<string> layerTwoHex = new StringProperty();

    public readonly Property<bool> hexVisible = new BoolProperty( true );

    private bool HexValidator( string hex )
    {
        return Regex.IsMatch( hex, HEX_PATTERN );
    }

    /// <summary>
    /// Opens an input dialog prefilled with hex. Empty or invalid input is dropped without a
    /// message. Valid input runs actionOk with both edit flags set, so the change passes through
    /// ColorChanger and is registered as a purchase. All hex fields are then regenerated.
    /// </summary>
    public void ApplyHex( string hex, Action<string> actionOk )
    {
        UIMessageBox.ShowInputDialog( LocalizationKeys.input_hex_code.Localized(),
                                      hex,
                                      null,
                                      null,
                                      LocalizationKeys.Cancel.Localized(),
                                      x =>
                                      {
                                          if ( !string.IsNullOrEmpty( x ) && HexValidator( x ) ) {
                                              m_changeColorInProgress = true;
                                              m_needBuy               = true;
                                              actionOk.SafeCall( x );
                                              ColorsToHex();
                                              m_changeColorInProgress = false;
                                          }
                                      },
                                      LocalizationKeys.Ok.Localized() );
    }

    /// <summary>
    /// Sets only the main layer from the hex text and reloads the sliders from the preview. The
    /// typed text stored here is then replaced by ColorsToHex in ApplyHex.
    /// </summary>
    public void MainHexApply()
    {
        ApplyHex( mainHex.value, x =>
        {
            var color = HexToColor( x );
            ColorChanger( color, null, null );
            SetColorValues();
            mainHex.value = x;
        } );
    }

    public void LayerOneHexApply()
    {
        ApplyHex( layerOneHex.value, x =>
        {
            var color = HexToColor( x );
            ColorChanger( null, color, null );
            SetColorValues();
            layerOneHex.value = x;
        } );
    }

    public void LayerTwoHexApply()
    {
        ApplyHex( layerTwoHex.value, x =>
        {
            var color = HexToColor( x );
            ColorChanger( null, null, color );
            SetColorValues();
            layerTwoHex.value = x;
        } );
    }

    /// <summary>
    /// Removes every '0x' and '#' anywhere in the string, then reads two-digit pairs as red, green,
    /// blue and, when there are eight digits, alpha. For example, "#FF8000" gives (255, 128, 0,
    /// 255). Fewer than six digits make Substring throw, which ApplyHex prevents by validating
    /// first.
    /// </summary>
    public static Color HexToColor( string hex )
    {
        hex = hex.Replace( "0x", "" ); //in case the string is formatted 0xFFFFFF
        hex = hex.Replace( "#", "" ); //in case the string is formatted #FFFFFF
        byte r, g, b, a = 255;
        r = byte.Parse( hex.Substring( 0, 2 ), NumberStyles.HexNumber );
        g = byte.Parse( hex.Substring( 2, 2 ), NumberStyles.HexNumber );
        b = byte.Parse( hex.Substring( 4, 2 ), NumberStyles.HexNumber );
        if ( hex.Length == 8 ) a = byte.Parse( hex.Substring( 6, 2 ), NumberStyles.HexNumber );
        return new Color32( r, g, b, a );
    }

    /// <summary>
    /// Regenerates the hex fields from the slider properties. In both schemes, alpha comes from
    /// colorA for glass only and is 1 otherwise. Assigning a Color to a Color32 scales 0..1 to
    /// 0..255, so red (1, 0, 0, 1) becomes "FF0000FF".
    /// </summary>
    private void ColorsToHex()
    {
        Color32 color, layerOne, layerTwo;
        if ( rgbScheme.value ) {
            color    = new Color( colorH.value, colorS.value, colorV.value, ConvertType(m_statePaint) == CarVisualManager.CustomizationType.GlassColor ? colorA.value : 1f ); 
            layerOne = new Color( colorH2.value, colorS2.value, colorV2.value );
            layerTwo = new Color( colorH3.value, colorS3.value, colorV3.value );
        } else {
            color    = new HSBColor( colorH.value, colorS.value, colorV.value, ConvertType(m_statePaint) == CarVisualManager.CustomizationType.GlassColor ? colorA.value : 1f ).ToColor();
            layerOne = new HSBColor( colorH2.value, colorS2.value, colorV2.value ).ToColor();
            layerTwo = new HSBColor( colorH3.value, colorS3.value, colorV3.value ).ToColor();
        }

        mainHex.value     = color.r.ToString( "X2" ) + color.g.ToString( "X2" ) + color.b.ToString( "X2" ) + color.a.ToString( "X2" );
        layerOneHex.value = layerOne.r.ToString( "X2" ) + layerOne.g.ToString( "X2" ) + layerOne.b.ToString( "X2" );
        layerTwoHex.value = layerTwo.r.ToString( "X2" ) + layerTwo.g.ToString( "X2" ) + layerTwo.b.ToString( "X2" );
    }

    #endregion

    #region ColorAction

    /// <summary>
    /// m_statePaint keeps its value after DeactivateCurrentState clears m_currentPaintState.
    /// </summary>
    private BasePaintState        m_currentPaintState;
    private EStateType            m_statePaint;
    /// <summary>
    /// Pending purchases keyed by category. Whether a key is present drives showBuyButton.
    /// </summary>
    private readonly Dictionary<EStateType, ColorBuyMeta> m_itemsToBuy = new Dictionary<EStateType, ColorBuyMeta>();
    private UIColorPresetContext[] m_colorPresets = new UIColorPresetContext[0];

    /// <summary>
    /// m_changeColorInProgress means a user edit is running, so ColorChanger and
    /// UpdateMaterialSelector write to the preview. m_needBuy means the edit should be recorded as
    /// a purchase; UpdateMaterialSelector clears it after registering. m_categorySelected is set
    /// while a category loads, so ColorChanger ignores every call.
    /// </summary>
    private bool m_changeColorInProgress;
    private bool m_needBuy;
    /// <summary>
    /// The hue each layer last had as seen by ResetSaturationIfNeed. The values are snapshotted at
    /// the end of ActivateState.
    /// </summary>
    private float m_prevColorH;
    private float m_prevColorH2;
    private float m_prevColorH3;
    private bool m_categorySelected;
    
    
    public readonly Property<bool> isWheelMode = new BoolProperty();

    public readonly Property<int>    cost                 = new IntProperty();
    public readonly Property<int>    discountedPrice      = new IntProperty();
    public readonly Property          <bool>    showBuyButton        = new BoolProperty();
    /// <summary>
    /// Material id for Body, Rims and Spokes. The navigation methods keep it between 1 and 7. It
    /// starts at 1.
    /// </summary>
    public readonly Property<int>    materialIndex        = new IntProperty(1);
    public readonly Property<string> materialSelected     = new StringProperty();
    public readonly Property<bool>   materialLeftEnable = new BoolProperty();

    public readonly Property<bool> materialRightEnable = new BoolProperty();

    public readonly Property<bool> canChangeMaterial = new BoolProperty( false );

    /// <summary>
    /// Lets the state undo its effects before the reference is dropped.
    /// </summary>
    private void DeactivateCurrentState()
    {
        if ( m_currentPaintState != null ) {
            m_currentPaintState.Deactivate();
            m_currentPaintState = null;
        }
    }

    /// <summary>
    /// Switches the open category. The previous state is deactivated first, so smoke settings are
    /// restored before the next state starts. Flags are then reset, the preview's material and
    /// colors are loaded into the UI, prices and the buy button are updated, and the state is
    /// activated. The hue snapshots come last, so they match the loaded values and
    /// ResetSaturationIfNeed reacts only to later hue changes.
    /// </summary>
    private void ActivateState( EStateType statePaint )
    {
        DeactivateCurrentState();
        m_statePaint        = statePaint;
        m_currentPaintState = FindState( statePaint );

        // Only Body, Spokes and Rims get the material selector and the chameleon check.
        if ( new[] { EStateType.Body, EStateType.Spokes, EStateType.Rims }.Contains( m_statePaint ) ) {
            canChangeMaterial.value = true;
            CheckChameleonScheme( m_statePaint );
            alphaEnable.value = false;
            metalicEnable.value = false;
        } else {
            alphaEnable.value = false;
            metalicEnable.value = false;
            canChangeMaterial.value = false;
        }

        // Clears both flags so that loading values below is not treated as a user edit.
        m_changeColorInProgress = false;
        m_needBuy               = false;
        SetMaterials();
        SetColorValues();
        CheckColorStates();
        AutoSelectFavoriteColor();
        UpdateBottomPanel();
        m_currentPaintState.Activate();

        m_prevColorH                    = colorH.value;
        m_prevColorH2                   = colorH2.value;
        m_prevColorH3                   = colorH3.value;
    }

    /// <summary>
    /// Going back to the list (-1) also deactivates the open state. Any other value outside the
    /// five categories throws.
    /// </summary>
    public void UpdateTopPanel()
    {
        if (modeIndex.value == -1)
        {
            DeactivateCurrentState();
            ShowTopPanel(ETopPanelState.Title, LocalizationKeys.customization_paint.Localized(), null);
        }
        else
        {
            switch ( (EStateType)modeIndex.value ) {
            case EStateType.Body:
                ShowTopPanel( ETopPanelState.Title, LocalizationKeys.lvlup_paintcar.Localized(), null);
                break;
            case EStateType.Rims:
                ShowTopPanel( ETopPanelState.Title, LocalizationKeys.lvlup_paintrim.Localized(), null );
                break;
            case EStateType.Spokes:
                ShowTopPanel( ETopPanelState.Title, LocalizationKeys.lvlup_paintspokes.Localized(), null);
                break;
            case EStateType.Glass:
                ShowTopPanel( ETopPanelState.Title, LocalizationKeys.lvlup_paintglass.Localized(), null );
                break;
            case EStateType.Smoke:
                ShowTopPanel( ETopPanelState.Title, LocalizationKeys.lvlup_paintsmoke.Localized(), null);
                break;
            default:
                throw new ArgumentOutOfRangeException();
            }
        }

        BringForwardByDepth();
    }

    /// <summary>
    /// Builds the controller hints. On the list they are back and select. Inside a category they
    /// are back and buy, then either save and apply favorite (apply only for a non-empty slot) or
    /// select and open favorites, with reset last.
    /// </summary>
    public void UpdateBottomPanel()
    {
        var buttons = new List<ActionHintData>();

        if ( modeIndex.value == -1 ) {
            buttons.AddRange(new[]
            {
                new ActionHintData
                {
                    hint   = LocalizationKeys.nav_hint_goto_back.Localized(),
                    type   = GameInput.ActionType.NavCancelBtnB,
                    action = NavigationCancel
                },
                new ActionHintData
                {
                    hint   = LocalizationKeys.nav_hint_select.Localized(),
                    type   = GameInput.ActionType.NavSelectBtnA,
                    action = NavigationSubmit
                }
            } );
        } else {
            buttons.AddRange(new[]
            {
                new ActionHintData
                {
                    hint   = LocalizationKeys.nav_hint_goto_back.Localized(),
                    type   = GameInput.ActionType.NavCancelBtnB,
                    action = NavigationCancel
                },
                new ActionHintData
                {
                    hint   = LocalizationKeys.ShopBuy.Localized(),
                    type   = GameInput.ActionType.NavAdditional0BtnX,
                    action = NavigationBuy
                }
            } );
            
            if ( favoritesMode.value ) {
                buttons.Add( new ActionHintData
                {
                    hint   = LocalizationKeys.nav_hint_override.Localized(),
                    type   = GameInput.ActionType.NavAdditionalPrevBtnL2,
                    action = SaveSelectFavoriteColor
                } );

                if ( !m_colorPresets[navFavColorsIndex.value].isEmpty.value ) {
                    buttons.Add( new ActionHintData
                    {
                        hint   = LocalizationKeys.nav_hint_apply.Localized(),
                        type   = GameInput.ActionType.NavAdditionalNextBtnR2,
                        action = ApplySelectFavoriteColor
                    } );
                }
            } else {
                buttons.AddRange(new[]
                {
                    new ActionHintData
                    {
                        hint   = LocalizationKeys.nav_hint_select.Localized(),
                        type   = GameInput.ActionType.NavSelectBtnA,
                        action = NavigationSubmit
                    },
                    new ActionHintData
                    {
                        hint   = LocalizationKeys.nav_hint_favorite_colors.Localized(),
                        type   = GameInput.ActionType.NavBtnExpand,
                        action = NavigationFavoriteColors
                    }
                } );
            }

            buttons.Add( new ActionHintData
            {
                hint   = LocalizationKeys.reset.Localized(),
                type   = GameInput.ActionType.NavBtnExpandRight,
                action = NavigationResetColors
            } );
        }

        ShowBottomPanel( buttons.ToArray() );
        BringForwardByDepth();
    }

    private void AutoSelectFavoriteColor()
    {
    }

    /// <summary>
    /// Refreshes the per-category UI: whether wheel-mode controls apply, the price and discount
    /// pair, whether a purchase is pending, and the chameleon toggle.
    /// </summary>
    private void CheckColorStates()
    {
        var state = m_statePaint;
        isWheelMode.value = state == EStateType.Rims || state == EStateType.Spokes;

        var carCost = CalcCostColor((int)state);
        var materialCost = 1;

        ScriptableSingleton<SubscriptionDiscounts>.instance.GetCostAndDiscount( (int)m_playerCar.coinsFactor, 
                                                                                ref carCost, ref materialCost );

        cost.value = carCost;
        discountedPrice.value = materialCost;
        showBuyButton.value   = m_itemsToBuy.ContainsKey( state );
        CheckChameleonScheme( state );
    }

    /// <summary>
    /// coinsFactor - 1 is clamped at 0, so coinsFactor 0 and 1 both pick the first tier. A
    /// coinsFactor above 5 runs past the five tiers and throws.
    /// </summary>
    private int CalcCostColor( int stateType )
    {
        var levelM = (int)m_playerCar.coinsFactor - 1;
        if ( levelM < 0 ) levelM = 0;
        return m_costs[(EStateType)stateType][levelM];
    }

    /// <summary>
    /// Sets materialIndex from the preview id for this category and axle; glass and smoke use 1.
    /// UpdateMaterialSelector then refreshes the label, and writes the id back only during an edit.
    /// </summary>
    private void SetMaterials()
    {
        var wheelMode = (WheelMode)this.wheelMode.value;
        switch ( m_statePaint ) {
        case EStateType.Body:
            materialIndex.value = m_previewSettings.colorId ?? m_playerCar.defaultColorId;
            break;
        case EStateType.Rims:
            materialIndex.value = wheelMode == WheelMode.Forward || wheelMode == WheelMode.All
                ? m_previewSettings.wheelRimColorFrontId ?? 1
                : m_previewSettings.wheelRimColorRearId ?? 1;
            break;
        case EStateType.Spokes:
            materialIndex.value = wheelMode == WheelMode.Forward || wheelMode == WheelMode.All
                ? m_previewSettings.wheelSpokeColorFrontId ?? 1
                : m_previewSettings.wheelSpokeColorRearId ?? 1;
            break;
        case EStateType.Glass:
        case EStateType.Smoke:
            materialIndex.value = 1;
            break;
        }

        UpdateMaterialSelector();
    }

    /// <summary>
    /// Loads the open category's preview colors into the sliders. Missing body colors fall back to
    /// the car defaults, glass and smoke to their default metadata color and then grey, and wheel
    /// parts to white. In All mode, unequal front and rear colors are averaged with white specular
    /// and duo. For example, red (1,0,0,1) and blue (0,0,1,1) give (0.5,0,0.5,1).
    /// </summary>
    private void SetColorValues()
    {
        var materialId = GetPreviewMaterialId( m_statePaint );

        var wheelMode = (WheelMode)this.wheelMode.value;

        switch ( m_statePaint ) {
        case EStateType.Body:
            SetColorValues( materialId,
                            m_previewSettings.bodyColor ?? m_playerCar.defaultColor,
                            m_previewSettings.bodySpecularColor ?? m_playerCar.defaultSpecularColor,
                            m_previewSettings.bodyDuoColor ?? m_playerCar.defaultDuoColor );
            break;
        case EStateType.Glass:
            // If the metadata color is null, grey is used.
            var glassColor =
                m_previewSettings.glassColor ?? m_db.GetById<GlassColorMeta>( m_playerCar.defaultGlassColorId ).color ??
                Color.grey;
            SetColorValues( materialId, glassColor, Color.white, Color.white );
            break;
        case EStateType.Rims:
            switch ( wheelMode ) {
            case WheelMode.Forward:
                SetColorValues( materialId,
                                m_previewSettings.wheelRimFrontColor ?? Color.white,
                                m_previewSettings.wheelRimFrontSpecColor ?? Color.white,
                                m_previewSettings.wheelRimFrontDuoColor ?? Color.white );
                break;
            case WheelMode.Rear:
                SetColorValues( materialId,
                                m_previewSettings.wheelRimRearColor ?? Color.white,
                                m_previewSettings.wheelRimRearSpecColor ?? Color.white,
                                m_previewSettings.wheelRimRearDuoColor ?? Color.white );
                break;
            case WheelMode.All:
                var c1 = m_previewSettings.wheelRimFrontColor ?? Color.white;
                var c2 = m_previewSettings.wheelRimRearColor ?? Color.white;
                // Color.Equals compares the components exactly.
                if (c1.Equals( c2 )) {
                    SetColorValues( materialId,
                                    c1,
                                    m_previewSettings.wheelRimFrontSpecColor ?? Color.white,
                                    m_previewSettings.wheelRimFrontDuoColor ?? Color.white );
                } else {
                    SetColorValues( materialId, ( c1 + c2 ) * 0.5f, Color.white, Color.white );
                }
                break;
            }
            break;
        case EStateType.Spokes:
            switch ( wheelMode ) {
            case WheelMode.Forward:
                SetColorValues( materialId,
                                m_previewSettings.wheelSpokeFrontColor ?? Color.white,
                                m_previewSettings.wheelSpokeFrontSpecColor ?? Color.white,
                                m_previewSettings.wheelSpokeFrontDuoColor ?? Color.white );
                break;
            case WheelMode.Rear:
                SetColorValues( materialId,
                                m_previewSettings.wheelSpokeRearColor ?? Color.white,
                                m_previewSettings.wheelSpokeRearSpecColor ?? Color.white,
                                m_previewSettings.wheelSpokeRearDuoColor ?? Color.white );
                break;
            case WheelMode.All:
                var c1 = m_previewSettings.wheelSpokeFrontColor ?? Color.white;
                var c2 = m_previewSettings.wheelSpokeRearColor ?? Color.white;
                if (c1.Equals( c2 )) {
                    SetColorValues( materialId,
                                    c1,
                                    m_previewSettings.wheelSpokeFrontSpecColor ?? Color.white,
                                    m_previewSettings.wheelSpokeFrontDuoColor ?? Color.white );
                } else {
                    SetColorValues( materialId, ( c1 + c2 ) * 0.5f, Color.white, Color.white );
                }
                break;
            }
            break;
        case EStateType.Smoke:
            var smokeColor = m_previewSettings.smokeColor
                             ?? m_db.GetById<SmokeColorMeta>( m_playerCar.defaultSmokeColorId ).color
                             ?? Color.grey;
            SetColorValues( materialId, smokeColor, Color.white, Color.white );
            break;
        }
    }

    /// <summary>
    /// Writes the three colors into the nine channel properties, converting them to HSB unless
    /// rgbScheme is set, and sets materialIndex for material categories. Each property write can
    /// fire its layer's handler, so this passes through ColorChanger unless m_categorySelected
    /// blocks it. AllColorsChanger then pushes the full set at once.
    /// </summary>
    private void SetColorValues( int materialId, Color colorMain, Color colorSpec, Color colorDuo )
    {
        if ( m_statePaint == EStateType.Body || m_statePaint == EStateType.Rims || m_statePaint == EStateType.Spokes ) {
            materialIndex.value = materialId;
        }

        if ( rgbScheme.value ) {
            colorA.value  = colorMain.a;

            colorH.value  = colorMain.r;
            colorS.value  = colorMain.g;
            colorV.value  = colorMain.b;
            colorH2.value = colorSpec.r;
            colorS2.value = colorSpec.g;
            colorV2.value = colorSpec.b;
            colorH3.value = colorDuo.r;
            colorS3.value = colorDuo.g;
            colorV3.value = colorDuo.b;
        } else {
            // HSB mode keeps the main color's alpha in colorA. The specular and duo alpha are not
            // kept.
            var c = HSBColor.FromColor( colorMain );
            colorA.value = c.a;
            colorH.value = c.h;
            colorS.value = c.s;
            colorV.value = c.b;
            c            = HSBColor.FromColor( colorSpec );
            colorH2.value = c.h;
            colorS2.value = c.s;
            colorV2.value = c.b;
            c             = HSBColor.FromColor( colorDuo );
            colorH3.value = c.h;
            colorS3.value = c.s;
            colorV3.value = c.b;

            UpdateSaturateBrightnessGradient();
        }

        UpdateMaterialSelector();
        AllColorsChanger();
        ColorsToHex();
    }

    private void UpdateSaturateBrightnessGradient()
    {
        colorGradient.value  = new HSBColor( colorH.value, 1, 1, 1 ).ToColor();
        colorGradient2.value = new HSBColor( colorH2.value, 1, 1, 1 ).ToColor();
        colorGradient3.value = new HSBColor( colorH3.value, 1, 1, 1 ).ToColor();
    }

    /// <summary>
    /// Rebuilds all three layer colors from the properties and applies them together. In HSB mode
    /// alpha is used for glass only. In RGB mode colorA is used for every category.
    /// </summary>
    private void AllColorsChanger()
    {
        Color color;
        Color metalic;
        Color fade;
        if ( rgbScheme.value ) {
            color  = new Color( colorH.value,  colorS.value,  colorV.value, colorA.value);
            metalic = new Color( colorH2.value, colorS2.value, colorV2.value );
            fade = new Color( colorH3.value, colorS3.value, colorV3.value );
        } else {
            color  = new HSBColor( colorH.value,  colorS.value,  colorV.value, ConvertType(m_statePaint) == CarVisualManager.CustomizationType.GlassColor ? colorA.value : 1f ).ToColor();
            metalic = new HSBColor( colorH2.value, colorS2.value, colorV2.value ).ToColor();
            fade = new HSBColor( colorH3.value, colorS3.value, colorV3.value ).ToColor();
        }
        
        ColorChanger( color, metalic, fade );
    }

    /// <summary>
    /// Handles a change on any main-layer channel. It raises near-zero saturation when the hue
    /// changes, then applies the main color with forceChange so it reaches the preview even outside
    /// an edit.
    /// </summary>
    private void MainLayerChanger()
    {
        ResetSaturationIfNeed( ref m_prevColorH, colorH, colorS );

        var value = rgbScheme.value
            ? new Color( colorH.value, colorS.value, colorV.value, colorA.value)
            : (Color)new HSBColor( colorH.value, colorS.value, colorV.value, ConvertType(m_statePaint) == CarVisualManager.CustomizationType.GlassColor ? colorA.value : 1f ).ToColor();
        ColorChanger( value, null, null, true );
    }

    private void LayerOneChanger()
    {
        ResetSaturationIfNeed( ref m_prevColorH2, colorH2, colorS2 );

        var value = rgbScheme.value
            ? new Color( colorH2.value, colorS2.value, colorV2.value)
            : (Color)new HSBColor( colorH2.value, colorS2.value, colorV2.value, 1 ).ToColor();
        ColorChanger( null, value, null, true );
    }

    private void LayerTwoChanger()
    {
        ResetSaturationIfNeed( ref m_prevColorH3, colorH3, colorS3 );

        var value = rgbScheme.value
            ? new Color( colorH3.value, colorS3.value, colorV3.value )
            : (Color)new HSBColor( colorH3.value, colorS3.value, colorV3.value, 1 ).ToColor();
        ColorChanger( null, null, value, true );
    }

    /// <summary>
    /// When the hue has moved and saturation is below 0.01, saturation is raised to 0.5 so the new
    /// hue is visible, and the snapshot is updated. With higher saturation the snapshot keeps its
    /// old value. Any hue move outside an edit also sets m_needBuy.
    /// </summary>
    private void ResetSaturationIfNeed( ref float prevColor, Property<float> currentColor, Property<float> satValue )
    {
        if ( prevColor != currentColor.value ) {
            if ( satValue.value < 0.01f ) {
                prevColor      = currentColor.value;
                satValue.value = 0.5f;
            }

            if ( !m_needBuy && !m_changeColorInProgress ) {
                m_needBuy = true;
            }
        }
    }

    /// <summary>
    /// Rims and spokes share WheelColor, so redrawing either redraws the wheels.
    /// </summary>
    private static CarVisualManager.ApplyFlags GetApplyFlags (EStateType state) {
        var flags = CarVisualManager.ApplyFlags.None;

        switch (state) {
            case EStateType.Body:
                flags = CarVisualManager.ApplyFlags.BodyColor;
                break;
            case EStateType.Glass:
                flags = CarVisualManager.ApplyFlags.GlassColor;
                break;
            case EStateType.Rims:
                flags = CarVisualManager.ApplyFlags.WheelColor;
                break;
            case EStateType.Spokes:
                flags = CarVisualManager.ApplyFlags.WheelColor;
                break;
            case EStateType.Smoke:
                flags = CarVisualManager.ApplyFlags.SmokeColor;
                break;
        }
        return flags;
    }

    /// <summary>
    /// Writes the given non-null layers into the preview for the open category and axle. When
    /// anything differs from the previous preview values, it redraws and can record a purchase.
    /// Glass and smoke take newColor even when it is null. The whole method is skipped while a
    /// category loads, and outside an edit unless forceChange is set.
    /// </summary>
    public void ColorChanger( Color? newColor, Color? newMetalic, Color? newFade, bool forceChange = false )
    {
        if ( m_categorySelected ) {
            return;
        }
        if ( !m_changeColorInProgress && !forceChange ) {
            return;
        }
        
        // The previous values default to black, white and black. If a main color exists but
        // specular or duo is missing, those are read as blue and yellow, so a first edit of them
        // counts as a change.
        Color r0 = Color.black, g0 = Color.white, b0 = Color.black;
        var colorsChanged = false;
        var wheelMode = (WheelMode)this.wheelMode.value;

        switch ( m_statePaint ) {
        case EStateType.Body:
            if ( m_previewSettings.bodyColor != null ) {
                r0 = (Color)m_previewSettings.bodyColor;
                g0 = m_previewSettings.bodySpecularColor ?? Color.blue;
                b0 = m_previewSettings.bodyDuoColor ?? Color.yellow;
                // Compares a nullable with a boxed Color. A null newFade is never equal, so
                // colorsChanged is true whenever the old main color exists and no duo color is
                // passed.
                colorsChanged = !newFade.Equals( b0 );
            }
            if (newColor != null) {
                m_previewSettings.bodyColor = newColor;
            }
            if ( newMetalic != null ) {
                m_previewSettings.bodySpecularColor = newMetalic;
            }
            if ( newFade != null ) {
                m_previewSettings.bodyDuoColor = newFade;
            }
            break;
        case EStateType.Glass:
            if ( m_previewSettings.glassColor != null ) {
                r0 = (Color)m_previewSettings.glassColor;
            }
            m_previewSettings.glassColor = newColor;
            break;
        case EStateType.Rims:
            if ( wheelMode == WheelMode.Forward || wheelMode == WheelMode.All ) {
                if ( m_previewSettings.wheelRimFrontColor != null ) {
                    r0 = (Color)m_previewSettings.wheelRimFrontColor;
                    g0 = m_previewSettings.wheelRimFrontSpecColor ?? Color.blue;
                    b0 = m_previewSettings.wheelRimFrontDuoColor ?? Color.yellow;
                    colorsChanged = !newFade.Equals( b0 );
                }
                if (newColor != null) {
                    m_previewSettings.wheelRimFrontColor = newColor;
                }
                if ( newMetalic != null ) {
                    m_previewSettings.wheelRimFrontSpecColor = newMetalic;
                }
                if ( newFade != null ) {
                    m_previewSettings.wheelRimFrontDuoColor = newFade;
                }
            }
            // In All mode the rear block runs after the front one and overwrites r0, g0, b0 and
            // colorsChanged, so the change test compares against the rear values.
            if (wheelMode == WheelMode.Rear || wheelMode == WheelMode.All) {
                if ( m_previewSettings.wheelRimRearColor != null ) {
                    r0 = (Color)m_previewSettings.wheelRimRearColor;
                    g0 = m_previewSettings.wheelRimRearSpecColor ?? Color.blue;
                    b0 = m_previewSettings.wheelRimRearDuoColor ?? Color.yellow;
                    colorsChanged = !newFade.Equals( b0 );
                }
                if (newColor != null) {
                    m_previewSettings.wheelRimRearColor = newColor;
                }
                if ( newMetalic != null ) {
                    m_previewSettings.wheelRimRearSpecColor = newMetalic;
                }
                if ( newFade != null ) {
                    m_previewSettings.wheelRimRearDuoColor = newFade;
                }
            }
            break;
        case EStateType.Spokes:
            if ( wheelMode == WheelMode.Forward || wheelMode == WheelMode.All ) {
                if ( m_previewSettings.wheelSpokeFrontColor != null ) {
                    r0 = (Color)m_previewSettings.wheelSpokeFrontColor;
                    g0 = m_previewSettings.wheelSpokeFrontSpecColor ?? Color.blue;
                    b0 = m_previewSettings.wheelSpokeFrontDuoColor ?? Color.yellow;
                    colorsChanged = !newFade.Equals( b0 );
                }
                if ( newColor != null ) {
                    m_previewSettings.wheelSpokeFrontColor = newColor;
                }
                if ( newMetalic != null ) {
                    m_previewSettings.wheelSpokeFrontSpecColor = newMetalic;
                }
                if ( newFade != null ) {
                    m_previewSettings.wheelSpokeFrontDuoColor = newFade;
                }
            }
            if ( wheelMode == WheelMode.Rear || wheelMode == WheelMode.All ) {
                if ( m_previewSettings.wheelSpokeRearColor != null ) {
                    r0 = (Color)m_previewSettings.wheelSpokeRearColor;
                    g0 = m_previewSettings.wheelSpokeRearSpecColor ?? Color.blue;
                    b0 = m_previewSettings.wheelSpokeRearDuoColor ?? Color.yellow;
                    colorsChanged = !newFade.Equals( b0 );
                }
                if ( newColor != null ) {
                    m_previewSettings.wheelSpokeRearColor = newColor;
                }
                if ( newMetalic != null ) {
                    m_previewSettings.wheelSpokeRearSpecColor = newMetalic;
                }
                if ( newFade != null ) {
                    m_previewSettings.wheelSpokeRearDuoColor = newFade;
                }
            }
            break;
        case EStateType.Smoke:
            if ( m_previewSettings.smokeColor != null ) {
                r0 = (Color)m_previewSettings.smokeColor;
            }
            m_previewSettings.smokeColor = newColor;
            break;
        }

        if ( !rgbScheme.value ) {
            UpdateSaturateBrightnessGradient();
        }

        // The same nullable rule applies: passing null for the main or specular layer counts as a
        // change. m_needBuy decides whether the change becomes a pending purchase; the preview is
        // redrawn either way.
        if ( ( !newColor.Equals( r0 ) || !newMetalic.Equals( g0 ) ) || colorsChanged ) {
            if ( m_needBuy ) {
                SetBuyColor( m_statePaint,
                             new ColorBuyMeta
                             {
                                 settingsType = m_statePaint,
                                 settings     = m_previewSettings
                             } );
            }

            ApplyPreviewSettings( GetApplyFlags( m_statePaint ) );
        }

        showBuyButton.value = m_itemsToBuy.ContainsKey( m_statePaint );
        ColorsToHex();
    }

    /// <summary>
    /// Replaces any earlier pending purchase for the category.
    /// </summary>
    private void SetBuyColor( EStateType type, ColorBuyMeta meta )
    {
        if (!m_itemsToBuy.ContainsKey( type ))
        {
            m_itemsToBuy.Add( type, meta );
        }
        else
        {
            m_itemsToBuy[type]=meta;
        }
    }

    /// <summary>
    /// Returns the preview material id for the category and axle. Rims and spokes fall back to 1,
    /// and the other categories to the car's default ids.
    /// </summary>
    private int GetPreviewMaterialId( EStateType stateType )
    {
        var wheelMode = (WheelMode)this.wheelMode.value;

        switch ( stateType ) {
        case EStateType.Body:
            return m_previewSettings.colorId ?? m_playerCar.defaultColorId;
        case EStateType.Glass:
            return m_previewSettings.glassColorId ?? m_playerCar.defaultGlassColorId;
        case EStateType.Rims:
            if ( wheelMode == WheelMode.Forward || wheelMode == WheelMode.All ) {
                return m_previewSettings.wheelRimColorFrontId ?? 1;
            }

            return m_previewSettings.wheelRimColorRearId ?? 1;
        case EStateType.Spokes:
            if ( wheelMode == WheelMode.Forward || wheelMode == WheelMode.All ) {
                return m_previewSettings.wheelSpokeColorFrontId ?? 1;
           }

            return m_previewSettings.wheelSpokeColorRearId ?? 1;
        case EStateType.Smoke:
            return m_previewSettings.smokeColorId ?? m_playerCar.defaultSmokeColorId;
        default:
            return 1;
        }
    }

    /// <summary>
    /// Shows the localized name of the CarColorMeta whose id is materialIndex. Find returns null
    /// when no row matches, and reading name then throws. Outside an edit the method stops after
    /// the label and chameleon check. During an edit it stores the id in the preview for the open
    /// category and axle, redraws, shows the undiscounted price, and registers a purchase once by
    /// clearing m_needBuy.
    /// </summary>
    private void UpdateMaterialSelector()
    {
        materialSelected.value = LocalizationService.Localize( m_materialsCar.Find( x => x.id == materialIndex.value ).name );
        CheckChameleonScheme( m_statePaint );
        if ( !m_changeColorInProgress ) return;
        
        var wheelMode = (WheelMode)this.wheelMode.value;
        switch ( m_statePaint ) {
        case EStateType.Body:
            m_previewSettings.colorId = materialIndex.value;
            break;
        case EStateType.Rims:
            switch ( wheelMode ) {
            case WheelMode.Forward:
                m_previewSettings.wheelRimColorFrontId = materialIndex.value;
                break;
            case WheelMode.Rear:
                m_previewSettings.wheelRimColorRearId = materialIndex.value;
                break;
            default:
                m_previewSettings.wheelRimColorFrontId = materialIndex.value;
                m_previewSettings.wheelRimColorRearId = materialIndex.value;
                break;
            }
            break;
        case EStateType.Spokes:
            switch ( wheelMode ) {
            case WheelMode.Forward:
                m_previewSettings.wheelSpokeColorFrontId = materialIndex.value;
                break;
            case WheelMode.Rear:
                m_previewSettings.wheelSpokeColorRearId = materialIndex.value;
                break;
            case WheelMode.All:
                m_previewSettings.wheelSpokeColorFrontId = materialIndex.value;
                m_previewSettings.wheelSpokeColorRearId = materialIndex.value;
                break;
            }
            break;
        }

        ApplyPreviewSettings( GetApplyFlags( m_statePaint ) );

        cost.value = CalcCostColor((int)m_statePaint);
        if (m_needBuy) {
            m_needBuy = false;
            SetBuyColor( m_statePaint,
                         new ColorBuyMeta
                         {
                             settingsType = m_statePaint,
                             settings     = m_previewSettings
                         } );
        }
    }

    /// <summary>
    /// Material index 4 enables the chameleon controls for the categories that have materials.
    /// Glass and smoke never enable them.
    /// </summary>
    private void CheckChameleonScheme( EStateType stateType )
    {
        switch ( stateType ) {
        case EStateType.Body:
        case EStateType.Rims:
        case EStateType.Spokes:
            chameleonEnable.value = materialIndex.value == 4;
            break;
        default:
            chameleonEnable.value = false;
            break;
        }
    }

    private void ApplyPreviewSettings( CarVisualManager.ApplyFlags applyFlags )
    {
        m_car3dView.ApplyCustomization( applyFlags, m_previewSettings );
    }

    /// <summary>
    /// Persists m_currentSettings, not the preview.
    /// </summary>
    private void SaveCurrentVisualSettings()
    {
        m_carVisualManager.SaveVisualSettingsForCar( m_carId, m_currentSettings );
    }

    private void UpdatePreviews()
    {
    }

    private void UpdatePreviewsAndSave()
    {
        UpdatePreviews();
        SaveCurrentVisualSettings();
    }

    #endregion

    /// <summary>
    /// Maps each category to the visual manager's customization type. The private overload below is
    /// the inverse. Unknown values throw.
    /// </summary>
    public static CarVisualManager.CustomizationType ConvertType (EStateType stateType) {
        switch (stateType) {
        case EStateType.Body:
            return CarVisualManager.CustomizationType.BodyColor;
        case EStateType.Glass:
            return CarVisualManager.CustomizationType.GlassColor;
        case EStateType.Rims:
            return CarVisualManager.CustomizationType.RimColor;
        case EStateType.Smoke:
            return CarVisualManager.CustomizationType.SmokeColor;
        case EStateType.Spokes:
            return CarVisualManager.CustomizationType.SpokesColor;
        default:
            throw new InvalidOperationException();
        }
    }

    private static EStateType ConvertType (CarVisualManager.CustomizationType customizationTypeType) {
        switch (customizationTypeType) {
        case CarVisualManager.CustomizationType.BodyColor:
            return EStateType.Body;
        case CarVisualManager.CustomizationType.GlassColor:
            return EStateType.Glass;
        case CarVisualManager.CustomizationType.RimColor:
            return EStateType.Rims;
        case CarVisualManager.CustomizationType.SmokeColor:
            return EStateType.Smoke;
        case CarVisualManager.CustomizationType.SpokesColor:
            return EStateType.Spokes;
        default:
            throw new InvalidOperationException();
        }
    }
}
