// Stand-in for the Unity engine's UnityEngine.Video: no type of it is used, the namespace only has to exist.
namespace UnityEngine.Video
{
    internal static class VideoNamespace
    {
    }
}
