using LEGO.Base;
using System.Collections;
using TMPro;
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class DBIXPopupGUI : PopupGUIBase
    {
        /// <summary>
        /// a reference to a scriptable object that holds a reference to the currently active
        /// PopupGUI script.
        /// </summary>
        [SerializeField] private PopupGUILink popupGUILink;

        protected override void Awake()
        {
            base.Awake();
            
            // Only the first popup to awake claims the link; later instances leave it unchanged.
            if (popupGUILink.popupGUI == null)
            {
                popupGUILink.popupGUI = this;
            }
        }
        
        public override void LocalizePanels(string rootLanguagePath)
        {
            foreach (GameObject panel in AllPopupPanels)
            {
                // Fetch localization for elements with names that begin with Text or end with Button.
                foreach (Transform child in panel.transform)
                {
                    string childName = child.gameObject.name;
                    // Only direct children of each panel are checked. The key is rootLanguagePath
                    // + panel name + "/" + child name, so renaming a panel or child changes its
                    // key.
                    if (childName.StartsWith("Text") || childName.EndsWith("Button"))
                    {
                        // Uses the first TextMeshProUGUI found on the child or below it, so a
                        // button's label is reached through its child text.
                        TextMeshProUGUI textMesh = child.GetComponentInChildren<TextMeshProUGUI>();
                        if (textMesh != null)
                        {
                            textMesh.text = DbixApplication.Instance.LocalizationManger.GetLocalizedString(rootLanguagePath + panel.name + "/" + childName);
                        }
                    }
                }
            }
        }
        
        protected override IEnumerator SlidePanel(bool slideIn)
        {
            // Blocks input for the whole slide, and is cleared only when the base slide finishes;
            // if the coroutine is stopped midway, input stays locked.
            InputLocked = true;
            yield return StartCoroutine(base.SlidePanel(slideIn));
            InputLocked = false;
        }
    }
}
