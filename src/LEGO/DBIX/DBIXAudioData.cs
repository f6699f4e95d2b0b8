/*
 * Holds the tunable sound settings as an editor-created asset: one clip per interface event, two
 * mixer snapshots and the fade time between them. DBIXAudioManager reads these fields when it
 * plays sounds, and nothing in this class changes them.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace LEGO.DBIX {
	[System.Serializable]
	[CreateAssetMenu (menuName = "DATA/DBIX Audio Data")]
	public class DBIXAudioData : ScriptableObject {

		[Space]
		[Header ("DBIX AUDIO DATA")]
		[SerializeField]
		public bool _useTurnSound;

		[Space]
		[Header ("AUDIO CLIPS")]
		[SerializeField]
		public AudioClip clickClip;

		[Space]
		[SerializeField]
		public AudioClip stepBackClip;
		[SerializeField]
		public AudioClip stepForwardClip;

		[Space]
		[SerializeField]
		public AudioClip frameSnapClip;

		[Space]
		[SerializeField]
		public AudioClip modelCompleteLongClip;
		[SerializeField]
		public AudioClip modelCompleteShortClip;

		[Space]
		[SerializeField]
		public AudioClip toggleEOPClip;

		[Space]
		[SerializeField]
		public AudioClip checkMarkClip;
		[SerializeField]
		public AudioClip checkMarkClickClip;

		[Space]		
		[Header("Bag")]	
		[SerializeField]
		public AudioClip bagAppearClip;
		[SerializeField]
		public AudioClip bagTapClip;

		[Space]		
		[Header("More Menu")]
		[SerializeField]
		public AudioClip toggleHiddenOnClip;
		[SerializeField]
		public AudioClip toggleHiddenOffClip;
		[SerializeField]
		public AudioClip toggleHiddenButtonsOnClip;
		[SerializeField]
		public AudioClip toggleHiddenButtonsOffClip;

		[Space]		
		[Header("Trash")]
		[SerializeField]
		public AudioClip toggleTrashingClip;
		[SerializeField]
		public AudioClip dropTrashClip;

		[Space]		
		[Header("Turning")]
		[SerializeField]
		public AudioClip turnToggleClip;
		[SerializeField]
		public AudioClip turnLoopClip;

		[Space]
		[Header ("AUDIO SNAPSHOTS")]
		[SerializeField]
		public AudioMixerSnapshot normal;
		[SerializeField]
		public AudioMixerSnapshot silence;

		[Space]
		[SerializeField, Range(0.01f, 2)]
		public float _transitionTime = 0.3f;
	}
}
