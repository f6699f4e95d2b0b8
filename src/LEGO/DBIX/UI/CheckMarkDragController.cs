using UnityEngine;
using UnityEngine.EventSystems;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Lets the checkmark of the path tile it sits on be dragged while in drag mode, and drops it
    /// on a trashcan when released over one; the checkmark then returns to its place. Disabled
    /// (no pointer events) outside drag mode.
    /// </summary>
    public class CheckMarkDragController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
    {
        public delegate void CheckMarkClickDownHandler(CheckMarkDragController checkMarkController, PointerEventData eventData);
        public event CheckMarkClickDownHandler CheckMarkClickDownEvent;

        public delegate void CheckMarkClickUpHandler(CheckMarkDragController checkMarkController);
        public event CheckMarkClickUpHandler CheckMarkClickUpEvent;

        private Vector3 checkMarkStartPosition;
        private Vector3 grabOffset;
        private bool dragAllowed = true;
        private bool dragging;

        private Transform CheckMark
        {
            get { return GetComponent<PathElement>().CheckMarkObject.transform; }
        }

        /// <summary>
        /// Turning drag mode off ends a drag in progress and puts the checkmark back.
        /// </summary>
        public void DragMode(bool on)
        {
            if (!on)
            {
                CancelDrag();
            }
            enabled = on;
        }

        /// <summary>
        /// Allows or blocks moving the checkmark; presses are still reported while blocked.
        /// </summary>
        public void ToggleDrag(bool allow)
        {
            dragAllowed = allow;
            if (!allow)
            {
                CancelDrag();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            CheckMarkClickDownEvent?.Invoke(this, eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            CheckMarkClickUpEvent?.Invoke(this);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!dragAllowed)
            {
                return;
            }

            dragging = true;
            checkMarkStartPosition = CheckMark.position;
            grabOffset = checkMarkStartPosition - (Vector3)eventData.position;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (dragging)
            {
                CheckMark.position = (Vector3)eventData.position + grabOffset;
            }
        }

        /// <summary>
        /// The drop goes to the trashcan under the pointer, if one accepts it.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            if (!dragging)
            {
                return;
            }

            CancelDrag();
            TrashcanController.DropAt(eventData.position);
        }

        private void CancelDrag()
        {
            if (dragging)
            {
                dragging = false;
                CheckMark.position = checkMarkStartPosition;
            }
        }
    }
}
