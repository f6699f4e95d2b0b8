using System.Collections.Generic;

using UnityEngine;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Drop target for a dragged checkmark: a drop inside its rect raises ItemDroppedEvent, but
    /// only after CanDrop(true), and once per CanDrop.
    /// </summary>
    public class TrashcanController : MonoBehaviour
    {
        public delegate void ItemDroppedHandler();
        public event ItemDroppedHandler ItemDroppedEvent;

        /// <summary>
        /// The trashcans that are enabled, which are the ones a drop can reach.
        /// </summary>
        private static readonly List<TrashcanController> enabledTrashcans = new List<TrashcanController>();

        private bool canDrop;

        private void OnEnable()
        {
            enabledTrashcans.Add(this);
        }

        private void OnDisable()
        {
            enabledTrashcans.Remove(this);
        }

        public void CanDrop(bool canDrop)
        {
            this.canDrop = canDrop;
        }

        /// <summary>
        /// Delivers a drop at a screen position to the first enabled trashcan that accepts drops
        /// and contains it.
        /// </summary>
        public static void DropAt(Vector2 screenPosition)
        {
            for (int i = 0; i < enabledTrashcans.Count; i++)
            {
                TrashcanController trashcan = enabledTrashcans[i];
                if (trashcan.canDrop && trashcan.Contains(screenPosition))
                {
                    trashcan.canDrop = false;
                    trashcan.ItemDroppedEvent?.Invoke();
                    return;
                }
            }
        }

        private bool Contains(Vector2 screenPosition)
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            Rect rect = rectTransform.rect;
            Vector3 position = rectTransform.position;
            return new Rect(position.x + rect.x, position.y + rect.y, rect.width, rect.height).Contains(screenPosition);
        }
    }
}
