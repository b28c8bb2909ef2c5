/*
 * Lets the user resize the parent panel by dragging. Pointer-down records the starting size and
 * the local pointer position. Each drag adds the pointer's offset from that point to the starting
 * size and raises onResize. Drag end raises onDragEnd.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class ResizePanel : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IDragHandler, IEndDragHandler
{
		public UnityEvent onResize;

		public UnityEvent onDragEnd;

		private RectTransform m_panelRectTransform;

		private Vector2 m_originalLocalPointerPosition;

		private Vector2 m_originalSizeDelta;

		private void Awake()
		{
				m_panelRectTransform = base.transform.parent.GetComponent<RectTransform>();
		}

		public void OnPointerDown(PointerEventData data)
		{
				m_originalSizeDelta = m_panelRectTransform.sizeDelta;
				RectTransformUtility.ScreenPointToLocalPointInRectangle(m_panelRectTransform, data.position, data.pressEventCamera, out m_originalLocalPointerPosition);
		}

		public void OnDrag(PointerEventData data)
		{
				if (!(m_panelRectTransform == null))
				{
						RectTransformUtility.ScreenPointToLocalPointInRectangle(m_panelRectTransform, data.position, data.pressEventCamera, out var localPoint);
						Vector3 vector = localPoint - m_originalLocalPointerPosition;
						// Y is negated so that dragging down, where local y decreases, grows the
						// height; e.g. a 100x50 start with the pointer moved by (+20,-10) gives
						// 120x60.
						Vector2 vector2 = m_originalSizeDelta + new Vector2(vector.x, 0f - vector.y);
						// Clamping stops width and height from going below zero.
						vector2 = new Vector2(Mathf.Max(vector2.x, 0f), Mathf.Max(vector2.y, 0f));
						m_panelRectTransform.sizeDelta = vector2;
						onResize.Invoke();
				}
		}

		public void OnEndDrag(PointerEventData eventData)
		{
				onDragEnd.Invoke();
		}
}
