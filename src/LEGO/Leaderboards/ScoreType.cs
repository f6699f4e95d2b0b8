/*
 * Leaderboard scope: regional, global, or among friends.
 */
namespace LEGO.Leaderboards
{
	public enum ScoreType
	{
		Regional,
		Global,
		Friends
	}
}
