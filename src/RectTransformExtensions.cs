using UnityEngine;

public static class RectTransformExtensions
{
    // Moves the rect under the parent and stretches it over the parent's whole area.
    public static void TieToParent(this RectTransform rectTransform, RectTransform parent)
    {
        if (rectTransform == null || parent == null)
            return;
        rectTransform.SetParent(parent, false);
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
    }
}
