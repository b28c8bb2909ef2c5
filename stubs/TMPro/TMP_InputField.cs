// Stand-in for TextMeshPro: TMP_InputField and TMP_Dropdown (state and events as in TMP; typing through Input.inputString).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISubmitHandler, IPointerClickHandler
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

        public enum LineType
        {
            SingleLine = 0,
            MultiLineSubmit = 1,
            MultiLineNewline = 2
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        private string m_Text = "";
        private bool m_Focused;
        private int m_CaretPosition;
        private bool m_AllSelected;
        private int m_FocusFrame;

        public ContentType contentType { get; set; }
        public LineType lineType { get; set; }
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public OnValidateInput onValidateInput { get; set; }

        public bool isFocused { get { return m_Focused; } }

        // As in TMP: focusing selects the whole text, so the first typed character replaces it.
        public bool onFocusSelectAll { get; set; } = true;

        public int caretPosition
        {
            get { return m_CaretPosition; }
            set { m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); m_AllSelected = false; }
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        private void SetText(string value, bool sendCallback)
        {
            string v = value ?? "";
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            if (m_Text == v) return;
            // TMP focuses on its next update: text set in the frame of the focus call is selected, later text is not
            if (Time.frameCount != m_FocusFrame) m_AllSelected = false;
            m_Text = v;
            m_CaretPosition = Mathf.Clamp(m_CaretPosition, 0, m_Text.Length);
            if (textComponent != null) textComponent.text = m_Text;
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!m_Focused)
            {
                m_Focused = true;
                m_AllSelected = onFocusSelectAll;
                m_FocusFrame = Time.frameCount;
                onSelect.Invoke(m_Text);
            }
            m_CaretPosition = m_Text.Length;
        }

        public void DeactivateInputField() { DeactivateInputField(false); }

        public void DeactivateInputField(bool clearSelection)
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_AllSelected = false;
            onEndEdit.Invoke(m_Text);
            onDeselect.Invoke(m_Text);
        }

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

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable() && !isFocused) ActivateInputField();
        }

        protected override void OnDisable()
        {
            m_Focused = false;
            base.OnDisable();
        }

        // Consumes the characters typed this frame; Enter submits a single-line field.
        private void LateUpdate()
        {
            if (!m_Focused || readOnly) return;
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
            TextEditing.Result result = TextEditing.Apply(ref edited, ref caret, typed, characterLimit, lineType == LineType.MultiLineNewline,
                (t, i, c) => onValidateInput != null ? onValidateInput(t, i, c) : TextEditing.Validate((int)contentType, t, i, c));
            SetText(edited, true);
            m_CaretPosition = Mathf.Clamp(caret, 0, m_Text.Length);
            if (result == TextEditing.Result.Submit) onSubmit.Invoke(m_Text);
            if (result != TextEditing.Result.None) DeactivateInputField();
        }
    }

    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;
        private GameObject m_List;

        public TMP_Text captionText { get; set; }
        public Image captionImage { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public bool IsExpanded { get { return m_List != null; } }

        public List<OptionData> options
        {
            get { return m_Options; }
            set
            {
                m_Options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        public int value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(int input) { Set(input, false); }

        private void Set(int input, bool sendCallback)
        {
            int v = Mathf.Clamp(input, 0, Math.Max(0, m_Options.Count - 1));
            if (m_Value == v) return;
            m_Value = v;
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            OptionData data = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (captionText != null) captionText.text = data != null && data.text != null ? data.text : "";
            if (captionImage != null) captionImage.sprite = data != null ? data.image : null;
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string s in options) m_Options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void AddOptions(List<Sprite> options)
        {
            foreach (Sprite s in options) m_Options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        // Like TMP, the open list is a child named "Dropdown List".
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_List != null) return;
            m_List = new GameObject("Dropdown List", typeof(RectTransform));
            m_List.transform.SetParent(transform, false);
        }

        public void Hide()
        {
            if (m_List == null) return;
            Destroy(m_List);
            m_List = null;
        }

        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
    }
}
