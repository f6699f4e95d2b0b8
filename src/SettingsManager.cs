/*
 * Drives a settings screen made of a main panel, an adult panel and a delete confirmation panel.
 * Each enable shows only the main panel and subscribes to the delete-progress message, so a
 * broadcast of that message opens the confirmation while this component is enabled. The adult
 * panel opens only through the parental gate callback, and confirming wipes all saved PlayerPrefs.
 */
using LEGO.AR.DeviceManagement;
using LEGO.AR.Hub;
using LEGO.AR.UX;
using LEGO.Core;
using LEGO.Core.Localization;
using LEGO.Core.UI;
using SpaceApp;
using SpaceApp.Utils;
using UnityEngine;

public class SettingsManager : MonoBehaviour
{
    [SerializeField] GameObject mainSettingsPanel;
    [SerializeField] GameObject adultPanel;
    [SerializeField] GameObject confirmPanel;
    [SerializeField] GameObject resetProgressButton;

    // Use this for initialization
    void Start()
    {
        // The reset button is hidden once, at Start, and nothing here shows it again.
        if (LocalizationManager.Instance.IsChina) {
            resetProgressButton.SetActive(false);
        }
    }

    void OnEnable()
    {
        // Resetting the panels on every enable means reopening settings always starts from the
        // main panel.
        mainSettingsPanel.SetActive(true);
        adultPanel.SetActive(false);
        confirmPanel.SetActive(false);
        // Paired with the removal in OnDisable, so the handler is attached only while enabled.
        Messenger.AddListener("msgDeleteProgressReq", OpenConfirm);
    }

    void OnDisable()
    {
        Messenger.RemoveListener("msgDeleteProgressReq", OpenConfirm);
    }

    public void OnAdultsPressed()
    {
        Singleton<AudioManager>.Instance.PlayButtonClick();
        LegoRoot.Instance.integrationHubUIService.ShowParentalGate(OnMathProblemAnswered);
    }

    public void OnMathProblemAnswered(Result result)
    {
        // Only the IsParent answer opens the adult panel; any other answer leaves the screen as it was.
        if (result == Result.IsParent)
        {
            adultPanel.SetActive(true);
        }
    }

    public void OnDeleteMissionsRequest()
    {
        // The request goes out as a message rather than a direct call, and this component answers
        // it through OpenConfirm.
        Messenger.Broadcast("msgDeleteProgressReq");
    }

    public void ConfirmDelete()
    {
        // This removes every PlayerPrefs key, not only mission progress.
        PlayerPrefs.DeleteAll();
        CloseConfirm();
    }

    /// <summary>
    /// Answers the delete-progress request: the deletion waits for confirmation.
    /// </summary>
    void OpenConfirm()
    {
        confirmPanel.SetActive(true);
    }

    public void CloseConfirm()
    {
        confirmPanel.SetActive(false);
    }

    public void OpenLegalTexts()
    {
        LegoRoot.Instance.integrationHubUIService.OpenPolicyPanel();
    }
}
