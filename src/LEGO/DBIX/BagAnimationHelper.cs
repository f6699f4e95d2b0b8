/*
 * Plays the bag-appear sound through the application's shared audio manager when this component's
 * public method is called.
 */
using UnityEngine;
using LEGO.DBILib;
using LEGO.DBIX;

namespace LEGO.DBIX
{
    public class BagAnimationHelper : MonoBehaviour
    {
        public void PlayBagShakeSound()
        {
            DbixApplication.Instance.AudioManager.PlayBagAppearSound();
        }
    }
}
