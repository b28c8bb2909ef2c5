/*
 * Wraps one minimap icon's Image and RectTransform behind simple properties. Sprite and colour
 * access do nothing when no Image is attached, and the RectTransform is looked up once and cached.
 * Init binds the item to a MinimapIcon, turns it by the icon's yaw and takes the sprite for the
 * icon's type from the minimap.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMinimapItem : MonoBehaviour
{
    [SerializeField] private Image m_image;
    private RectTransform m_rectTransform;

    public Sprite image
    {
        get => m_image != null ? m_image.sprite : null;
        set { if(m_image != null) m_image.sprite = value; }
    }

    public Color color
    {
        get => m_image != null ? m_image.color : Color.white;
        set { if (m_image != null) m_image.color = value; }
    }

    public Vector2 position
    {
        get => rectTransform.anchoredPosition;
        set => rectTransform.anchoredPosition = value;
    }
    public Vector2 size
    {
        get => rectTransform.sizeDelta;
        set => rectTransform.sizeDelta = value;
    }
    public Vector2 scale
    {
        get { return rectTransform.localScale; }
        set { rectTransform.localScale = value; }
    }

    public float angle
    {
        get => rectTransform.localEulerAngles.z;
        // Only the z rotation is written; x and y are reset to zero.
        set => rectTransform.localEulerAngles = Vector3.forward * value;
    }

    public MinimapIcon icon { get; private set; }
    public RectTransform rectTransform => m_rectTransform ?? (m_rectTransform = transform as RectTransform);

    private void Awake()
    {
        if (m_image == null)
            m_image = GetComponent<Image>();
    }
    private void OnValidate()
    {
        if (m_image == null)
            Debug.LogError($"{name} - m_image == null");
    }

    public void Init(MinimapIcon icon)
    {
        // Binding the same icon again is skipped, so angle and sprite are not reapplied.
        if (this.icon == icon)
            return;

        this.icon = icon;
        // The icon transform's y rotation is negated to become the UI z rotation.
        this.angle = -icon.cachedTransform.localEulerAngles.y;
        var type = Minimap.instance.GetIconType(icon.typeIndex);
        this.image = type.icon;
    }
}
