using System.Linq;
using Binding.Base;
using UnityEngine;
using UnityEngine.UI;

// The prefabs of the customization screens (see PrefabRecipes): the design menu's tiles, sliders bound both ways to
// the screens' number properties (a view's binding), the paint screen's category tile template, colour rows and
// favourite slots, the vinyl colour screen's rows, the dyno parameter row's slider changer.
public static class CustomizationPrefabs
{
    private const string CategoryIcons = "NewUI/Sprites/Icons/Customization/Categories/";
    private const int FavoriteSlots = 8;

    // The design menu's tiles, left to right.
    [PrefabRecipe(typeof(UIDesignMenuContext))]
    private static void DesignMenu(UIDesignMenuContext menu)
    {
        ElementNavigate paint = PrefabRecipes.AddChild<ElementNavigate>(menu, "Paint");
        ElementNavigate vinyls = PrefabRecipes.AddChild<ElementNavigate>(menu, "Vinyls");
        paint.onSubmit.AddListener(menu.GoToPaint);
        vinyls.onSubmit.AddListener(menu.GoVinyls);
        paint.right = vinyls;
        vinyls.left = paint;
    }

    // The body kit's rim diameter sliders show and set the size captions.
    [PrefabRecipe(typeof(UIBodyCustomizationContext))]
    private static void Body(UIBodyCustomizationContext body)
    {
        Bind(body.frontSlider, body.frontSizeCaption);
        Bind(body.rearSlider, body.rearSizeCaption);
    }

    // Category tiles Body..Smoke; colour rows: main H/S/B (R/G/B), alpha (glass), layer one (metallic), layer two
    // (chameleon), each group shown while its property says so; the favourite colour slots.
    [PrefabRecipe(typeof(UIPaintCustomizationContext))]
    private static void Paint(UIPaintCustomizationContext paint)
    {
        string[] icons = { "custom_body", "custom_rim", "custom_spokes", "custom_glasses", "custom_smoke" };
        PrefabRecipes.SetField(paint, "m_categorySprites", icons.Select(i => Resources.Load<Sprite>(CategoryIcons + i)).ToArray());
        PrefabRecipes.SetField(paint, "m_prefabCategory", Resources.Load<GameObject>("UI/Paint/UIPaintCategory"));

        Transform rows = Group(paint.transform, "Colors", null);
        Transform main = Group(rows, "Main", null);
        ColorRow(main, "Hue", paint.colorH);
        ColorRow(main, "Saturation", paint.colorS);
        ColorRow(main, "Brightness", paint.colorV);
        ColorRow(Group(rows, "Alpha", paint.alphaEnable), "Alpha", paint.colorA);
        Transform layerOne = Group(rows, "LayerOne", paint.metalicEnable);
        ColorRow(layerOne, "Hue", paint.colorH2);
        ColorRow(layerOne, "Saturation", paint.colorS2);
        ColorRow(layerOne, "Brightness", paint.colorV2);
        Transform layerTwo = Group(rows, "LayerTwo", paint.chameleonEnable);
        ColorRow(layerTwo, "Hue", paint.colorH3);
        ColorRow(layerTwo, "Saturation", paint.colorS3);
        ColorRow(layerTwo, "Brightness", paint.colorV3);

        Transform favorites = Group(paint.transform, "Favorites", null);
        for (int i = 0; i < FavoriteSlots; i++)
            PrefabRecipes.AddChild<UIColorPresetContext>(favorites, "Favorite" + i);
    }

    // H/S/B (or R/G/B) and alpha rows of the layer colour.
    [PrefabRecipe(typeof(UIVinylsEditingColorContext))]
    private static void VinylColor(UIVinylsEditingColorContext screen)
    {
        Transform rows = Group(screen.transform, "Colors", null);
        ColorRow(rows, "Hue", screen.colorH);
        ColorRow(rows, "Saturation", screen.colorS);
        ColorRow(rows, "Brightness", screen.colorV);
        ColorRow(rows, "Alpha", screen.colorA);
    }

    // A dyno parameter row: a button (click selects the row, a double click asks for a typed value) and the value
    // slider in a slider changer (held L2/R2 move it).
    [PrefabRecipe(typeof(DynoParamsItemView))]
    private static void DynoParameter(DynoParamsItemView row)
    {
        Button button = PrefabRecipes.AddChild<Button>(row, "Button");
        button.onClick.AddListener(row.OnClick);
        button.gameObject.AddComponent<ButtonDoubleClicker>().doubleClick.AddListener(row.OnDoubleClick);

        GameObject changer = new GameObject("SliderChanger", typeof(RectTransform));
        changer.SetActive(false);
        changer.transform.SetParent(row.transform, false);
        row.sliderValue.transform.SetParent(changer.transform, false);
        changer.AddComponent<UISliderChangerContext>();
        changer.SetActive(true);
    }

    public static void Bind(Slider slider, Property<float> value)
    {
        slider.SetValueWithoutNotify(value.value);
        slider.onValueChanged.AddListener(v => value.value = v);
        value.OnValueChanged += () => slider.SetValueWithoutNotify(value.value);
    }

    // A child object shown while `visible` is true (always when null).
    private static Transform Group(Transform parent, string name, Property<bool> visible)
    {
        GameObject group = new GameObject(name, typeof(RectTransform));
        group.transform.SetParent(parent, false);
        if (visible != null)
        {
            group.SetActive(visible.value);
            visible.OnValueChanged += () => group.SetActive(visible.value);
        }
        return group.transform;
    }

    // A colour row: its slider (0..1) exists before the row wakes, since the row finds it in Awake.
    private static UIColorChangerContext ColorRow(Transform parent, string name, Property<float> value)
    {
        GameObject row = new GameObject(name, typeof(RectTransform));
        row.SetActive(false);
        row.transform.SetParent(parent, false);
        GameObject sliderObject = new GameObject("Slider", typeof(RectTransform));
        sliderObject.transform.SetParent(row.transform, false);
        Bind(sliderObject.AddComponent<Slider>(), value);
        UIColorChangerContext changer = row.AddComponent<UIColorChangerContext>();
        PrefabRecipes.Apply(changer);
        row.SetActive(true);
        return changer;
    }
}
