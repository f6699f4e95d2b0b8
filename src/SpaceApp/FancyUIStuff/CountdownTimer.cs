using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SpaceApp.FancyUIStuff
{
    /// <summary>
    /// A card of the countdown carousel. When the carousel brings it into view after "msgTimerStart",
    /// it counts its seconds down, broadcasting "msgCountdownActive" true at the start and false at the end.
    /// </summary>
    public class CountdownTimer : MonoBehaviour
    {
        [SerializeField] private int seconds = 10;
        [SerializeField] private Text timeText;

        private bool _inView;
        private bool _startRequested;

        public bool InView
        {
            get { return _inView; }
            set
            {
                _inView = value;
                if (_inView && _startRequested)
                {
                    _startRequested = false;
                    StartCoroutine(CountDown());
                }
            }
        }

        private void OnEnable()
        {
            timeText.text = seconds.ToString();
            Messenger.AddListener("msgTimerStart", RequestStart);
        }

        private void OnDisable()
        {
            Messenger.RemoveListener("msgTimerStart", RequestStart);
        }

        private void RequestStart()
        {
            _startRequested = true;
        }

        private IEnumerator CountDown()
        {
            Messenger<bool>.Broadcast("msgCountdownActive", true);
            for (int left = seconds; left > 0; left--)
            {
                timeText.text = left.ToString();
                yield return new WaitForSeconds(1f);
            }
            timeText.text = seconds.ToString();
            Messenger<bool>.Broadcast("msgCountdownActive", false);
        }
    }
}
