using UnityEngine;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// a scriptable object that holds a reference to a DBIXPopupGUI script.
    /// </summary>
    [CreateAssetMenu(menuName = "Dependency Links/PopupGUI Link")]
    public class PopupGUILink : ScriptableObject
    {
        /// <summary>
        /// Set by the first DBIXPopupGUI to awake, and never cleared in this file.
        /// </summary>
        public DBIXPopupGUI popupGUI;
    }
}
