// Stand-in for DOTween: shortcut extensions (DOFade, DOScale, DOValue...) tweening the real properties.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static Tweener Targeted(Tweener t, object target)
        {
            t.m_target = target;
            return t;
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Targeted(DOTween.To(() => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration), target);
        }

        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.value, v => target.value = snapping ? Mathf.Round(v) : v, endValue, duration), target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Targeted(DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration), target);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
    }
}
