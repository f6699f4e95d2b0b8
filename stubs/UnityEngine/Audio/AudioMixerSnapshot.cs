// Stand-in for the Unity engine's AudioMixerSnapshot (UnityEngine.Audio): only the members this project calls.
namespace UnityEngine.Audio
{
    // Nothing is mixed: TransitionTo makes the snapshot Current at once, for the host and tests to read.
    public partial class AudioMixerSnapshot : Object
    {
        public static AudioMixerSnapshot Current { get; private set; }

        public void TransitionTo(float timeToReach)
        {
            Current = this;
        }
    }
}
