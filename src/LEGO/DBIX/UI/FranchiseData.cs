using UnityEngine;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Shared holder of the current franchise's colours and background; DbixUI.SetFranchise
    /// copies the chosen franchise into it and the path chooser reads it.
    /// </summary>
    [CreateAssetMenu(menuName = "DATA/Franchise Data")]
    public class FranchiseData : ScriptableObject
    {
        public string franchiseName;
        public Color32 primaryColor;
        public Color32 secondaryColor;
        public Color32 EOPBackgroundColor;
        public string backgroundTextureName;
    }
}
