/*
 * Draws a pulsing outline around the bricks of the current build step. Init attaches a command
 * buffer to the step camera and subscribes to the player's step events. PreStep stops subbuild
 * bricks flashing and empties the outline list. PostStep starts subbuild bricks flashing and fills
 * the list with the step's bricks. While enabled, Update moves the glow intensity up and down and
 * rebuilds the buffer each frame: the listed bricks are drawn at full resolution, copied to half
 * resolution, then widened by a number of two-pass dilations that grows with camera zoom. CleanUp
 * unsubscribes and detaches the buffer when the player exits.
 */
using LEGO.DBIX.Model;
using UnityEngine;
using UnityEngine.Rendering;

namespace LEGO.DBIX
{
    public class GlowController : MonoBehaviour
    {
        [SerializeField] private Color GlowStartColor = Color.green;
        [SerializeField] private Color GlowEndColor = Color.red;

        /// <summary>
        /// Base number of dilation iterations, scaled by screen width in Start and by camera zoom
        /// in CalculateZoomThickness.
        /// </summary>
        [SerializeField, Range(1, 8)] private int BaseThickness = 1;
        [SerializeField, Range(0f, 1f)] private float MaxIntensity = 1.0f;
        [SerializeField, Range(0f, 4f)] private float _pulseSpeed = 1.5f;

        /// <summary>
        /// Moves back and forth between 0 and MaxIntensity; _sign is +1 while rising and -1 while
        /// falling.
        /// </summary>
        float _intensity;
        float _sign = 1f;

        CommandBuffer _commandBuffer;
        GlowComposite _glowComposite;
        Material _glowMat;
        Material _dilateMaterial;

        System.Collections.Generic.List<StepBrick> _glowableObjects = new System.Collections.Generic.List<StepBrick>();

        Vector2 _texelSize = new Vector2();

        BiPlayer _biPlayer;
        StepCamera stepCam;

        /// <summary>
        /// The half-resolution sizes and _texelSize are computed once, in Awake, from the screen
        /// size at that moment.
        /// </summary>
        float _screenRatioFactor;
        float _baseLine;
        int _halfW;
        int _halfH;

        private void Awake()
        {
            //Prepare material with default shaders
            _glowMat = new Material(Shader.Find(Constants.SN_GLOW_CMD));
            _dilateMaterial = new Material(Shader.Find(Constants.SN_DILATE));
            _intensity = MaxIntensity;

            //Prepare command buffer
            _commandBuffer = new CommandBuffer();
            _commandBuffer.name = "Glowing Objects Buffer";
            _glowComposite = GetComponent<GlowComposite>();

            //Precalculations
            _halfW = Screen.width >> 1;
            _halfH = Screen.height >> 1;
            _texelSize.x = 1.0f / _halfW;
            _texelSize.y = 1.0f / _halfH;

            // Disabled here so Update cannot rebuild the buffer before Init supplies the player
            // and camera; Init enables it again.
            this.enabled = false;
        }

        private void Start()
        {
            // Start runs after Awake, so _halfW is already set; a wider screen gives a larger
            // factor and thicker outlines.
            _screenRatioFactor = _halfW / Constants.BASE_WIDTH_FOR_OUTLINE;
            _baseLine = BaseThickness * _screenRatioFactor;
        }

        //When updating outside from a composite, force a rebuild
        private void Update()
        {
            // For example, with MaxIntensity 1, speed 1.5, intensity 0.9 and a 0.1 s frame, the
            // value reaches 1.05; it is clamped to 1 and _sign flips, so the next frames count
            // down.
            _intensity += _pulseSpeed * Time.deltaTime * _sign;
            if (_intensity > MaxIntensity || _intensity < 0f)
            {
                _intensity = _intensity > MaxIntensity ? MaxIntensity : 0f;
                _sign = -_sign;
            }

            // Rebuilt every frame because both the intensity and the camera zoom can change
            // between frames.
            RebuildCommandBuffer();
        }

        public void Init(BiPlayer biPlayer, StepCamera stepCamera)
        {
            this.enabled = true;
            _biPlayer = biPlayer;
            stepCam = stepCamera;

            // The buffer goes on the camera held by DbixApplication, not on the stepCamera
            // argument; CleanUp removes it from that same camera.
            DbixApplication.Instance.StepCamera.Camera.AddCommandBuffer(CameraEvent.BeforeImageEffects, _commandBuffer);
            DbixApplication.Instance.OnExitBiPlayer += CleanUp;

            _biPlayer.OnPreStep += PreStep;
            _biPlayer.OnPostStep += PostStep;

        }

        /// <summary>
        /// Disabling stops Update, so the buffer keeps its last recorded commands while the
        /// composite is hidden.
        /// </summary>
        public void ToggleVisible(bool visible)
        {
            this.enabled = visible;
            _glowComposite.enabled = visible;
        }

        private void PreStep()
        {
            // Runs before the step changes, so flashing is switched off on the outgoing step's
            // subbuild bricks.
            foreach (StepBrick b in _biPlayer.GetBricksInStepSubbuilds())
            {
                b.ToggleFlashing(false);
            }
            _glowableObjects.Clear();
        }

        private void PostStep()
        {
            // Subbuild bricks of the new step flash, while the step's own bricks are queued for
            // outlining.
            System.Collections.Generic.List<StepBrick> postStepGlowable = _biPlayer.GetBricksInStep();
            foreach (StepBrick b in _biPlayer.GetBricksInStepSubbuilds())
            {
                b.ToggleFlashing(true);

            }
            foreach (StepBrick b in postStepGlowable)
            {
                _glowableObjects.Add(b);
            }

        }

        private void CleanUp()
        {
            DbixApplication.Instance.OnExitBiPlayer -= CleanUp;
            _biPlayer.OnPostStep -= PostStep;
            _biPlayer.OnPreStep -= PreStep;
            DbixApplication.Instance.StepCamera.Camera.RemoveCommandBuffer(CameraEvent.BeforeImageEffects, _commandBuffer);
            _glowableObjects.Clear();

        }

        private void RebuildCommandBuffer()
        {
            // Needed because the buffer is re-recorded every frame; without it, commands would
            // pile up.
            _commandBuffer.Clear();

            //First pass is to paint all the outlined objects and remove all others
            _commandBuffer.GetTemporaryRT(Constants.SHADER_GLOW_PRE_PASS_TX, Screen.width, Screen.height, 0, FilterMode.Bilinear, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 1);
            _commandBuffer.SetRenderTarget(Constants.SHADER_GLOW_PRE_PASS_TX);
            _commandBuffer.ClearRenderTarget(true, true, Color.clear);

            for (int i = 0; i < _glowableObjects.Count; ++i)
            {
                // Colours and the current pulse intensity are passed as global shader values for
                // the glow material.
                _commandBuffer.SetGlobalColor(Constants.SHADER_GLOW_START, GlowStartColor);
                _commandBuffer.SetGlobalColor(Constants.SHADER_GLOW_END, GlowEndColor);
                _commandBuffer.SetGlobalFloat(Constants.SHADER_INTENSITY, _intensity);

                if (_glowableObjects[i].Renderers != null)
                {
                    foreach (Renderer rend in _glowableObjects[i].Renderers)
                    {
                        // Renderers whose objects are inactive in the hierarchy are skipped, so
                        // hidden parts get no outline.
                        if (rend.gameObject.activeInHierarchy)
                        {
                            _commandBuffer.DrawRenderer(rend, _glowMat);
                        }
                    }
                }
            }

            // We blit to a smaller texture to make the dilation process lighter and play with zoom to reduce the outiline width
            _commandBuffer.GetTemporaryRT(Constants.SHADER_GLOW_DILATE_TX, _halfW, _halfH, 0, FilterMode.Bilinear);
            _commandBuffer.GetTemporaryRT(Constants.SHADER_GLOW_TEMP_TX, _halfW, _halfH, 0, FilterMode.Bilinear);

            // Downsampling to half resolution makes each dilation pass cheaper.
            _commandBuffer.Blit(Constants.SHADER_GLOW_PRE_PASS_TX, Constants.SHADER_GLOW_DILATE_TX);
            _commandBuffer.SetGlobalVector(Constants.SHADER_TEXEL_SIZE, _texelSize);
            int thickness = CalculateZoomThickness();

            // Negative thickness happens on transitions, let's not render till it's sorted out
            if (thickness < 0) { return; }

            // Each iteration runs pass 0 into the temp texture and pass 1 back, so the result
            // always ends up in the dilate texture; a thickness of 0 leaves the downsample
            // undilated.
            for (int i = 0; i < thickness; ++i)
            {
                _commandBuffer.Blit(
                    Constants.SHADER_GLOW_DILATE_TX,
                    Constants.SHADER_GLOW_TEMP_TX,
                    _dilateMaterial,
                    0);

                _commandBuffer.Blit(
                    Constants.SHADER_GLOW_TEMP_TX,
                    Constants.SHADER_GLOW_DILATE_TX,
                    _dilateMaterial,
                    1);
            }
        }

        private int CalculateZoomThickness()
        {
            // -1 tells RebuildCommandBuffer to skip dilation until camera info exists.
            if (stepCam.CameraInfo == null) { return -1; }
            float zoomFactor = stepCam.CameraInfo.Distance / stepCam.FocusPointDistance;
            // For example, with a baseline of 2.5, a distance of 20 and a focus distance of 10,
            // zoom is 2, CeilToInt(5) is 5, and integer halving gives 2 iterations; a farther
            // camera gives more iterations.
            return Mathf.CeilToInt(_baseLine * zoomFactor) / 2;
        }

    }
}
