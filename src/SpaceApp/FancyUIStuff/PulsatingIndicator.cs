/*
 * Makes a CanvasGroup blink by fading its alpha down to 0 and back up to 1 at one unit per second,
 * and stops the blinking while a countdown runs. While the object is enabled, the
 * "msgCountdownActive" message switches between the two modes through Pulse.
 */
using SpaceApp.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace SpaceApp.FancyUIStuff
{
    public class PulsatingIndicator : MonoBehaviour
    {
        private CanvasGroup _cg;
        private bool _shouldPulsate;

        private bool _fading;

        // Start is called before the first frame update
        private void Start()
        {
            _cg = GetComponent<CanvasGroup>();
            _fading = true;
            _shouldPulsate = true;
        }

        protected virtual void OnEnable()
        {
            Messenger<bool>.AddListener("msgCountdownActive",Pulse);
        }

        protected virtual void OnDisable()
        {
            Messenger<bool>.RemoveListener("msgCountdownActive",Pulse);
        }

        // Update is called once per frame
        private void Update()
        {
            // _fading picks the direction; the exact comparisons with 0 and 1 work because
            // CanvasGroup keeps alpha within that range.
            if (_cg.alpha > 0 && _fading)
            {
                _cg.alpha -= Time.deltaTime;
                if (_cg.alpha == 0)
                {
                    _fading = false;
                }
            }
            else if(_shouldPulsate)
            {
                _cg.alpha += Time.deltaTime;
                if (_cg.alpha == 1)
                {
                    _fading = true;
                }
            }
        }

        /// <summary>
        /// An active countdown forces a fade to 0 and, with _shouldPulsate false, leaves it there;
        /// an inactive one starts rising toward 1 again.
        /// </summary>
        protected void Pulse(bool countdownActive)
        {
            _shouldPulsate  = !countdownActive;
            _fading = countdownActive;
        }
    }
}
