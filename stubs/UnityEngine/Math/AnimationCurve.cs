// Stand-in for the Unity engine's AnimationCurve (UnityEngine): only the members this project calls.
namespace UnityEngine
{
    // The scenes' curves are not here, so every curve stands for the plain ramp from 0 to 1 over
    // time 0 to 1, holding its end values outside that span.
    public partial class AnimationCurve
    {
        public float Evaluate(float time) => Mathf.Clamp01(time);
    }
}
