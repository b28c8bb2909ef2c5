// Stand-in for Unity UI: InputField (text with validation by content type; typed text arrives through Input.inputString while focused), on a base shared with TMP_InputField.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : InputFieldBase<Text>
    {
        protected override void ShowText(string value)
        {
            if (textComponent != null) textComponent.text = value;
        }
    }

    // The state and typing of a text field; TText is the graphic that shows the text (Text, or TMP_Text for TextMeshPro).
    public abstract class InputFieldBase<TText> : Selectable, IPointerClickHandler where TText : Graphic
    {
        public enum ContentType
        {
            Standard = 0,
            Autocorrected = 1,
            IntegerNumber = 2,
            DecimalNumber = 3,
            Alphanumeric = 4,
            Name = 5,
            EmailAddress = 6,
            Password = 7,
            Pin = 8,
            Custom = 9
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_Text = "";
        private bool m_Focused;
        private int m_CaretPosition;
        private bool m_AllSelected;
        private int m_FocusFrame;

        public ContentType contentType { get; set; }
        public TText textComponent { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public bool isFocused { get { return m_Focused; } }

        // Focusing selects the whole text, so the first typed character replaces it (TMP does this).
        protected virtual bool selectAllOnFocus { get { return false; } }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        private void SetText(string value, bool sendCallback)
        {
            string v = value ?? "";
            if (m_Text == v) return;
            // TMP focuses on its next update: text set in the frame of the focus call is selected, later text is not
            if (Time.frameCount != m_FocusFrame) m_AllSelected = false;
            m_Text = v;
            m_CaretPosition = Mathf.Clamp(m_CaretPosition, 0, m_Text.Length);
            ShowText(m_Text);
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        protected abstract void ShowText(string value);

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!m_Focused)
            {
                // one field has the keyboard at a time (Unity's selected object): the one that had it loses it
                Action previous = TextEditing.unfocusFocused;
                TextEditing.unfocusFocused = DeactivateInputField;
                previous?.Invoke();
                m_Focused = true;
                m_AllSelected = selectAllOnFocus;
                m_FocusFrame = Time.frameCount;
                Focused();
            }
            m_CaretPosition = m_Text.Length;
        }

        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_AllSelected = false;
            onEndEdit.Invoke(m_Text);
            Unfocused();
        }

        // Further events of a field gaining or losing the focus, and of Enter submitting it.
        protected virtual void Focused() { }
        protected virtual void Unfocused() { }
        protected virtual void Submitted() { }

        public void MoveTextEnd(bool shift) { m_CaretPosition = m_Text.Length; m_AllSelected = false; }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }

        protected override void OnDisable()
        {
            m_Focused = false;
            base.OnDisable();
        }

        // Consumes the characters typed this frame; Enter submits the field.
        private void LateUpdate()
        {
            // as in Unity, a field focused in this frame takes the characters typed from the next one
            if (!m_Focused || m_FocusFrame == Time.frameCount) return;
            string typed = Input.inputString;
            if (string.IsNullOrEmpty(typed)) return;
            string edited = m_Text;
            int caret = m_CaretPosition;
            if (m_AllSelected && typed[0] != '\n' && typed[0] != '\r' && typed[0] != (char)27)
            {
                // the selection goes: replaced by a character, or deleted by backspace
                edited = "";
                caret = 0;
                if (typed[0] == '\b') typed = typed.Substring(1);
            }
            m_AllSelected = false;
            TextEditing.Result result = TextEditing.Apply(ref edited, ref caret, typed, (int)contentType);
            SetText(edited, true);
            m_CaretPosition = Mathf.Clamp(caret, 0, m_Text.Length);
            if (result == TextEditing.Result.Submit) Submitted();
            if (result != TextEditing.Result.None) DeactivateInputField();
        }
    }
}
