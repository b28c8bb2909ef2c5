/// <summary>
/// Bindable button for one paint category. SetData binds it to a context, icon and state, then
/// works out the lock by comparing the player's level with the level the category's game feature
/// needs. A locked category ignores selection, while an unlocked one reaches the context through
/// the click effect.
/// </summary>
public class UIPaintCategory : Binding.Base.BaseBindingBehaviourTarget
{
    public readonly Binding.Base.Property<bool> selected = new Binding.BoolProperty(false);
    public readonly Binding.Base.Property<UnityEngine.Sprite> icon = new Binding.SpriteProperty();
    public readonly Binding.Base.Property<bool> locked = new Binding.BoolProperty();
    public readonly Binding.Base.Property<int> locklevel = new Binding.IntProperty();
    private UIPaintCustomizationContext m_context;
    private UIPaintCustomizationContext.EStateType m_stateType;
    private UnityEngine.UI.Image m_buttonImage;
    public UIPaintCustomizationContext.EStateType stateType => m_stateType;
    public bool isLocked => locked.value;
    private void Awake()
    {
        UnityEngine.UI.Button button = GetComponentInChildren<UnityEngine.UI.Button>(true);
        if (button != null)
        {
            m_buttonImage = button.image;
        }
    }
    /// <summary>
    /// This must run before the click handlers, which use m_context, and it ends by computing the
    /// lock state.
    /// </summary>
    public void SetData(UIPaintCustomizationContext context, UIPaintCustomizationContext.EStateType stateType, UnityEngine.Sprite sprite)
    {
        m_context = context;
        icon.value = sprite;
        m_stateType = stateType;
        UpdateLockedState();
    }

    public void UpdateLockedState()
    {
        var prefs = m_context.prefs;
        // For example, level 4 against a required 5 locks the category, while level 5 unlocks it.
        locked.value = prefs.playerProfile.level < prefs.globals.gameFeaturesRequiredLevels[m_stateType.AsGameFeature()];

        // locklevel is only written while locked, so after an unlock it keeps its old value.
        if (locked.value)
        {
            locklevel.value = prefs.globals.gameFeaturesRequiredLevels[m_stateType.AsGameFeature()];
        }
    }

    public void OnSelectCategory()
    {
        if (!locked.value)
            GameInput.InputManager.instance.PlayClickEffect(null, new System.Action(() => m_context.SelectCategory(m_stateType)), true);
    }

    public void OnClickCategory()
    {
        m_context.SelectionNavigation((int)stateType);
    }
}
