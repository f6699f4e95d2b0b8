// Stand-in for the Unity engine's uGUI layout and masking components (UnityEngine.UI): a horizontal layout puts its
// active children side by side; the rest are plain components.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class CanvasScaler : UIBehaviour
    {
    }

    // Lays the active children out left to right without gaps, each at its centre from the group's
    // origin (its left edge), when canvases update: every frame and on Canvas.ForceUpdateCanvases.
    public partial class HorizontalLayoutGroup : UIBehaviour
    {
        internal void SetLayoutHorizontal()
        {
            float x = 0f;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf || !(child is RectTransform item))
                {
                    continue;
                }
                item.anchoredPosition = new Vector2(x + item.sizeDelta.x * 0.5f, item.anchoredPosition.y);
                x += item.sizeDelta.x;
            }
        }
    }

    public partial class RectMask2D : UIBehaviour
    {
    }
}
