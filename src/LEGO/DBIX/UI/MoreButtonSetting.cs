/*
 * UserSettings entry whose only change is the feature path "DBIX_MoreButtonPressed".
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class MoreButtonSetting : UserSettings
    {
        public MoreButtonSetting()
        {
            this.featurePath = "DBIX_MoreButtonPressed";
        }
    }
}
