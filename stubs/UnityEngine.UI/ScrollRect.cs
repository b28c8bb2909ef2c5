// Stand-in for Unity UI: ScrollRect (normalized positions computed from content and viewport rects).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private RectTransform m_Content;
        private RectTransform m_Viewport;

        // A scroll view prefab always holds Viewport/Content: they are made on first use when nobody set them.
        public RectTransform content
        {
            get
            {
                if (m_Content == null && m_Viewport == null) BuildDefaultChildren();
                return m_Content;
            }
            set { m_Content = value; }
        }

        private void BuildDefaultChildren()
        {
            GameObject viewGo = new GameObject("Viewport", typeof(RectTransform));
            RectTransform view = (RectTransform)viewGo.transform;
            view.SetParent(transform, false);
            view.anchorMin = Vector2.zero;
            view.anchorMax = Vector2.one;
            view.sizeDelta = Vector2.zero;
            view.pivot = new Vector2(0f, 1f);
            GameObject contentGo = new GameObject("Content", typeof(RectTransform));
            RectTransform c = (RectTransform)contentGo.transform;
            c.SetParent(view, false);
            c.anchorMin = new Vector2(0f, 1f);
            c.anchorMax = new Vector2(1f, 1f);
            c.pivot = new Vector2(0f, 1f);
            c.sizeDelta = new Vector2(0f, 300f);
            c.anchoredPosition = Vector2.zero;
            m_Viewport = view;
            m_Content = c;
        }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1f;
        public Scrollbar verticalScrollbar { get; set; }
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        private RectTransform ViewRect
        {
            get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
        }

        // Content bounds in the view's local space.
        private bool GetBounds(out Bounds view, out Bounds contentBounds)
        {
            view = new Bounds();
            contentBounds = new Bounds();
            RectTransform viewRect = ViewRect;
            if (m_Content == null || viewRect == null) return false;
            Rect r = viewRect.rect;
            view = new Bounds(new Vector3(r.center.x, r.center.y, 0f), new Vector3(r.width, r.height, 0f));
            Vector3[] corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            foreach (Vector3 c in corners)
            {
                Vector3 local = viewRect.InverseTransformPoint(c);
                min = Vector3.Min(min, local);
                max = Vector3.Max(max, local);
            }
            contentBounds.SetMinMax(min, max);
            return true;
        }

        private float GetNormalized(int axis)
        {
            Bounds view, bounds;
            if (!GetBounds(out view, out bounds)) return 0f;
            float hidden = bounds.size[axis] - view.size[axis];
            if (hidden <= 0.0001f) return view.min[axis] > bounds.min[axis] ? 1f : 0f;
            return (view.min[axis] - bounds.min[axis]) / hidden;
        }

        private void SetNormalized(float value, int axis)
        {
            Bounds view, bounds;
            if (!GetBounds(out view, out bounds)) return;
            float hidden = bounds.size[axis] - view.size[axis];
            float contentMin = view.min[axis] - value * hidden;
            float offset = contentMin - bounds.min[axis];
            if (Math.Abs(offset) <= 0.01f) return;
            Vector3 local = m_Content.localPosition;
            local[axis] += offset;
            m_Content.localPosition = local;
            onValueChanged.Invoke(normalizedPosition);
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalized(0); }
            set { SetNormalized(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalized(1); }
            set { SetNormalized(value, 1); }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalized(value.x, 0);
                SetNormalized(value.y, 1);
            }
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || content == null) return;
            Vector2 delta = data.scrollDelta;
            delta.y *= -1f;
            Vector2 position = content.anchoredPosition;
            if (vertical) position.y += delta.y * scrollSensitivity;
            if (horizontal) position.x -= delta.x * scrollSensitivity;
            content.anchoredPosition = position;
            onValueChanged.Invoke(normalizedPosition);
        }
    }
}
