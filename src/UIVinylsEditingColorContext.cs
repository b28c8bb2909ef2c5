/*
 * Lets the player recolor each color slot of the vinyl layer currently open in the editor. The
 * player can pick from a seven-entry preset row and a generated 10 by 21 grid, or drag hue,
 * saturation, brightness and alpha sliders. Every path ends in SelectColor, which writes the color
 * straight into the editing layer and refreshes the hex text, so the layer changes live.
 * OnActivate must run first: it fetches the editor, keeps the layer's color array for GoToBack,
 * builds the grid and opens slot 0. Gamepad hotkeys move between the origin color, presets, grid
 * cells, sliders, tabs and color slots.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Utils;
using VinylSystem;
using GameInput;
using Binding;
using Binding.Base;
using ArrayExtension;

public class UIVinylsEditingColorContext : BaseBindingBehaviourTarget
{
    /// <summary>
    /// Hue, saturation, brightness and alpha behind the slider tab; Awake makes any change to one
    /// of them rebuild the layer color through OnHSBColorsChanger.
    /// </summary>
    readonly public FloatProperty colorH = new FloatProperty(0);
    readonly public FloatProperty colorS = new FloatProperty(0);
    readonly public FloatProperty colorV = new FloatProperty(0);
    readonly public FloatProperty colorA = new FloatProperty(0);
    /// <summary>
    /// Pure hue at full saturation and brightness, kept in step with colorH by OnHSBColorsChanger.
    /// </summary>
    readonly public ColorProperty colorGradient = new ColorProperty(Color.white);
    readonly public StringProperty layerName = new StringProperty();
    /// <summary>
    /// Current color as eight uppercase hex digits RRGGBBAA, written by SelectColor and used as the
    /// starting text in EditHex.
    /// </summary>
    readonly public StringProperty mainHex = new StringProperty();

    readonly public StringProperty firstColor = new StringProperty("Hue");
    readonly public StringProperty secondColor = new StringProperty("Saturation");
    readonly public StringProperty thirdColor = new StringProperty("Brightness");
    readonly public StringProperty alphaColor = new StringProperty("Alpha");

    private VinylSystem.VinylWrapEditor m_vinylsEditor;
    private VinylSystem.VinylLayer m_vinyl;
    private ColorProperty m_originColor = new ColorProperty();
    /// <summary>
    /// True while the slot's color from when it was opened is in use rather than a list item;
    /// OnColorSelection clears it and NavDown reads it to jump to grid cell 0.
    /// </summary>
    private BoolProperty m_selectedOrigin = new BoolProperty(true);
    /// <summary>
    /// Grid cells are stored row-major (index = row * 21 + column), which all grid navigation
    /// relies on; entry 0 of the preset row mirrors the slider color.
    /// </summary>
    private ListProperty m_colorList = new ListProperty();
    private ListProperty m_prevColorList = new ListProperty();
    private List<UIColorChangerContext> m_colorSliders = new List<UIColorChangerContext>();
    /// <summary>
    /// Color array taken on activation; GoToBack hands it back to the editor to drop this screen's
    /// edits.
    /// </summary>
    private Color[] m_colorsCopy;
    private int m_colorSliderIndex;
    /// <summary>
    /// Number of color slots on the layer, read from its color array in OnActivate and used as the
    /// upper bound in SelectLayer.
    /// </summary>
    private int m_layerCount = 1;
    private int m_layerIndex;
    /// <summary>
    /// Tab 0 is the grid and tab 1 the sliders; m_tabCount bounds SelectTab.
    /// </summary>
    private IntProperty m_tabIndex = new IntProperty(0);
    private int m_tabCount = 2;

    public bool isGridMode => m_tabIndex.value == 0;

    private int m_colorGridRows = 10;
    private int m_colorGridCols = 21;

    /// <summary>
    /// Optional leading # then exactly 6 or 8 hex digits: #FF8800 and FF8800FF match, FF880 does
    /// not.
    /// </summary>
    private const string HEX_PATTERN = "^[#]?([A-Fa-f0-9]{6}|[A-Fa-f0-9]{8})$";

    private void Awake()
    {
        // Takes every UIColorChangerContext below this object, inactive ones included, and gives
        // each a smooth-slide getter and setter; the setter rebuilds the color before writing the
        // new slider value.
        GetComponentsInChildren(true, m_colorSliders);
        foreach (var itr in m_colorSliders)
        {
            itr.AddSmoothSlideTrait(
               () => {
                   return itr.slider.value;
               },
               value => {
                   OnHSBColorsChanger();
                   itr.slider.value = value;
               });
        }
        colorA.OnValueChanged += OnHSBColorsChanger;
        colorH.OnValueChanged += OnHSBColorsChanger;
        colorS.OnValueChanged += OnHSBColorsChanger;
        colorV.OnValueChanged += OnHSBColorsChanger;
        // Seeds the preset row with seven fixed colors; Confirm later puts recent colors at the
        // front while keeping this count.
        m_prevColorList.Add(new VinylColorListElementData(Color.red));
        m_prevColorList.Add(new VinylColorListElementData(Color.green));
        m_prevColorList.Add(new VinylColorListElementData(Color.blue));
        m_prevColorList.Add(new VinylColorListElementData(Color.yellow));
        m_prevColorList.Add(new VinylColorListElementData(Color.grey));
        m_prevColorList.Add(new VinylColorListElementData(Color.black));
        m_prevColorList.Add(new VinylColorListElementData(Color.white));
        // Both lists share the same handlers, so a selection or click from either list takes one
        // code path.
        m_prevColorList.OnSelectionChanged += OnColorSelection;
        m_colorList.OnSelectionChanged += OnColorSelection;
        m_prevColorList.OnClick += OnColorItemClick;
        m_colorList.OnClick += OnColorItemClick;
    }

    private void FillColors()
    {
        // Builds the grid only once per component; later activations find the list already filled.
        if (m_colorList.count > 0)
            return;

        float pivot = m_colorGridRows * 0.5f;

        HSBColor hsbColor = new HSBColor(Color.white);
        for (int i = 0; i < m_colorGridRows; i++)
        {
            for (int j = 0; j < m_colorGridCols; j++)
            {
                // Column 0 is a gray ramp with hue and saturation 0 and brightness i / 10, so row
                // 0 is black and row 9 is 0.9.
                if (j == 0)
                {
                    hsbColor.h = 0;
                    hsbColor.s = 0;
                    hsbColor.b = (float)i / m_colorGridRows;
                }
                else
                {
                    // Columns 1 to 20 spread hue from 0 to 1 in steps of 1/19. With pivot 5,
                    // saturation stays 1 on rows 0 to 5 and falls to 0.2 by row 9, while
                    // brightness climbs from 0.1 at row 0 (0.5 at row 2) to its top from row 5;
                    // row 7, column 1 gives hue 0, saturation 0.6.
                    hsbColor.h = (j - 1) / (m_colorGridCols - 2f);
                    hsbColor.s = 1 - Mathf.Clamp01((i - pivot) / pivot);
                    hsbColor.b = Mathf.Clamp01(i / pivot) + 0.1f;
                }
                m_colorList.Add(new VinylColorListElementData(hsbColor.ToColor()));
            }
        }
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.vinyls_editing_title.Localized());

        ShowBottomPanel(
            new ActionHintData
            {
                hint = LocalizationKeys.nav_hint_goto_back.Localized(),
                type = ActionType.NavCancelBtnB,
                action = GoToBack
            },
            new ActionHintData
            {
                hint = LocalizationKeys.confirm.Localized(),
                type = ActionType.NavSelectBtnA,
                action = Confirm
            }
        );

        // The editor and its editing layer are fetched on each activation, so the screen works on
        // whichever layer is open now.
        m_vinylsEditor = VinylSystem.VinylSystemKernel.instance.editor;
        m_vinyl = m_vinylsEditor.editingLayer;
        // This array is taken before any SelectColor call on this activation and is what GoToBack
        // hands back.
        m_colorsCopy = m_vinyl.colors.Copy();
        m_layerCount = m_vinyl.colors.Length;

        FillColors();
        // Opens the first color slot and reapplies its current color.
        SelectLayer(0);
    }

    /// <summary>
    /// Drops any list selection and reapplies the slot color captured by SelectLayer, returning to
    /// the color the slot had when it was opened.
    /// </summary>
    public void SetOriginColor()
    {
        m_selectedOrigin.value = true;
        m_prevColorList.SelectionAll(false);
        m_colorList.SelectionAll(false);
        SelectColor(m_originColor.value);
    }

    private void SetPreviwColor(Color color)
    {
        // Each write below can raise OnValueChanged and run OnHSBColorsChanger; after the last
        // write, to colorV, all four properties match the given color.
        HSBColor hSBColor = HSBColor.FromColor(color);
        colorA.value = hSBColor.a;
        colorH.value = hSBColor.h;
        colorS.value = hSBColor.s;
        colorV.value = hSBColor.b;
    }

    private void OnHSBColorsChanger()
    {
        // Rebuilds the color from the four slider values and applies it. It also stores it in
        // preset 0, so that entry shows the latest slider color and Confirm can compare against
        // it.
        Color newHSBColor = new HSBColor(colorH.value, colorS.value, colorV.value, colorA.value).ToColor();
        colorGradient.value = new HSBColor(colorH.value, 1, 1, 1).ToColor();
        SelectColor(newHSBColor);
        (m_prevColorList.GetByIndex(0) as VinylColorListElementData).color = newHSBColor;
    }

    public void SelectTab(int index)
    {
        // Indices outside 0 to 1 are ignored. The grid tab starts on preset 0; the slider tab
        // loads the slot's present color into the sliders and gives key focus back to the last
        // slider used.
        if (index >= 0 && index < m_tabCount)
        {
            m_tabIndex.value = index;
            
            if (isGridMode)
            {
                m_prevColorList.Selection(0);
                m_colorList.SelectionAll(false);
            }
            else
            {
                SetPreviwColor(m_vinyl.colors[m_layerIndex]);
                SelectColorSlider(m_colorSliderIndex);
            }
        }
    }

    private void SelectPrevColor(int index)
    {
        // Out-of-range indices are ignored, which navigation relies on at the list edges; choosing
        // in one list clears the other, so only one list holds a selection.
        if (index >= 0 && index < m_prevColorList.count)
        {
            m_prevColorList.Selection(index);
            m_colorList.SelectionAll(false);
        }
    }

    private void SelectGridColor(int index)
    {
        // Same rule for the grid: an index past either end, such as a row step below the last row,
        // does nothing.
        if (index >= 0 && index < m_colorList.count)
        {
            m_colorList.Selection(index);
            m_prevColorList.SelectionAll(false);
        }
    }

    private void SelectColor(Color color)
    {
        // Writes the color into the active slot of the editing layer and formats the hex text from
        // its byte form, so Color.red gives FF0000FF.
        m_vinylsEditor.SetColorToEditingLayer(color, m_layerIndex);
        Color32 color32 = color;
        mainHex.value = color32.r.ToString("X2") + color32.g.ToString("X2") + color32.b.ToString("X2") + color32.a.ToString("X2");
    }

    private void SelectLayer(int index)
    {
        // Valid indices are 0 to m_layerCount - 1, so the layer hotkeys stop at both ends. The
        // slot's current color becomes the origin and is reapplied, and on the slider tab the
        // sliders take it too. The label reads Layer 1, Layer 2 and so on only when there is more
        // than one slot.
        if (index >= 0 && index < m_layerCount)
        {
            m_layerIndex = index;
            m_originColor.value = m_vinyl.colors[m_layerIndex];
            SetOriginColor();
            if (!isGridMode)
                SetPreviwColor(m_originColor.value);
            layerName.value = m_layerCount > 1 ? string.Format("Layer {0}", m_layerIndex + 1) : string.Empty;
        }
    }

    private void SelectColorSlider(int index)
    {
        // Highlights one slider and hands it the left and right keys; out-of-range indices from
        // NavUp and NavDown leave the current slider in place.
        if (index >= 0 && index < m_colorSliders.Count)
        {
            m_colorSliderIndex = index;
            foreach (var itr in m_colorSliders)
            {
                itr.selected.value = false;
            }
            m_colorSliders[m_colorSliderIndex].selected.value = true;
            m_colorSliders[m_colorSliderIndex].StartListenKeys(ActionType.NavLeft, ActionType.NavRight, false);
        }
    }

    private void OnColorItemClick(BaseListElementData data)
    {
        // Only items not yet selected react. The preset row is searched first, then the grid, and
        // SelectGridColor ignores a negative grid index.
        if (!data.selected)
        {
            var index = m_prevColorList.IndexOf(data);
            if (index >= 0)
                SelectPrevColor(index);
            else
                SelectGridColor(m_colorList.IndexOf(data));
        }
    }

    private void OnColorSelection(BaseListElementData data)
    {
        // Runs for selection changes in both lists but acts only when an item becomes selected: it
        // leaves origin mode and applies the item's color.
        if (data.selected)
        {
            m_selectedOrigin.value = false;
            var colorData = data as VinylColorListElementData;
            SelectColor(colorData.color);
        }
    }

    public void EditHex()
    {
        var hex = mainHex.value;
        // Prefills the dialog with the current hex. Empty or non-matching input is dropped; a
        // valid code goes through SetPreviwColor, so the sliders and the layer both update.
        UIMessageBox.ShowInputDialog(LocalizationKeys.input_hex_code.Localized(), hex, null, null,
            LocalizationKeys.Cancel.Localized(), x =>
            {
                if (!string.IsNullOrEmpty(x))
                {
                    if (HexValidator(x))
                    {
                        SetPreviwColor(UIPaintCustomizationContext.HexToColor(x));
                    }
                }
            }, LocalizationKeys.Ok.Localized());
    }

    private bool HexValidator(string hex)
    {
        return Regex.IsMatch(hex, HEX_PATTERN);
    }
    
    private void Confirm()
    {
        // Reads the active slot's color now. When it differs from preset 0, the last preset is
        // removed and this color inserted at the front, keeping seven entries. Unlike GoToBack,
        // m_colorsCopy is not written back.
        var origin = m_vinyl.colors[m_layerIndex];
        if ((m_prevColorList.GetByIndex(0) as VinylColorListElementData).color != origin)
        {
            m_prevColorList.RemoveAt(m_prevColorList.count - 1);
            m_prevColorList.Insert(0, new VinylColorListElementData(origin));
        }
        Hide();
        owner.Push<UIVinylsEditingContext>();
    }
    
    private void GoToBack()
    {
        // Writes the activation array back over every slot, undoing this screen's color changes,
        // before returning to the layer editor.
        m_vinylsEditor.SetColorsToEditingLayer(m_colorsCopy);
        
        Hide();
        owner.Push<UIVinylsEditingContext>();
    }

    [GameHotkey(ActionType.NavDown, false, true)]
    private void NavDown()
    {
        // Grid mode moves from a preset into row 0, from the origin to cell 0, or one row down; a
        // step off the bottom is out of range and does nothing. The slider tab focuses the next
        // slider.
        if (isGridMode)
        {
            int index = m_prevColorList.GetSelectedIndex();
            if (index >= 0)
            {
                m_prevColorList.Selection(index, false);
                // Maps a preset onto row 0 as 5 + (int)((index + 1) / 7 * 14), so preset 0 lands
                // on cell 7, preset 3 on cell 13 and preset 6 on cell 19.
                index = 5 + (int)((index + 1f) / m_prevColorList.count * (m_colorGridCols - 7));
                SelectGridColor(index);
            }
            else
            {
                if (m_selectedOrigin.value == true)
                {
                    SelectGridColor(0);
                    return;
                }
                
                index = m_colorList.GetSelectedIndex();
                SelectGridColor(index + m_colorGridCols);
            }
        }
        else
        {
            SelectColorSlider(m_colorSliderIndex + 1);
        }
    }

    [GameHotkey(ActionType.NavUp, false, true)]
    private void NavUp()
    {
        if (isGridMode)
        {
            int index = m_colorList.GetSelectedIndex();
            if (index >= 0)
            {
                // Cells past row 0 move up 21. In row 0, cells 0 to 6 return to the origin color,
                // and cells 7 to 20 map onto the preset row by (int)((index - 6) / 15 * 7). Cell 7
                // gives preset 0 and cell 19 gives preset 6, reversing NavDown.
                if (index > (m_colorGridCols - 1))
                {
                    SelectGridColor(index - m_colorGridCols);
                }
                else if (index < 7)
                {
                    SetOriginColor();
                }
                else
                {
                    m_colorList.Selection(index, false);
                    index = (int)((index - 6f) / (m_colorGridCols - 6f) * m_prevColorList.count);
                    SelectPrevColor(index);
                }
            }
        }
        else
        {
            SelectColorSlider(m_colorSliderIndex - 1);
        }
    }

    [GameHotkey(ActionType.NavRight, false, true)]
    private void NavRight()
    {
        if (isGridMode)
        {
            int index = m_colorList.GetSelectedIndex();
            if (index >= 0)
            {
                // Stops at column 20, found as index % 21, so the selection never wraps to the
                // next row; on the preset row it stops at the last entry.
                if (index % m_colorGridCols < (m_colorGridCols - 1))
                {
                    SelectGridColor(index + 1);
                }
            }
            else
            {
                index = m_prevColorList.GetSelectedIndex();
                if (index + 1 < m_prevColorList.count)
                {
                    m_prevColorList.Selection(index + 1);
                }
            }
        }
    }

    [GameHotkey(ActionType.NavLeft, false, true)]
    private void NavLeft()
    {
        if (isGridMode)
        {
            int index = m_colorList.GetSelectedIndex();
            // Grid cell 0 fails this test and takes the else branch, where a preset index above 0
            // steps left and anything else returns to the origin color; column 0 of later rows
            // does not move.
            if (index > 0)
            {
                if (index % m_colorGridCols > 0)
                {
                    SelectGridColor(index - 1);
                }
            }
            else
            {
                index = m_prevColorList.GetSelectedIndex();
                if (index > 0)
                    m_prevColorList.Selection(index - 1);
                else
                    SetOriginColor();
            }
        }
    }

    [GameHotkey(ActionType.NavAdditionalNextBtnR2, false, false)]
    public void NavNextLayer()
    {
        // R2 and L2 step through the layer's color slots; SelectLayer ignores steps past either
        // end.
        SelectLayer(m_layerIndex + 1);
    }

    [GameHotkey(ActionType.NavAdditionalPrevBtnL2, false, false)]
    public void NavPrevLayer()
    {
        SelectLayer(m_layerIndex - 1);
    }

    [GameHotkey(ActionType.NavNextPage, false, false)]
    public void NavNextPage()
    {
        // Page keys switch between grid and sliders; SelectTab ignores steps outside the two tabs.
        SelectTab(m_tabIndex.value + 1);
    }

    [GameHotkey(ActionType.NavPrevPage, false, false)]
    public void NavPrevPage()
    {
        SelectTab(m_tabIndex.value - 1);
    }
}
