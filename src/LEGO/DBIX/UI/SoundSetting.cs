/*
 * Sound preference whose constructor sets the inherited featurePath to the static FeaturePath key.
 */
namespace LEGO.DBIX.UI
{
    public class SoundSetting : UserSettings
    {
        public static string FeaturePath = "DBIX_Sound";

        public SoundSetting()
        {
            featurePath = FeaturePath;
        }
    }
}
