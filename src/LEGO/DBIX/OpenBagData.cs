using UnityEngine;
using LEGO.DBIX.UI;

namespace LEGO.DBIX
{
    /// <summary>
    /// The objects of the open-bag scene, shared between OpenBag and the bag's ColorBagContents:
    /// ColorBagContents registers itself and the bag's objects in its Awake; the two links are set
    /// on the asset.
    /// </summary>
    [CreateAssetMenu(menuName = "DATA/Open Bag Data")]
    public class OpenBagData : ScriptableObject
    {
        public ColorBagContents colorBagContents;
        public GameObject bagOpenInstance;
        public GameObject bagOpenFXInstance;
        public SkinnedMeshRenderer bagRenderer;
        public StepCameraSO bagCameraLink;
        public BagNumberGeneratorLink bagNumberGeneratorLink;
    }
}
