/*
 * Mutes this GameObject's AudioSource whenever the given string converts to false.
 */
using UnityEngine;
using LEGO.Base;
using LEGO.DBIX;

namespace LEGO.DBIX {
	public class DbixAudio : MonoBehaviour {

		void Start () {

		}

		public void ToggleAudio(string value)
		{
			GetComponent<AudioSource>().mute = !Utils.ConvertStringToBool(value);
		}
		
	}
}
