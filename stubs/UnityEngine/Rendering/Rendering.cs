// Stand-in for the Unity engine's UnityEngine.Rendering (CommandBuffer and the render enums): only the members this project calls.

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }

    public enum CameraEvent
    {
        /// <summary>
        /// This is the enum's only member here, so its value is 0. In Unity, BeforeImageEffects
        /// comes after many other camera events, so numbers cast to or from it do not match the
        /// engine's.
        /// </summary>
        BeforeImageEffects
    }

    public enum LightProbeUsage
    {
        Off
    }

    public enum ReflectionProbeUsage
    {
        Off
    }

    public enum ShadowCastingMode
    {
        Off
    }

    // Nothing renders: the calls do nothing.
    public partial class CommandBuffer
    {
        public string name { get; set; } = "";

        public void Clear()
        {
        }

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0, FilterMode filter = FilterMode.Point,
            RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
        }

        public void SetRenderTarget(int rt)
        {
        }

        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }

        public void SetGlobalColor(int nameID, Color value)
        {
        }

        public void SetGlobalFloat(int nameID, float value)
        {
        }

        public void SetGlobalVector(int nameID, Vector4 value)
        {
        }

        public void DrawRenderer(Renderer renderer, Material material)
        {
        }

        public void Blit(int source, int dest, Material mat = null, int pass = -1)
        {
        }
    }
}
