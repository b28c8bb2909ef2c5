using UnityEngine;

// Shared UI of every state: the UI canvas (the splash and overlay screens go under it) and the chat window.
// The host places it on the "Root" canvas (after the Canvas component).
public class UICommon : MonoBehaviour
{
    private static UIChatContext m_chat;
    private Canvas m_canvas;

    public static UICommon instance { get; private set; }

    // The canvas this component is on (or under), else the scene's "Root" canvas.
    public Canvas canvas
    {
        get
        {
            if (m_canvas == null)
                m_canvas = GetComponentInParent<Canvas>();
            if (m_canvas == null)
                m_canvas = FindRootCanvas();
            return m_canvas;
        }
        set { m_canvas = value; }
    }

    // The chat window, when the scene has one (set by whoever builds it, else found under UICommon).
    public static UIChatContext chat
    {
        get
        {
            if (m_chat == null && instance != null)
                m_chat = instance.GetComponentInChildren<UIChatContext>(true);
            return m_chat;
        }
        set { m_chat = value; }
    }

    private static Canvas FindRootCanvas()
    {
        foreach (Canvas canvas in FindObjectsOfType<Canvas>())
        {
            if (canvas.name == "Root")
                return canvas;
        }
        return null;
    }

    private void Awake()
    {
        instance = this;
        if (GetComponentInChildren<UIChatContext>(true) == null)
            CreateChat();
    }

    // The canvas prefab holds the chat window; it wakes once its parts are in place (and hides itself until a state
    // shows it with SetActive).
    private void CreateChat()
    {
        GameObject go = new GameObject("UIChatContext", typeof(RectTransform));
        go.SetActive(false);
        go.transform.SetParent(transform, false);
        PrefabRecipes.Apply(go.AddComponent<UIChatContext>());
        go.SetActive(true);
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }
}
