using LEGO.Core.RewardsService.Models;
using RSG;

namespace LEGO.Core.RewardsService
{
    /// <summary>
    /// Reads the current user's rewards and the reward templates for a locale.
    /// </summary>
    public interface IUserRewardsService
    {
        /// <summary>
		/// Retrieves all active rewards for the current user.
		/// </summary>
        /// <returns>The rewards.</returns>
        /// <param name="locale">Language code and optionally region for the current locale, i.e: en-US or de-DE.</param>
        IPromise<RewardsResponse> GetRewards( string locale, string timeStamp = "" );

        /// <summary>
		/// Gets all the reward templates for the specified locale.
		/// </summary>
		/// <returns>The reward templates.</returns>
		/// <param name="locale">Language code and optionally region for the current locale, i.e: en-US or de-DE.</param>
		IPromise<RewardsTemplateResponse> GetRewardTemplates( string locale );
    }
}
