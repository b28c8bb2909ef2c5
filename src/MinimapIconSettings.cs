using UnityEngine;

// Resources/MinimapIconSettings: the colours network players get on the minimap (and on their cars), one each.
public class MinimapIconSettings : ScriptableObject
{
    public Color[] networkColors =
    {
        new Color(0.93f, 0.26f, 0.21f),
        new Color(0.13f, 0.59f, 0.95f),
        new Color(0.30f, 0.69f, 0.31f),
        new Color(1.00f, 0.76f, 0.03f),
        new Color(0.61f, 0.15f, 0.69f),
        new Color(1.00f, 0.60f, 0.00f),
        new Color(0.00f, 0.74f, 0.83f),
        new Color(0.91f, 0.12f, 0.39f),
        new Color(0.55f, 0.76f, 0.29f),
        new Color(0.47f, 0.33f, 0.28f)
    };
}
