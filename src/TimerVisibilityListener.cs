using UnityEngine;

/// <summary>
/// Base of the controls that show while a countdown runs: each subclass adds its own listener for
/// "msgCountdownActive" in OnEnable and removes it in OnDisable.
/// </summary>
public class TimerVisibilityListener : MonoBehaviour
{
    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }
}
