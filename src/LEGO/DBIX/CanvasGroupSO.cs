using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// A scriptable object that holds a reference to a CanvasGroup of a scene, shared by the
    /// components that fade or block it.
    /// </summary>
    [CreateAssetMenu(menuName = "Dependency Links/CanvasGroup Link")]
    public class CanvasGroupSO : ScriptableObject
    {
        public CanvasGroup canvasGroup;
    }
}
