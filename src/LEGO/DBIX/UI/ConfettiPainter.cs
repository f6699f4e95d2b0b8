using UnityEngine;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Paints the confetti in the franchise colours: the confetti particles share two materials,
    /// one per colour, so every burst that uses them takes the colours.
    /// </summary>
    public class ConfettiPainter : MonoBehaviour
    {
        [SerializeField] private Material primaryConfettiMaterial;
        [SerializeField] private Material secondaryConfettiMaterial;

        public void SetFranchiseColours(Color32 primary, Color32 secondary)
        {
            primaryConfettiMaterial.color = primary;
            secondaryConfettiMaterial.color = secondary;
        }
    }
}
