/*
 * A UserSettings subclass whose constructor only sets its featurePath.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EOPSetting : UserSettings
    {
        public EOPSetting()
        {
            this.featurePath = "DBIX_EOP";
        }
    }
}
