/*
 * UserSettings entry whose only change is the feature path "DBIX_Ghost".
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class GhostSetting : UserSettings
    {
        public GhostSetting()
        {
            this.featurePath = "DBIX_Ghost";
        }
    }
}
