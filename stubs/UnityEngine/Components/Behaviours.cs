// Stand-in for the Unity engine's Light, Animator and Canvas (UnityEngine): plain state, only the members this project calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
    }

    // Holds which triggers are set; nothing animates.
    public partial class Animator : Behaviour
    {
        // A list, not a set: Instantiate gives a copy its own list (it shares other collections).
        private readonly List<int> _on = new List<int>();

        // FNV-1a of the name: the same name always gives the same id.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name)
            {
                h = (h ^ c) * 16777619;
            }
            return (int)h;
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        public void SetTrigger(int id)
        {
            if (!_on.Contains(id))
            {
                _on.Add(id);
            }
        }

        public void ResetTrigger(int id) => _on.Remove(id);

        public bool GetBool(int id) => _on.Contains(id);

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
        }
    }

    // Covers the whole screen.
    public partial class Canvas : Behaviour
    {
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

        // Runs the layout of every enabled layout group.
        public static void ForceUpdateCanvases()
        {
            foreach (MonoBehaviour mb in EngineHost.behaviours.ToArray())
            {
                if (mb is UI.HorizontalLayoutGroup group && !mb.destroyed && group.isActiveAndEnabled)
                {
                    group.SetLayoutHorizontal();
                }
            }
        }
    }
}
