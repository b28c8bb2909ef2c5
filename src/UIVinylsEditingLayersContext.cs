using System.Collections.Generic;
using Binding;
using GameInput;
using UnityEngine;
using VinylSystem;

// The livery editor's hub: the layers of the car's livery, "+" first, then layer 0 (bottom) upwards. A layer is
// edited (UIVinylsEditingContext), gets another decal, moves up or down, or is removed; "+" and X add a layer
// through the decal picker. Back puts the livery on the car and saves it (into the applied preset too).
public class UIVinylsEditingLayersContext : Binding.Base.BaseBindingBehaviourTarget
{
    // A row of the layers list: "+" (layer null) or a layer.
    public class LayerElementData : BaseListElementData
    {
        public readonly BoolProperty isPlus = new BoolProperty();
        public readonly StringProperty title = new StringProperty();
        public readonly TextureProperty icon = new TextureProperty();

        public VinylLayer layer { get; private set; }

        public LayerElementData(VinylLayer layer, int index)
        {
            this.layer = layer;
            isPlus.value = layer == null;
            if (layer != null)
            {
                title.value = "Layer " + (index + 1);
                VinylMeta.Vinyl meta = VinylMetaProvider.instance.meta.GetVinylById(layer.rawId);
                icon.value = VinylSystemKernel.LoadPreviewTexture(meta != null ? meta.texturePath : string.Empty);
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            UIUtils.UnloadTexProp(icon);
        }
    }

    [ContextDependency]
    private GarageCar3dViewContext m_car3dView;

    [DI.Dependency]
    private GamePrefs m_prefs;

    [DI.Dependency]
    private CarVisualManager m_carVisualManager;

    private readonly ListProperty m_layersList = new ListProperty();
    private readonly StringProperty m_layersCount = new StringProperty();

    private VinylWrapEditor m_editor;
    private int m_selection = -1;

    // Raw id of the selected layer's vinyl (-1: "+"); the decal picker opens its category.
    public int selectedRawId { get; private set; } = -1;

    // The decal picker replaces the vinyl of the selected layer instead of adding a layer.
    public bool mustReplace { get; set; }

    // List index of the selected layer (layer index + 1), -1 for "+".
    public int revertSelectedLayerIndex { get; private set; } = -1;

    public int layersCount
    {
        get { return m_editor != null ? m_editor.layersCount : 0; }
    }

    private void Awake()
    {
        m_layersList.multiSelection = false;
        m_layersList.OnSelectionChanged += OnSelectionChanged;
        m_layersList.OnClick += OnClickItem;
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.vinyls_editing_title.Localized());

        m_editor = VinylSystemKernel.instance.editor;
        RaceCar car = m_car3dView != null ? m_car3dView.GetRaceCar() : null;
        CarModel model = car != null ? car.carModel : null;
        // coming from the presets (not back from a layer): the car's saved livery
        if (!m_editor.isLiveryEditing || m_editor.carModel != model)
        {
            m_editor.StartEditLivery(model);
            m_editor.ReplaceAllLayers(GetVisualSettings().vinylLayers);
            m_selection = -1;
        }
        m_editor.CompleteEditLayer();
        mustReplace = false;
        FillList();
    }

    private void FillList()
    {
        int keep = m_selection;
        m_layersList.Clear();
        m_layersList.Add(new LayerElementData(null, -1));
        for (int i = 0; i < m_editor.layersCount; i++)
        {
            m_layersList.Add(new LayerElementData(m_editor.GetLayer(i), i));
        }
        m_layersCount.value = string.Format("{0} / {1}", m_editor.layersCount, VinylSystemConfig.config.maxLayers);
        m_selection = -1;
        Select(Mathf.Clamp(keep, 0, m_layersList.count - 1));
    }

    private void Select(int index)
    {
        if (index < 0 || index >= m_layersList.count)
        {
            return;
        }
        if (m_selection == index && m_layersList.GetByIndex(index).selected)
        {
            return;
        }
        m_layersList.Selection(index);
    }

    private void OnSelectionChanged(BaseListElementData data)
    {
        if (!data.selected)
        {
            return;
        }
        m_selection = m_layersList.IndexOf(data);
        VinylLayer layer = (data as LayerElementData)?.layer;
        selectedRawId = layer != null ? layer.rawId : -1;
        revertSelectedLayerIndex = layer != null ? m_selection : -1;
        m_layersList.ScrollTo(m_selection);
        ShowHints();
    }

    private void OnClickItem(BaseListElementData data)
    {
        if (data.selected)
        {
            Submit();
        }
        else
        {
            Select(m_layersList.IndexOf(data));
        }
    }

    private VinylLayer selectedLayer
    {
        get { return (m_layersList.GetByIndex(m_selection) as LayerElementData)?.layer; }
    }

    private void ShowHints()
    {
        var hints = new List<ActionHintData>
        {
            new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = ActionType.NavCancelBtnB, action = GoToBack },
            new ActionHintData { hint = LocalizationKeys.nav_hint_select.Localized(), type = ActionType.NavSelectBtnA, action = Submit },
            new ActionHintData { hint = LocalizationKeys.nav_hint_add_layer.Localized(), type = ActionType.NavAdditional0BtnX, action = CreateLayer }
        };
        if (selectedLayer != null)
        {
            hints.Add(new ActionHintData { hint = LocalizationKeys.nav_hint_override.Localized(), type = ActionType.NavBtnExpand, action = ReplaceLayer });
            hints.Add(new ActionHintData { hint = LocalizationKeys.nav_hint_remove_slot.Localized(), type = ActionType.NavAdditional1BtnY, action = RemoveLayer });
            hints.Add(new ActionHintData { hint = "-", type = ActionType.NavAdditionalPrevBtnL2, action = MoveLayerDown });
            hints.Add(new ActionHintData { hint = "+", type = ActionType.NavAdditionalNextBtnR2, action = MoveLayerUp });
        }
        ShowBottomPanel(hints.ToArray());
    }

    // A: edit the selected layer, or add one on "+".
    public void Submit()
    {
        VinylLayer layer = selectedLayer;
        if (layer == null)
        {
            CreateLayer();
            return;
        }
        m_editor.StartEditLayer(layer);
        Hide();
        owner.Push<UIVinylsEditingContext>();
    }

    // Picks a decal for a new layer (above the selected one).
    public void CreateLayer()
    {
        if (m_editor == null)
        {
            m_editor = VinylSystemKernel.instance.editor;
        }
        if (m_editor.IsMaxCountLayers())
        {
            GUICommonGodVoice.ShowText(LocalizationKeys.vinyls_max_layers.Localized(), 3);
            return;
        }
        m_editor.CompleteEditLayer();
        mustReplace = false;
        Hide();
        owner.Push<UIVinylsDecalSelectionContext>();
    }

    // Picks another decal for the selected layer.
    public void ReplaceLayer()
    {
        if (selectedLayer == null)
        {
            return;
        }
        m_editor.CompleteEditLayer();
        mustReplace = true;
        Hide();
        owner.Push<UIVinylsDecalSelectionContext>();
    }

    public void RemoveLayer()
    {
        VinylLayer layer = selectedLayer;
        if (layer == null)
        {
            return;
        }
        UIMessageBox.ShowQuestion(LocalizationKeys.window_caption_remove_slot.Localized(), () => { }, LocalizationKeys.Cancel.Localized(), () =>
        {
            m_editor.RemoveLayer(layer);
            FillList();
        }, LocalizationKeys.Yes.Localized());
    }

    [GameHotkey(ActionType.NavAdditionalNextBtnR2)]
    public void MoveLayerUp()
    {
        MoveSelected(1);
    }

    [GameHotkey(ActionType.NavAdditionalPrevBtnL2)]
    public void MoveLayerDown()
    {
        MoveSelected(-1);
    }

    private void MoveSelected(int delta)
    {
        VinylLayer layer = selectedLayer;
        if (layer == null)
        {
            return;
        }
        int index = m_editor.IndexOfLayer(layer) + delta;
        if (index < 0 || index >= m_editor.layersCount)
        {
            return;
        }
        m_editor.MoveLayer(layer, index);
        m_selection = index + 1;
        FillList();
    }

    [GameHotkey(ActionType.NavUp)]
    public void NavUp()
    {
        Select(m_selection - 1);
    }

    [GameHotkey(ActionType.NavDown)]
    public void NavDown()
    {
        Select(m_selection + 1);
    }

    // Puts the livery on the car and saves it, then back to the presets.
    public void GoToBack()
    {
        List<VinylLayer> layers = m_editor.CopyLayers();
        m_editor.CompleteEditLivery();

        int carId = m_prefs.globals.lastCarId;
        CarVisualManager.VisualSettings settings = GetVisualSettings();
        settings.vinylLayers = layers;
        if (settings.vinylPresetId != -1)
        {
            CarVilylsInfo.VinylPreset preset = m_prefs.carSettings.GetVinylsInfoForCar(carId).GetPresetsList().Find(x => x.id == settings.vinylPresetId);
            if (preset != null)
            {
                preset.layers.Clear();
                foreach (VinylLayer layer in layers)
                {
                    preset.layers.Add(layer.Copy());
                }
            }
            else
            {
                settings.vinylPresetId = -1;
            }
        }
        m_carVisualManager.SaveVisualSettingsForCar(carId, settings);
        if (m_car3dView != null)
        {
            m_car3dView.ApplyCustomization(CarVisualManager.ApplyFlags.BodyColor, settings);
        }

        m_selection = -1;
        Hide();
        owner.Push<UIVinylsContext>();
    }

    private CarVisualManager.VisualSettings GetVisualSettings()
    {
        return m_prefs.carSettings.GetVisualForCar(m_prefs.globals.lastCarId);
    }
}
