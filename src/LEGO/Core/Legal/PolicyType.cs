/*
 * Enumerates policy kinds, including two fonts; the trailing Count equals 5.
 */
using RSG;

namespace LEGO.Core.Legal
{
    public enum PolicyType
    {
        TermsOfUse,
        Cookie,
        Privacy,
        NotoFont,
        LatoFont,
        Count,
    }
}
