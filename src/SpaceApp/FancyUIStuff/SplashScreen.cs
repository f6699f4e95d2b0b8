/*
 * Fades the splash image in and loads the "Launcher" scene in the background. It switches to that
 * scene only once loading is done and the splash has been shown for at least five seconds.
 */
using System.Collections;
using DG.Tweening;
using SpaceApp.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SpaceApp.FancyUIStuff {
    public class SplashScreen : MonoBehaviour
    {
        [SerializeField]
        private Image splashImage;

        [SerializeField] 
        private Text textToLocalise;
        
        private const float SPLASH_DURATION = 5;
    
        private float _timeInScreen;

        // Start is called before the first frame update
        private void Start()
        {
            // The image starts as fully transparent white, so the DOTween fade brings it to opaque
            // over 1.5 seconds.
            splashImage.color = new Color(1,1,1,0);
            splashImage.DOFade(1,1.5f);
            StartCoroutine(LoadScene());
        }
    
    
        IEnumerator LoadScene()
        {
            _timeInScreen = 0;
            var ao = SceneManager.LoadSceneAsync("Launcher");
            ao.allowSceneActivation = false;
        
            // With activation held back, progress stops at 0.9, so both conditions must hold
            // before the loop ends; a 0.2 s pause follows before the scene activates.
            while (ao.progress < 0.9f || _timeInScreen < SPLASH_DURATION)
            {
                _timeInScreen += Time.deltaTime;
                yield return null;
            }
            yield return new WaitForSeconds(0.2f);
            ao.allowSceneActivation = true;
        }
    }
}
