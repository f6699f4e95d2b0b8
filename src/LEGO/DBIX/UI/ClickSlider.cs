/*
 * Forwards the EventSystem's pointer-down, pointer-up and drag callbacks on this UI object as
 * three parameterless events. The PointerEventData is dropped, so listeners learn only that the
 * action happened. Each event is raised null-conditionally, so having no subscribers is fine.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace LEGO.DBIX.UI
{
    public class ClickSlider : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        public delegate void ClickOnHandler();
        public event ClickOnHandler ClickOnEvent;

        public delegate void ClickOffHandler();
        public event ClickOffHandler ClickOffEvent;

        public delegate void DragHandler();
        public event DragHandler DragEvent; 

        public void OnPointerDown(PointerEventData eventData)
        {
            ClickOnEvent?.Invoke();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            ClickOffEvent?.Invoke();
        }

        public void OnDrag(PointerEventData eventData)
        {
            DragEvent?.Invoke();
        }
        
    }
}
