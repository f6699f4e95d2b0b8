/*
 * Fades a UI image's alpha over fadeDuration seconds in a coroutine, then hides the fader object
 * and reports the direction through OnFadeComplete. A fade-out takes alpha from 1 to 0, and a
 * fade-in from 0 to 1.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX
{
    public class ScreenFader : MonoBehaviour
    {
        public delegate void OnFadeCompleteType(bool state);

        [SerializeField] float fadeDuration = .5f;

        [SerializeField] Image image;

        public OnFadeCompleteType OnFadeComplete;

        public void StartFading(bool fadeOut)
        {
            gameObject.SetActive(true);
            // The object is activated first because Unity cannot start a coroutine on an inactive
            // GameObject.
            StartCoroutine(FadeAlpha(fadeOut));
        }

        public void StopFading()
        {
            // Cancelling this way never invokes OnFadeComplete.
            StopAllCoroutines();
            gameObject.SetActive(false);
        }

        IEnumerator FadeAlpha(bool fadeOut)
        {
            float targetAlpha = fadeOut ? 0.0f : 1.0f;

            float t = 0;
            while (t < 1)
            {
                var color = image.color;
                color.a = Mathf.Lerp(1 - targetAlpha, targetAlpha, t);
                image.color = color;
                yield return null;

                // With the default 0.5 s duration at 60 fps, t grows by about 0.033 per frame, so
                // the fade lasts about 30 frames; the loop exits before t reaches 1, and the
                // object is hidden right after.
                t += Time.deltaTime / fadeDuration;
            }
            gameObject.SetActive(false);
            OnFadeComplete?.Invoke(fadeOut);
        }

    }
}
