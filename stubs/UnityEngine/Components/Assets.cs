// Stand-in for the Unity engine's AudioClip, AudioSource, Font, RenderTexture, Graphics, Gizmos and Space (UnityEngine): only the members this project calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7
    }

    public enum RenderTextureReadWrite
    {
        Default = 0
    }

    public partial class AudioClip : Object
    {
    }

    // Nothing is heard: Play and PlayOneShot add the clip to Played, which the host and tests read.
    public partial class AudioSource : Behaviour
    {
        public static readonly List<AudioClip> Played = new List<AudioClip>();

        public AudioClip clip { get; set; }
        public bool mute { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Played.Add(clip);
        }

        public void PlayOneShot(AudioClip clip)
        {
            Played.Add(clip);
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public partial class Font : Object
    {
    }

    // Holds its size only; nothing is drawn into it.
    public partial class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }

        public bool Create() => true;

        public void DiscardContents()
        {
        }
    }

    public static partial class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
        }
    }

    // Scene-view drawing: nothing is drawn.
    public static partial class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
