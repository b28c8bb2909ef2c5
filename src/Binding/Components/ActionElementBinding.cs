using Binding.Base;
using GameInput;
using UnityEngine;
using UnityEngine.UI;
using Action = System.Action;

namespace Binding.Components
{
    // A hint or button bound to an input action (bottom panel and race hints): shows the hint text and, while enabled,
    // holds the action's key through HotkeyManager; pressing the key or clicking runs the action.
    public class ActionElementBinding : BehaviourBindingTarget
    {
        public ActionType actionType;
        public Image clickEffectImage;

        public readonly StringProperty hint = new StringProperty();

        private Action m_action;
        private bool m_registered;

        // Only an element given an action takes its key: a template or a display-only hint leaves the key to others.
        public void SetData(string hint, ActionType actionType, Action action)
        {
            Unregister();
            this.hint.value = hint;
            this.actionType = actionType;
            m_action = action;
            if (isActiveAndEnabled)
                Register();
        }

        // Back to the pool: forgets its action and hides.
        public void Release()
        {
            Unregister();
            m_action = null;
            hint.value = string.Empty;
            gameObject.SetActive(false);
        }

        public void OnClick()
        {
            if (m_action == null)
                return;

            InputManager input = InputManager.instance;
            if (input != null)
                input.PlayActionElementBindingPressedEffect(this, m_action);
            else
                m_action();
        }

        public void OnClickNoEffect()
        {
            m_action?.Invoke();
        }

        public HotkeyManager.HotKeyAction GetHotkey()
        {
            return new HotkeyManager.HotKeyAction(OnClick, actionType, "OnClick", false, false);
        }

        public BaseContext GetParentBaseContext()
        {
            return GetComponentInParent<BaseContext>(true);
        }

        // The glyph of a bound key or axis. The game ships no glyph images, so views show the element's name instead.
        public static Sprite GetSpriteBindElement(BindElement element)
        {
            return null;
        }

        private void OnEnable()
        {
            if (m_action != null)
                Register();
        }

        private void OnDisable()
        {
            Unregister();
        }

        private void OnDestroy()
        {
            Unregister();
        }

        private void Register()
        {
            if (m_registered || m_action == null)
                return;

            HotkeyManager.RegisterHotkey(this);
            m_registered = true;
        }

        private void Unregister()
        {
            if (!m_registered)
                return;

            HotkeyManager.UnregisterHotkey(this);
            m_registered = false;
        }
    }
}
