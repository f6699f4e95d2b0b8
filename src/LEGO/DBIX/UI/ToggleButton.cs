/*
 * A Button that flips an on/off state on each click. It plays an Animator trigger for the new
 * state and, once a UserSettings object is attached, saves that state through
 * PlayerPrefsSerializer. SetUserSetting sets the starting state from saved data or defaultOn.
 * OnEnable replays the current state, so enabling the button also writes the setting again.
 */
using LEGO.Base;
using LEGO.DBIX.Model;
using LEGO.DBIX.Strategy;
using LEGO.STAR;
using LEGO.STAR.Model;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class ToggleButton : Button
    {

        [SerializeField]
        public bool defaultOn = false;

        private UserSettings userSetting;

        private int buttonOnID = Animator.StringToHash("ButtonOn");
        private int buttonOffID  = Animator.StringToHash("ButtonOff");

        private Animator myAnimator;
        private bool on;

        protected override void Awake() {
            myAnimator = GetComponent<Animator>();
            onClick.AddListener(() => PressButton());
        }

        private void PressButton() {
            on = !on;
            SwitchImage(on);
        }

        private void SwitchImage(bool on) {
            if (myAnimator == null) {
                myAnimator = GetComponent<Animator>();
            }
            if (on) {
                // Triggers are only set when the object is active and its Animator exists and is
                // enabled.
                if (gameObject.activeInHierarchy && myAnimator != null && myAnimator.enabled) {
                    myAnimator.SetTrigger(buttonOnID);
                }
            } else {
                if (gameObject.activeInHierarchy && myAnimator != null && myAnimator.enabled) {
                    myAnimator.SetTrigger(buttonOffID);
                }
            }

            // save user setting
            if (userSetting != null) {
                userSetting.SetFeatureOn(on);
                PlayerPrefsSerializer.Save(userSetting.featurePath, userSetting);
            }
        }

        protected override void OnEnable() {
            base.OnEnable();
            SwitchImage(on);
        }

        public void SetUserSetting(UserSettings userSetting) {
            this.userSetting = userSetting;
            UserSettings settingFromFile = PlayerPrefsSerializer.Load<UserSettings>(userSetting.featurePath);
            if (settingFromFile == null) {
                // Stores the inverse so that PressButton flips it back, and the animation and save
                // run through the same path as a click.
                on = !defaultOn;
                PressButton();
                return;
            }
            // This reassigns the parameter, not the field. The field keeps the caller's object,
            // and the loaded copy only supplies the starting state.
            userSetting = settingFromFile;

            on = !userSetting.IsFeatureOn();
            PressButton();
        }

        public bool IsOn() {
            return on;
        }
    }

    /// <summary>
    /// Asset that holds a reference to a camera, creatable from the DATA menu.
    /// </summary>
    [CreateAssetMenu(menuName = "DATA/Step Camera")]
    public class StepCameraSO : ScriptableObject 
    {
        [SerializeField]
        public Camera stepCamera;

    }
}
