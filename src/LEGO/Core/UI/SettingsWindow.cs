/*
 * Shows a settings panel or a policy panel inside one window object and hides the window when the
 * settings panel reports it has closed. Init must run before either Open call, since it sets up
 * safe-area layout and gives both panels the UI manager.
 */
using UnityEngine;
    using Core;
using UnityEngine.SceneManagement;
using DUCK.SceneManagement;



namespace LEGO.Core.UI
{
    public class SettingsWindow : MonoBehaviour
    {
        [SerializeField] private SafeAreaElement[] safeAreaElements;
        [SerializeField] private SettingsPanel _settingsPanel;
        [SerializeField] private PolicyPanel _policyPanel;

        private UiConfiguration _uiConfiguration;
        private UIManager _uiManager;


        private void Awake()
        {
            // Only the settings panel's close event is wired to hide the window.
            _settingsPanel.OnCloseEvent += OnSettingsPanelClosed;
        }


        public void Init(UIManager uiManager, UiConfiguration uiConfiguration)
        {
            _uiManager = uiManager;
            _uiConfiguration = uiConfiguration;
            // Each safe-area element gets the manager's CanvasSafeAreaHelper.
            for (int i = 0; i < safeAreaElements.Length; i++)
            {
                safeAreaElements[i].Init(_uiManager.CanvasSafeAreaHelper);
            }
            _settingsPanel.SetContext(uiManager);
            _policyPanel.SetContext(uiManager);
        }


        public void Open()
        {
            // Activates the window first so the panel opens under an active parent.
            gameObject.SetActive(true);
            _settingsPanel.Open();
        }

        public void OpenPolicyPanel()
        {
            gameObject.SetActive(true);
            _policyPanel.Open();
        }


        private void Close()
        {
            gameObject.SetActive(false);
        }

        private void OnSettingsPanelClosed()
        {
            Close();
        }

    }
}
