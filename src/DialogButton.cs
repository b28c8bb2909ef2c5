using Binding;
using Binding.Base;

// One button of a UIBaseDialogContext, made from Resources "Prefabs/UI/_UGUI_/Elements/DialogButton" by BuildDialog.
// Clicking closes its dialog, then runs the button's action (which may open the next dialog).
public class DialogButton : BehaviourBindingTarget
{
    public readonly Property<string> text = new StringProperty();
    public readonly Property<bool> selected = new BoolProperty(false);

    private UIBaseDialogContext m_dialog;
    private DialogButtonData m_data;

    public void SetData(UIBaseDialogContext dialog, DialogButtonData data)
    {
        m_dialog = dialog;
        m_data = data;
        text.value = data != null ? data.text : string.Empty;
    }

    public void OnClick()
    {
        System.Action action = m_data != null ? m_data.action : null;

        if (m_dialog != null && m_dialog.isActive)
            m_dialog.Hide();

        action?.Invoke();
    }
}
