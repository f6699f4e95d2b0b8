/*
 * Runs on a camera, also in edit mode, and draws each frame to its target through pass 0 of a
 * glow-composite material created on enable.
 */
using UnityEngine;

namespace LEGO.DBIX
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(Camera))]
	public class GlowComposite : MonoBehaviour
	{
		Material _compositeMat;


		void OnEnable()
		{
			if (_compositeMat == null)
				_compositeMat = new Material(Shader.Find(Constants.SN_GLOW_COMPOSITE));
		}

		void OnRenderImage(RenderTexture src, RenderTexture dst)
		{
			if (enabled)
			{
				Graphics.Blit(src, dst, _compositeMat, 0);
			}
		}
	}
}
