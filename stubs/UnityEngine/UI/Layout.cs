// Stand-in for the Unity engine's uGUI layout and masking components (UnityEngine.UI): plain components, nothing is laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class CanvasScaler : UIBehaviour
    {
    }

    public partial class HorizontalLayoutGroup : UIBehaviour
    {
    }

    public partial class RectMask2D : UIBehaviour
    {
    }
}
