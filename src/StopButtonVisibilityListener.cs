/*
 * Fades the stop button in or out and turns its Button on or off as countdown-state messages
 * arrive, subscribing in place of the base class.
 */
using DG.Tweening;
using SpaceApp.Utils;
using UnityEngine.UI;

public class StopButtonVisibilityListener : TimerVisibilityListener
{
    protected override void OnEnable()
    {
        Messenger<bool>.AddListener("msgCountdownActive", Show);
    }

    protected override void OnDisable()
    {
        Messenger<bool>.RemoveListener("msgCountdownActive", Show);
    }

    void Show(bool state)
    {
        if (state)
        {
            GetComponent<Image>().DOFade(1, Constants.WINDOW_ANIM_DURATION);
            // The Button changes state at once, while the fade runs over the animation duration.
            GetComponent<Button>().enabled = true;
        }
        else
        {
            GetComponent<Image>().DOFade(0, Constants.WINDOW_ANIM_DURATION);
            GetComponent<Button>().enabled = false;
        }
    }
}
