using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// A scriptable object that holds a reference to a GameObject of a scene, so other scenes and prefabs can reach it.
    /// </summary>
    [CreateAssetMenu(menuName = "Dependency Links/GameObject Link")]
    public class GameObjectLink : ScriptableObject
    {
        /// <summary>
        /// The linked object; set by the object itself (GameObjectLinkSetter) or by its owner.
        /// </summary>
        public GameObject gameObject;
    }
}
