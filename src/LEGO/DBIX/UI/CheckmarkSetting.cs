using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class CheckmarkSetting : UserSettings
    {
        public CheckmarkSetting()
        {
            // Key under which this flag is stored; changing it brings the checkmark shake hint back.
            this.featurePath = "DBIX_Checkmark";
        }
    }
}
