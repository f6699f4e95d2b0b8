using UnityEngine;
using UnityEngine.EventSystems;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Raises HoldEvent once when the pointer stays down on this object for holdTime seconds; a
    /// shorter press raises nothing.
    /// </summary>
    public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private float holdTime = 1f;

        public delegate void HoldHandler();
        public event HoldHandler HoldEvent;

        private bool held;
        private float pressTime;

        public void OnPointerDown(PointerEventData eventData)
        {
            held = true;
            pressTime = Time.unscaledTime;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            held = false;
        }

        private void Update()
        {
            if (held && Time.unscaledTime - pressTime >= holdTime)
            {
                held = false;
                HoldEvent?.Invoke();
            }
        }

        private void OnDisable()
        {
            held = false;
        }
    }
}
