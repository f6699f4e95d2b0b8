using System.Collections.Generic;
using UnityEngine;

namespace LEGO.DBIX
{
	/// <summary>
	/// Container for static constants.
	/// </summary>
	public static class Constants
	{
		#region SHADERS

		/// <summary>
		/// The shader color
		/// </summary>
		public static readonly int SHADER_COLOR = Shader.PropertyToID("_Color");
		/// <summary>
		/// The shader main tx
		/// </summary>
		public static readonly int SHADER_MAIN_TEX = Shader.PropertyToID("_MainTex");
		/// <summary>
		/// The shader bump map
		/// </summary>
		public static readonly int SHADER_BUMP_MAP = Shader.PropertyToID("_BumpMap");
		/// <summary>
		/// The shader paint map
		/// </summary>
		public static readonly int SHADER_PAINT_MAP = Shader.PropertyToID("_PaintMap");
		/// <summary>
		/// The shader noise size
		/// </summary>
		public static readonly int SHADER_NOISE_SIZE = Shader.PropertyToID("_NoiseSizeCoeff");
		/// <summary>
		/// The shader noise density
		/// </summary>
		public static readonly int SHADER_NOISE_DENSITY = Shader.PropertyToID("_NoiseDensity");
		/// <summary>
		/// The shader emission color
		/// </summary>
		public static readonly int SHADER_EMISSION_COLOR = Shader.PropertyToID("_EmissionColor");
		/// <summary>
		/// The shader glossiness
		/// </summary>
		public static readonly int SHADER_GLOSSINESS = Shader.PropertyToID("_Glossiness");
		/// <summary>
		/// The shader specular highlights
		/// </summary>
		public static readonly int SHADER_SPECULAR_HIGHLIGHTS = Shader.PropertyToID("_SpecularHighlights");
		/// <summary>
		/// The shader offset
		/// </summary>
		public static readonly int SHADER_OFFSET = Shader.PropertyToID("_Offset");
		/// <summary>
		/// The shader mode
		/// </summary>
		public static readonly int SHADER_MODE = Shader.PropertyToID("_Mode");
		/// <summary>
		/// The shader source BLEND
		/// </summary>
		public static readonly int SHADER_SRC_BLEND = Shader.PropertyToID("_SrcBlend");
		/// <summary>
		/// The shader destination BLEND
		/// </summary>
		public static readonly int SHADER_DST_BLEND = Shader.PropertyToID("_DstBlend");
		/// <summary>
		/// The shader z write
		/// </summary>
		public static readonly int SHADER_Z_WRITE = Shader.PropertyToID("_ZWrite");
		/// <summary>
		/// The shader intensity
		/// </summary>
		public static readonly int SHADER_INTENSITY = Shader.PropertyToID("_Intensity");
		/// <summary>
		/// The shader glow pre pass tx
		/// </summary>
		public static readonly int SHADER_GLOW_PRE_PASS_TX = Shader.PropertyToID("_GlowPrePassTex");
		/// <summary>
		/// The shader glow dilate tx
		/// </summary>
		public static readonly int SHADER_GLOW_DILATE_TX = Shader.PropertyToID("_GlowDilateTex");
		/// <summary>
		/// The shader glow temp tx
		/// </summary>
		public static readonly int SHADER_GLOW_TEMP_TX = Shader.PropertyToID("_TempTex0");
		/// <summary>
		/// The shader texel size
		/// </summary>
		public static readonly int SHADER_TEXEL_SIZE = Shader.PropertyToID("_TexelSize");
		/// <summary>
		/// The shader glow start
		/// </summary>
		public static readonly int SHADER_GLOW_START = Shader.PropertyToID("_GlowStartColor");
		/// <summary>
		/// The shader glow end
		/// </summary>
		public static readonly int SHADER_GLOW_END = Shader.PropertyToID("_GlowEndColor");

		/// <summary>
		/// The standard BI
		/// </summary>
		public static readonly string SN_STANDARD_BI = "StandardSpecularBI";
		/// <summary>
		/// The standard ghost
		/// </summary>
		public static readonly string SN_GHOST_STANDARD = "GhostStandard";
		/// <summary>
		/// The depth
		/// </summary>
		public static readonly string SN_DEPTH = "DepthOnly";
		/// <summary>
		/// The glitter
		/// </summary>
		public static readonly string SN_GLITTER = "GlitterModified";
		/// <summary>
		/// The dilate
		/// </summary>
		public static readonly string SN_DILATE = "Hidden/Dilate";
		/// <summary>
		/// The glow CMD
		/// </summary>
		public static readonly string SN_GLOW_CMD = "Hidden/GlowCmdShader";
		/// <summary>
		/// The glow composite
		/// </summary>
		public static readonly string SN_GLOW_COMPOSITE = "Hidden/GlowComposite";
		/// <summary>
		/// The decoration
		/// </summary>
		public static readonly string SN_DECORATION = "DecorationSurface";
		/// <summary>
		/// The sticker backface
		/// </summary>
		public static readonly string SN_STICKER_BACKFACE = "Custom/Backface";

		/// <summary>
		/// The kw normalmap
		/// </summary>
		public static readonly string KW_NORMALMAP = "_NORMALMAP";
		/// <summary>
		/// The kw glitter
		/// </summary>
		public static readonly string KW_GLITTER = "_GLITTER";
		/// <summary>
		/// The kw emission
		/// </summary>
		public static readonly string KW_EMISSION = "_EMISSION";
		/// <summary>
		/// The kw alphatest on
		/// </summary>
		public static readonly string KW_ALPHATEST_ON = "_ALPHATEST_ON";
		/// <summary>
		/// The kw alphablend on
		/// </summary>
		public static readonly string KW_ALPHABLEND_ON = "_ALPHABLEND_ON";
		/// <summary>
		/// The kw alphapremultiply on
		/// </summary>
		public static readonly string KW_ALPHAPREMULTIPLY_ON = "_ALPHAPREMULTIPLY_ON";

		/// <summary>
		/// The kw specularhighlights off
		/// </summary>
		public static readonly string KW_SPECULARHIGHLIGHTS_OFF = "_SPECULARHIGHLIGHTS_OFF";
		/// <summary>
		/// The kw glossyreflections off
		/// </summary>
		public static readonly string KW_GLOSSYREFLECTIONS_OFF = "_GLOSSYREFLECTIONS_OFF";

		/// <summary>
		/// The mp shared
		/// </summary>
		public static readonly string MP_SHARED = "shared";
		/// <summary>
		/// The mp decoration
		/// </summary>
		public static readonly string MP_DECORATION = "decoration_";
		/// <summary>
		/// The mp paint
		/// </summary>
		public static readonly string MP_PAINT = "_paint_";
		/// <summary>
		/// The mp shell
		/// </summary>
		public static readonly string MP_SHELL = "_shell";
		/// <summary>
		/// The mp knobs
		/// </summary>
		public static readonly string MP_KNOBS = "knobs";
		/// <summary>
		/// The mp tubes pins
		/// </summary>
		public static readonly string MP_TUBES_PINS = "tubespins";
		/// <summary>
		/// The mp surface
		/// </summary>
		public static readonly string MP_SURFACE = "_surface_";
		/// <summary>
		/// The mp flashing
		/// </summary>
		public static readonly string MP_FLASHING = "_flashing";
		/// <summary>
		/// The mp ghost
		/// </summary>
		public static readonly string MP_GHOST = "_ghost";
		/// <summary>
		/// The mp bag
		/// </summary>
		public static readonly string MP_BAG = "_bag";

		/// <summary>
		/// The skeleton name
		/// </summary>
		public static readonly string SKELETON_NAME = "Rig/Skeleton";

		/// <summary>
		/// The common prts names
		/// </summary>
		public static readonly List<string> COMMON_PARTS_NAMES = new List<string>() { "Knobs", "Pins", "Tubes" };

		/// <summary>
		/// The alpha value for ghost bricks.
		/// </summary>
		public static readonly float N_GHOST_ALPHA = 0.25f;

		/// <summary>
		/// Outlines are sized based on the current resolution. This value is the 100% at this resolution. This is the width.
		/// </summary>
		public static readonly float BASE_WIDTH_FOR_OUTLINE = 640f;
		#endregion

		#region POPUP Names
		/// <summary>
		/// The internet lost popup name
		/// </summary>
		public static readonly string INTERNET_LOST_POPUP_NAME = "InternetLossPanel";
		/// <summary>
		/// Name of the LXFML data damaged popup.
		/// </summary>
		public static readonly string LXFML_DATA_DAMAGED = "BrokenLXFMLDataPanel";
		/// <summary>
		/// The name of the update LEGOLife popup.
		/// </summary>
		public static readonly string UPGRADE_LEGO_LIFE = "UpgradeLEGOLifePanel";

		#endregion
	}
}
