// Stand-in for the Unity engine's UnityEngine.Rendering (CommandBuffer and the render enums): only the members this project calls.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }

    public enum CameraEvent
    {
        BeforeImageEffects
    }

    public enum LightProbeUsage
    {
        Off,
        BlendProbes
    }

    public enum ReflectionProbeUsage
    {
        Off,
        BlendProbes
    }

    public enum ShadowCastingMode
    {
        Off,
        On
    }

    // Nothing renders: each call is recorded as a line in Commands, which Clear empties.
    public partial class CommandBuffer
    {
        private readonly List<string> _commands = new List<string>();

        public string name { get; set; } = "";
        public IReadOnlyList<string> Commands => _commands;

        public void Clear() => _commands.Clear();

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0, FilterMode filter = FilterMode.Point,
            RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
            _commands.Add($"GetTemporaryRT {nameID} {width}x{height}");
        }

        public void SetRenderTarget(int rt) => _commands.Add($"SetRenderTarget {rt}");

        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) => _commands.Add("ClearRenderTarget");

        public void SetGlobalColor(int nameID, Color value) => _commands.Add($"SetGlobalColor {nameID} ({value.r}, {value.g}, {value.b}, {value.a})");

        public void SetGlobalFloat(int nameID, float value) => _commands.Add($"SetGlobalFloat {nameID} {value}");

        public void SetGlobalVector(int nameID, Vector4 value) => _commands.Add($"SetGlobalVector {nameID} {value}");

        public void DrawRenderer(Renderer renderer, Material material) => _commands.Add($"DrawRenderer {renderer.name} {material?.name}");

        public void Blit(int source, int dest, Material mat = null, int pass = -1) => _commands.Add($"Blit {source} {dest} {pass}");
    }
}
