// Stand-in for Unity engine: RectTransform (anchors, pivot, sizeDelta; rect and local position derived from the parent rect).
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        private Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_anchoredPosition = Vector2.zero;
        private Vector2 m_sizeDelta = new Vector2(100f, 100f);
        private Vector2 m_pivot = new Vector2(0.5f, 0.5f);
        private float m_localZ;
        private bool m_sendingDimensions;

        internal RectTransform(GameObject owner) : base(owner) { }


        private Rect ParentRect
        {
            get
            {
                RectTransform p = m_parent as RectTransform;
                return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
            }
        }

        private Vector2 AnchorReference(Rect parentRect)
        {
            Vector2 anchor = m_anchorMin + Vector2.Scale(m_anchorMax - m_anchorMin, m_pivot);
            return parentRect.position + Vector2.Scale(parentRect.size, anchor);
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 p = AnchorReference(ParentRect) + m_anchoredPosition;
            return new Vector3(p.x, p.y, m_localZ);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            m_anchoredPosition = new Vector2(value.x, value.y) - AnchorReference(ParentRect);
            m_localZ = value.z;
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Vector2.Scale(ParentRect.size, m_anchorMax - m_anchorMin) + m_sizeDelta;
                return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 anchorMin
        {
            get { return m_anchorMin; }
            set { SetLayoutValue(ref m_anchorMin, value); }
        }

        public Vector2 anchorMax
        {
            get { return m_anchorMax; }
            set { SetLayoutValue(ref m_anchorMax, value); }
        }

        public Vector2 sizeDelta
        {
            get { return m_sizeDelta; }
            set { SetLayoutValue(ref m_sizeDelta, value); }
        }

        public Vector2 pivot
        {
            get { return m_pivot; }
            set { SetLayoutValue(ref m_pivot, value); }
        }

        public Vector2 anchoredPosition
        {
            get { return m_anchoredPosition; }
            set { m_anchoredPosition = value; }
        }

        public Vector2 offsetMin
        {
            get { return m_anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - m_pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return m_anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, m_pivot);
            }
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
            fourCornersArray[1] = new Vector3(r.x, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.y, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            GetLocalCorners(fourCornersArray);
            Matrix4x4 m = localToWorldMatrix;
            for (int i = 0; i < 4; i++) fourCornersArray[i] = m.MultiplyPoint(fourCornersArray[i]);
        }

        private void SetLayoutValue(ref Vector2 field, Vector2 value)
        {
            if (field.Equals(value)) return;
            field = value;
            if (m_sendingDimensions || m_gameObject == null) return;
            m_sendingDimensions = true;
            try
            {
                Messages.SendToGameObject(m_gameObject, "OnRectTransformDimensionsChange", null);
            }
            finally
            {
                m_sendingDimensions = false;
            }
        }
    }
}

namespace UnityEngine
{
    // Screen-space conversions; a null camera means a screen-space-overlay canvas (world units are pixels).
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 p = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }

        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null) return cam.ScreenPointToRay(screenPos);
            return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Ray ray = ScreenPointToRay(cam, screenPoint);
            Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
            float enter;
            if (!plane.Raycast(ray, out enter))
            {
                // the ray may start on the far side of the plane; try both directions
                Ray back = new Ray(ray.origin, -ray.direction);
                if (!plane.Raycast(back, out enter)) return false;
                worldPoint = back.GetPoint(enter);
                return true;
            }
            worldPoint = ray.GetPoint(enter);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
