// Stand-in for the platform's settings UI (LEGO.Core.UI): the safe-area element and the settings and policy panels.
using System;
using Core;
using UnityEngine;

namespace LEGO.Core.UI
{
    public class SafeAreaElement : MonoBehaviour
    {
        public void Init(CanvasSafeAreaHelper helper)
        {
        }
    }

    // Opening shows the panel; closing hides it and raises OnCloseEvent (the policy panel's close only hides it).
    public class SettingsPanel : MonoBehaviour
    {
        public event Action OnCloseEvent;

        public void SetContext(UIManager uiManager)
        {
        }

        public void Open()
        {
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
            OnCloseEvent?.Invoke();
        }
    }

    public class PolicyPanel : MonoBehaviour
    {
        public void SetContext(UIManager uiManager)
        {
        }

        public void Open()
        {
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
