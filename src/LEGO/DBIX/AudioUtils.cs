using UnityEngine;

namespace LEGO.DBIX {
	/// <summary>
	/// Plays clips on an AudioSource. A sound started on a source replaces the one it is playing.
	/// </summary>
	public static class AudioUtils {

		/// <summary>
		/// A changed pitch is picked at random within this much either side of normal, so repeated
		/// clicks do not sound the same.
		/// </summary>
		private const float PITCH_VARIATION = 0.1f;

		private static readonly System.Random _random = new System.Random();

		/// <summary>
		/// Plays the clip from its start, at normal pitch or, with changePitch, a slightly varied one.
		/// </summary>
		public static void PlayASound(AudioSource source, AudioClip clip, bool changePitch = false)
		{
			source.pitch = changePitch ? 1f + ((float)_random.NextDouble() * 2f - 1f) * PITCH_VARIATION : 1f;
			source.clip = clip;
			source.Play();
		}

		/// <summary>
		/// Like PlayASound, but a source already playing this clip goes on undisturbed, so a looping
		/// sound asked for again is not restarted.
		/// </summary>
		public static void PlaySound(AudioSource source, AudioClip clip, bool changePitch)
		{
			if (source.isPlaying && source.clip == clip)
				return;

			PlayASound(source, clip, changePitch);
		}

		public static void StopSound(AudioSource source)
		{
			source.Stop();
		}
	}
}
