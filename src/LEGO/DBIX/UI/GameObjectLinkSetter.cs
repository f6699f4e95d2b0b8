using UnityEngine;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Points a GameObjectLink asset at this object, so other scenes and prefabs can reach it.
    /// </summary>
    public class GameObjectLinkSetter : MonoBehaviour
    {
        [SerializeField] private GameObjectLink link;

        private void Awake()
        {
            SetLink();
        }

        /// <summary>
        /// Owners call this when the object may still be inactive, since Awake only runs once it is
        /// active.
        /// </summary>
        public void SetLink()
        {
            link.gameObject = gameObject;
        }
    }
}
