using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

// Raises onDownHandler when a pointer presses this element and onUpHandler when it lets go (a slider being dragged).
public class UpDownPointerHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public UnityEvent onDownHandler = new UnityEvent();
    public UnityEvent onUpHandler = new UnityEvent();

    public void OnPointerDown(PointerEventData eventData)
    {
        onDownHandler.Invoke();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        onUpHandler.Invoke();
    }
}
