/*
 * Shows an info overlay with the app version and an ID string built from the current SKU,
 * submodel, path and step. While the overlay is enabled, Close is registered with the app's
 * back-button handler. Close then hides the overlay, which unregisters it in OnDisable, and raises
 * OnExitEvent.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class InformationPanel : MonoBehaviour
    {
        [SerializeField] private GameObjectLink choosePathBackground;
        [SerializeField] private Image informationPanelBackground;
        [SerializeField] private TextMeshProUGUI skuText;
        [SerializeField] private TextMeshProUGUI versionText;
        [SerializeField] private Button backButton;

        public delegate void OnExitHandler();
        public event OnExitHandler OnExitEvent;

        private void Awake()
        {
            backButton.onClick.AddListener(Close);
            
            // The version is set once in Awake, while the ID text is rebuilt on every enable.
            versionText.text = DbixApplication.Instance.AppVersion.ToString();
        }

        private void OnEnable()
        {
            informationPanelBackground.gameObject.SetActive(true);
            // The backdrop is copied only when the link currently holds an object.
            if (choosePathBackground.gameObject != null)
            {
                informationPanelBackground.sprite = choosePathBackground.gameObject.GetComponent<Image>().sprite;
                informationPanelBackground.type = choosePathBackground.gameObject.GetComponent<Image>().type;
            }

            string submodelIndex = DbixApplication.Instance.Submodel?.Index.ToString();
            // The path and step are null when there is no BiPlayer, and the path is also null when
            // there is no current path. A null part leaves its suffix off the ID.
            string pathIndex = DbixApplication.Instance.BiPlayer == null || DbixApplication.Instance.BiPlayer.CurrentPath == null
                ? null
                : DbixApplication.Instance.BiPlayer.CurrentPathIndex.ToString();
            string currentStepIndex = DbixApplication.Instance.BiPlayer == null
                ? null
                : DbixApplication.Instance.BiPlayer.CurrentStep.ToString();

            skuText.text = DbixApplication.Instance.SkuDraft.SkuId;

            if (submodelIndex != null)
            {
                skuText.text += "-" + submodelIndex;
            }

            if (pathIndex != null)
            {
                // The step is appended only together with the path. For example, submodel 2, path
                // 1 and step 5 give "SKU-2-1-5", and with no submodel it would be "SKU-1-5".
                skuText.text += "-" + pathIndex + "-" + currentStepIndex;
            }
            
            // Paired with the removal in OnDisable, so the back button closes this panel only
            // while it is visible.
            DbixApplication.Instance.DbixUI.BackButtonHandler.AddBackButtonAction(Close);
        }

        private void OnDisable()
        {
            informationPanelBackground.gameObject.SetActive(false);
            DbixApplication.Instance.DbixUI.BackButtonHandler.RemoveBackButtonAction(Close);
        }

        private void Close()
        {
            DbixApplication.Instance.AudioManager.PlayGenericClickSound(false);
            // Deactivating first runs OnDisable, which removes the back action and hides the
            // backdrop, before exit listeners run.
            gameObject.SetActive(false); 
            OnExitEvent?.Invoke();
        }
    }
}
