/*
 * Fits a BoxCollider2D to the size of this object's UI Image and raises CollisionEvent whenever a
 * 2D collision begins. LoadingScreen listens to it to start its kick-off.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class DBIXImageController : MonoBehaviour
    {
        public delegate void CollisionHandler();
        public event CollisionHandler CollisionEvent;
        private void Awake()
        {
            // Needs both a BoxCollider2D and an Image on this object, and uses the rect size as it
            // stands at Awake.
            GetComponent<BoxCollider2D>().size = GetComponent<UnityEngine.UI.Image>().rectTransform.rect.size;
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            CollisionEvent?.Invoke();
        }
    }
}
