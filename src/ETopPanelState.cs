// What UITopPanelContext shows: a title, or a row of header actions (category switcher).
public enum ETopPanelState
{
    Title,
    Actions
}
