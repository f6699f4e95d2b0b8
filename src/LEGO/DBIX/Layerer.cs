/*
 * On Awake moves this object and all its descendants to the named layer, and narrows any camera or
 * light culling mask and any PhysicsRaycaster event mask to that layer alone.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace LEGO.DBIX
{
	public class Layerer : MonoBehaviour
	{
		[SerializeField] private string layerName;

		private void Awake()
		{
			int layer = LayerMask.NameToLayer(layerName);
			if (layer == -1)
			{
				Debug.LogError("There should be a layer named:" + layerName);
			}

			SetLayerRecursively(gameObject, layer);
		}

		private void SetLayerRecursively(GameObject obj, int newLayer)
		{
			obj.layer = newLayer;

			var camera = obj.GetComponent<Camera>();
			if (camera != null)
			{
				// Replaces the mask with a single layer bit; for example, layer 8 gives a mask of
				// 256.
				camera.cullingMask = 1 << newLayer;
			}

			var light = obj.GetComponent<Light>();
			if (light != null)
			{
				light.cullingMask = 1 << newLayer;
			}

			var raycaster = obj.GetComponent<PhysicsRaycaster>();
			if (raycaster != null)
			{
				raycaster.eventMask = 1 << newLayer;
			}

			for (int i = 0; i < obj.transform.childCount; ++i)
			{
				SetLayerRecursively(obj.transform.GetChild(i).gameObject, newLayer);
			}
		}
	}
}
