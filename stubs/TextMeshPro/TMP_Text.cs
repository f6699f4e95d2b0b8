// Stand-in for TextMeshPro (TMPro): only the members this project calls; nothing is rendered.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;

        // World units per point of font size: 1 for canvas text (pixels), smaller for text in the scene.
        internal virtual float unitsPerPoint => 1f;

        // Estimated box around the text, centred on the object: half a font size wide per
        // character of the longest line, one font size high per line.
        public Bounds bounds
        {
            get
            {
                if (string.IsNullOrEmpty(text))
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                string[] lines = text.Split('\n');
                int longest = 0;
                foreach (string line in lines)
                {
                    longest = System.Math.Max(longest, line.Length);
                }
                float em = fontSize * unitsPerPoint;
                return new Bounds(Vector3.zero, new Vector3(longest * em * 0.5f, lines.Length * em, 0f));
            }
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false)
        {
        }
    }

    public partial class TextMeshPro : TMP_Text
    {
        internal override float unitsPerPoint => 0.1f;
    }

    public partial class TextMeshProUGUI : TMP_Text
    {
    }
}
