using UnityEngine;

public static class UnityExtensions
{
    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        return component != null ? component : gameObject.AddComponent<T>();
    }

    // The first object with that name below this one (depth first), else null.
    public static GameObject FindChildWithName(this GameObject gameObject, string name)
    {
        Transform found = FindChild(gameObject.transform, name);
        return found != null ? found.gameObject : null;
    }

    // The rectangle the RectTransform covers in screen pixels (screen-space canvas).
    public static Rect GetScreenRect(this RectTransform rectTransform)
    {
        Vector3 position = rectTransform.position;
        Vector3 scale = rectTransform.lossyScale;
        Rect rect = rectTransform.rect;
        return new Rect(position.x + rect.xMin * scale.x, position.y + rect.yMin * scale.y, rect.width * scale.x, rect.height * scale.y);
    }

    public static Vector2 GetFirstTouchOrMousePosition()
    {
        if (Input.touchCount > 0)
            return Input.GetTouch(0).position;
        return Input.mousePosition;
    }

    private static Transform FindChild(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == name)
                return child;
            Transform found = FindChild(child, name);
            if (found != null)
                return found;
        }
        return null;
    }
}
