using UnityEngine;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// a scriptable object that holds a reference to the currently active ChooseYourPath scene.
    /// </summary>
    [CreateAssetMenu(menuName = "Dependency Links/ChooseYourPath Link")]
    public class ChooseYourPathLink : ScriptableObject
    {
        /// <summary>
        /// Set by each CYP_Base on Awake, so it points at the most recently awoken one.
        /// </summary>
        public CYP_Base chooseYourPath;
    }
}
