using System;
using UnityEngine;

// The track's minimap in the race scene: the map pictures (one per track stage, blended by the HUD as the car moves
// on), the part of the world they show (boundsCenter/boundsSize in metres on the ground plane, x/z) and the icon
// pictures by type. Until the track gives its bounds (SetBounds), it frames the icons present (checkpoints, cars).
public class Minimap : MonoBehaviour
{
    [Serializable]
    public class TexturePair
    {
        public Texture mainTexture;
    }

    [Serializable]
    public class IconType
    {
        public string name = "";
        public Sprite icon;
    }

    private const float FitMargin = 50f;
    private const float DefaultSide = 1000f;
    private const int MapPixels = 512;

    public static Minimap instance { get; private set; }

    public TexturePair[] textures = new TexturePair[0];
    public Vector2 boundsCenter;
    public Vector2 boundsSize;
    public IconType[] iconTypes = new IconType[0];

    private bool m_autoFit = true;
    private int m_fittedIcons = -1;

    private void Awake()
    {
        instance = this;
        if (boundsSize == Vector2.zero)
            boundsSize = new Vector2(DefaultSide, DefaultSide);
        if (textures.Length == 0)
            textures = new[] { new TexturePair { mainTexture = new Texture2D(MapPixels, MapPixels) { name = name + "_map" } } };
        if (iconTypes.Length == 0)
        {
            iconTypes = new[]
            {
                MakeIconType("car"),
                MakeIconType("checkpoint"),
                MakeIconType("opponent")
            };
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    private void Update()
    {
        if (m_autoFit && MinimapIcon.list.Count != m_fittedIcons)
            FitToIcons();
    }

    // The world square the map pictures show; it stays as given.
    public void SetBounds(Vector2 center, Vector2 size)
    {
        m_autoFit = false;
        boundsCenter = center;
        boundsSize = size;
    }

    public IconType GetIconType(int index)
    {
        if (iconTypes.Length == 0)
            return new IconType();
        return iconTypes[Mathf.Clamp(index, 0, iconTypes.Length - 1)];
    }

    // A square around every icon's position, with a margin.
    public void FitToIcons()
    {
        m_fittedIcons = MinimapIcon.list.Count;
        if (MinimapIcon.list.Count == 0)
            return;
        Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 max = new Vector2(float.MinValue, float.MinValue);
        foreach (MinimapIcon icon in MinimapIcon.list)
        {
            if (icon == null)
                continue;
            Vector3 p = icon.cachedTransform.position;
            min = Vector2.Min(min, new Vector2(p.x, p.z));
            max = Vector2.Max(max, new Vector2(p.x, p.z));
        }
        if (min.x > max.x)
            return;
        float side = Mathf.Max(max.x - min.x, max.y - min.y) + 2f * FitMargin;
        boundsCenter = (min + max) * 0.5f;
        boundsSize = new Vector2(side, side);
    }

    private static IconType MakeIconType(string iconName)
    {
        Texture2D tex = new Texture2D(16, 16) { name = iconName };
        Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, 16f, 16f), new Vector2(0.5f, 0.5f));
        sprite.name = iconName;
        return new IconType { name = iconName, icon = sprite };
    }
}
