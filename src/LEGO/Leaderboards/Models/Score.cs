namespace LEGO.Leaderboards.Models
{
	/// <summary>
	/// One leaderboard entry.
	/// </summary>
	public class Score
	{
	}
}
