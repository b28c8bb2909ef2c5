// Stand-in for TextMeshPro: TMP_InputField and TMP_Dropdown (state and events as in TMP; typing through Input.inputString).
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    // The state and typing come from the base shared with UnityEngine.UI.InputField; TMP adds select/deselect/submit events and selects all on focus.
    public class TMP_InputField : InputFieldBase<TMP_Text>
    {
        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();

        // As in TMP: focusing selects the whole text, so the first typed character replaces it.
        protected override bool selectAllOnFocus { get { return true; } }

        public void DeactivateInputField(bool clearSelection) { DeactivateInputField(); }

        protected override void ShowText(string value)
        {
            if (textComponent != null) textComponent.text = value;
        }

        protected override void Focused() { onSelect.Invoke(text); }
        protected override void Unfocused() { onDeselect.Invoke(text); }
        protected override void Submitted() { onSubmit.Invoke(text); }
    }

    // Options, value and list come from the base shared with UnityEngine.UI.Dropdown.
    public class TMP_Dropdown : DropdownBase<TMP_Text>
    {
        protected override void ShowCaption(string value)
        {
            if (captionText != null) captionText.text = value;
        }
    }
}
