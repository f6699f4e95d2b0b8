using UnityEngine;

/// <summary>
/// Shows its object's canvas group while a countdown runs ("msgCountdownActive") and hides it when it ends.
/// </summary>
public class TimerVisibilityListener : MonoBehaviour
{
    protected virtual void OnEnable()
    {
        Messenger<bool>.AddListener("msgCountdownActive", SetVisible);
    }

    protected virtual void OnDisable()
    {
        Messenger<bool>.RemoveListener("msgCountdownActive", SetVisible);
    }

    private void SetVisible(bool visible)
    {
        GetComponent<CanvasGroup>().alpha = visible ? 1f : 0f;
    }
}
