/*
 * Shows one drift achievement popup through bound properties. Init fills its text, icon,
 * background and clipping flags and records the achievement type. Show activates the object; Skip
 * raises the skip flag and destroys the object one second later.
 */
using Binding;
using Binding.Base;
using UnityEngine;

namespace HUD
{
    public class UIDriftEvent : BehaviourBindingTarget
    {
        private StringProperty m_text = new StringProperty();
        private SpriteProperty m_icon = new SpriteProperty();
        private BoolProperty m_needBg = new BoolProperty();
        private BoolProperty m_skip = new BoolProperty(false);
        private BoolProperty m_clipping = new BoolProperty(false);

        public BaseDriftAchievement.AchievementType typeAchiev { get; private set; }

        public void Init(BaseDriftAchievement.AchievementType type, string text, bool needBg, Sprite icon, bool clipping)
        {
            typeAchiev = type;

            m_text.value = text;
            m_icon.value = icon;
            m_needBg.value = needBg;
            m_clipping.value = clipping;
        }

        public void Release()
        {
            Destroy(gameObject);
        }
        public void Skip()
        {
            m_skip.value = true;
            // The one-second delay leaves time for whatever the skip flag drives before Release
            // destroys the game object.
            Invoke(nameof(Release), 1);
        }
        public void Show()
        {
            gameObject.SetActive(true);
        }
    }
}
