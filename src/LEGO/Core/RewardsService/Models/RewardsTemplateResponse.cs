namespace LEGO.Core.RewardsService.Models
{
    /// <summary>
    /// The reward templates of a locale.
    /// </summary>
    public class RewardsTemplateResponse
    {
    }
}
