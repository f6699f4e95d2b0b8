/*
 * Plays the app's interface sounds. Each public method picks a clip from the DBIXAudioData asset
 * and hands it to AudioUtils together with the AudioSource for that event. Global sound on and off
 * works by fading between the asset's two mixer snapshots and then notifying listeners. The data
 * asset and the sources are assigned in the inspector. Some events share a source, such as the two
 * step clips and the two bag clips.
 */
using UnityEngine;
using LEGO.Base;

namespace LEGO.DBIX {
	public class DBIXAudioManager : MonoBehaviour {

		[Space(10)]
		[Header ("COMMON AUDIO")]
		[Space(10)]
		[SerializeField]
		private DBIXAudioData _dbixAudioData;

		[Space(20)]
		[SerializeField]
		private AudioSource _clickSource;
		[SerializeField]
		private AudioSource _modelCompleteSource;
		[SerializeField]
		private AudioSource _toggleEOPSource;
		[SerializeField]
		private AudioSource _stepSource;
		[SerializeField]
		private AudioSource _bagSource;
		[SerializeField]
		private AudioSource _turnToggleSource;
		[SerializeField]
		private AudioSource _turnLoopSource;
		[SerializeField]
		private AudioSource _toggleHiddenButtonsSource;
		[SerializeField]
		private AudioSource _checkMarkSource;
		[SerializeField]
		private AudioSource _checkMarkClickSource;
		[SerializeField]
		private AudioSource _toggleTrashingSource;
		[SerializeField]
		private AudioSource _dropTrashSource;
		[SerializeField]
		private AudioSource _toggleHiddenSource;
		[SerializeField]
		private AudioSource _frameSnapSource;

		public delegate void AudioStateChangedHandler(bool soundOn);
		/// <summary>
		/// Raised with the requested state right after the snapshot transition is started, so
		/// subscribers hear of the new state while the fade may still be running.
		/// </summary>
		public event AudioStateChangedHandler OnAudioStateChangedEvent;

		public void ToggleAudio(bool isOn)
		{			
			if(isOn)
			{
				// TransitionTo blends the mixer over _transitionTime seconds, so sound returns
				// gradually rather than at once.
				_dbixAudioData.normal.TransitionTo(_dbixAudioData._transitionTime);
			}
			else
			{	
				_dbixAudioData.silence.TransitionTo(_dbixAudioData._transitionTime);
			}
			
			OnAudioStateChangedEvent?.Invoke(isOn);
		}

		public void PlayGenericClickSound(bool changePitch = false)
		{
			AudioUtils.PlayASound(_clickSource, _dbixAudioData.clickClip, changePitch);
		}

		public void PlayEOPClickSound()
		{
			AudioUtils.PlayASound(_toggleEOPSource, _dbixAudioData.toggleEOPClip, true);
		}

		/// <summary>
		/// Both directions use _stepSource, so forward and back sounds go through the same source
		/// and its settings.
		/// </summary>
		public void PlayNextOrBackStepSound(bool isNextStep = true, bool usePitch = false)
		{
			if(isNextStep)
			{
				AudioUtils.PlayASound(_stepSource, _dbixAudioData.stepForwardClip, usePitch);
			}
			else
			{
				AudioUtils.PlayASound(_stepSource, _dbixAudioData.stepBackClip, usePitch);
			}
		}

		/// <summary>
		/// Defaults to the short clip, and the long clip is chosen only when false is passed. Both
		/// completion clips are passed false as the third argument.
		/// </summary>
		public void PlayOnModelCompleteSound(bool isShort = true)
		{
			if(isShort)
			{
				AudioUtils.PlayASound(_modelCompleteSource, _dbixAudioData.modelCompleteShortClip, false);
			}
			else
			{
				AudioUtils.PlayASound(_modelCompleteSource, _dbixAudioData.modelCompleteLongClip, false);
			}
		}

		public void PlayBagAppearSound()
		{
			AudioUtils.PlayASound(_bagSource, _dbixAudioData.bagAppearClip);
		}

		public void PlayBagTapSound()
		{
			AudioUtils.PlayASound(_bagSource, _dbixAudioData.bagTapClip);
		}

		public void ToggleOnTurn(bool isTurning)
		{
			// Turning sounds are optional per data asset; when disabled, the toggle clip does not
			// play and the loop neither starts nor stops.
			if(!_dbixAudioData._useTurnSound)
			{
				return;
			}

			// The toggle clip plays both when a turn starts and when it ends, before the loop is
			// started or stopped.
			AudioUtils.PlayASound(_turnToggleSource, _dbixAudioData.turnToggleClip, true);

			if(isTurning)
			{
				// Looping is switched on before each start, so the clip repeats until a later call
				// with false reaches StopSound.
				_turnLoopSource.loop = true;
				AudioUtils.PlaySound(_turnLoopSource, _dbixAudioData.turnLoopClip, true);
			}
			else
			{
				AudioUtils.StopSound(_turnLoopSource);
			}
		}

		public void ToggleHiddenButtons(bool isOn)
		{
			AudioUtils.PlayASound(_toggleHiddenButtonsSource, isOn ? _dbixAudioData.toggleHiddenButtonsOnClip : _dbixAudioData.toggleHiddenButtonsOffClip);
		}

		public void ToggleHidden(bool isOn)
		{
			if(isOn)
			{
				AudioUtils.PlayASound(_toggleHiddenSource, _dbixAudioData.toggleHiddenOnClip);
			}
			else
			{
				AudioUtils.PlayASound(_toggleHiddenSource, _dbixAudioData.toggleHiddenOffClip);
			}
		}

		public void PlayCheckmarkClick()
		{
			AudioUtils.PlayASound(_checkMarkClickSource, _dbixAudioData.checkMarkClickClip, true);
		}

		public void PlayCheckmark()
		{
			AudioUtils.PlayASound(_checkMarkSource, _dbixAudioData.checkMarkClip);
		}

		public void PlayDeleteButtonClickSound()
		{
			AudioUtils.PlayASound(_toggleTrashingSource, _dbixAudioData.toggleTrashingClip, true);
		}

		public void PlayTrashDrop()
		{
			AudioUtils.PlayASound(_dropTrashSource, _dbixAudioData.dropTrashClip, true);
		}

		public void PlayFrameSnap()
		{
			AudioUtils.PlayASound(_frameSnapSource, _dbixAudioData.frameSnapClip, true);
		}
	}
}
