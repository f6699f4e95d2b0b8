using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// A scriptable object that holds a reference to the BagNumberGenerator of a scene.
    /// </summary>
    [CreateAssetMenu(menuName = "Dependency Links/Bag Number Generator Link")]
    public class BagNumberGeneratorLink : ScriptableObject
    {
        /// <summary>
        /// Set by the BagNumberGenerator when it wakes.
        /// </summary>
        public BagNumberGenerator bagNumberGenerator;
    }
}
