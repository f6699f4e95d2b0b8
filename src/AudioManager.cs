using UnityEngine;

/// <summary>
/// Plays the app's interface sounds.
/// </summary>
public class AudioManager : MonoBehaviour
{
    [SerializeField] AudioSource audioSource;
    [SerializeField] AudioClip buttonClick;

    public void PlayButtonClick()
    {
        audioSource.PlayOneShot(buttonClick);
    }
}
