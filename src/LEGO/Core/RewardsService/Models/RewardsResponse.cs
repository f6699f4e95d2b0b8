namespace LEGO.Core.RewardsService.Models
{
    /// <summary>
    /// The current user's active rewards.
    /// </summary>
    public class RewardsResponse
    {
    }
}
