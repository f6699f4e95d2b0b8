// Stand-in for the platform's UI manager (namespace Core): only the members this project calls.
using UnityEngine;

namespace Core
{
    public class UIManager : MonoBehaviour
    {
        public CanvasSafeAreaHelper CanvasSafeAreaHelper { get; } = new CanvasSafeAreaHelper();
    }

    // The part of the manager that knows the screen's safe area; safe-area elements are handed it.
    public class CanvasSafeAreaHelper
    {
    }

    public class UiConfiguration : ScriptableObject
    {
    }
}
