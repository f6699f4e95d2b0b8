using LEGO.DBIX.Model;
using UnityEngine;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Each subclass registers itself on Awake as the active ChooseYourPath scene, so the link
    /// always points to the most recently awoken one.
    /// </summary>
    public abstract class CYP_Base : MonoBehaviour 
    {
        /// <summary>
        /// a reference to a scriptable object that holds a reference to the currently active
        /// ChooseYourPath scene.
        /// </summary>
        [SerializeField] private ChooseYourPathLink chooseYourPathLink;

        /// <summary>
        /// Lets the implementation know which SKU we are dealing with.
        /// </summary>
        /// <param name="skuDraft">The currently loaded SKU</param>
        public abstract void InitializeWithSku(SkuDraft skuDraft);
        
        /// <summary>
        /// Called when returning from the building instructions.
        /// </summary>
        public abstract void ReturnFromBI();

        protected virtual void Awake()
        {
            // Overrides must call base.Awake, or the link keeps pointing at a previous scene.
            chooseYourPathLink.chooseYourPath = this;
        }
    }
}
