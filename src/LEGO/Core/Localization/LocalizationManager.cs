using System.Globalization;

namespace LEGO.Core.Localization
{
    /// <summary>
    /// The platform's localization: the region the app runs in.
    /// </summary>
    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        /// <summary>
        /// Read from the device's region; the platform may set another.
        /// </summary>
        public bool IsChina { get; set; } = RegionInfo.CurrentRegion.TwoLetterISORegionName == "CN";
    }
}
