/*
 * Holds separate music and effect toggles, each with its own change event carrying the new value,
 * and registers or unregisters audio sources under a SoundType.
 */
using System;
using UnityEngine;

namespace LEGO.Core.Sound
{
	public interface ISoundService
	{
		bool MusicEnabled { get; set; }
		bool SfxEnabled { get; set; }
        event Action<bool> MusicEnabledChanged;
        event Action<bool> SfxEnabledChanged;

		void RegisterSource( AudioSource audioSource, SoundType soundType );
		void UnregisterSource( AudioSource audioSource, SoundType soundType );
		void ProcessState();
	}
}
