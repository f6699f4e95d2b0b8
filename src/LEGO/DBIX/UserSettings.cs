/*
 * Holds a serializable feature flag and path. The virtual accessors read and write the public flag
 * field, which callers can also set directly.
 */
namespace LEGO.DBIX
{
    [System.Serializable]
    public class UserSettings
    {
        public bool featureOn;
        public string featurePath;

        public virtual void SetFeatureOn(bool featureOn)
        {
            this.featureOn = featureOn;
        }

        public virtual bool IsFeatureOn()
        {
            return featureOn;
        }
    }
}
