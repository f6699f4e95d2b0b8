/*
 * Promise-based leaderboard operations by score type: a ranked range, the caller's best score,
 * nearby scores, and score submission.
 */
using System;
using System.Collections.Generic;
using LEGO.Leaderboards.Models;
using RSG;

namespace LEGO.Leaderboards
{
	public interface ILeaderboardService
	{
		/// <summary>
		/// from defaults to 1 and count to 10, so a call with no extra arguments asks for ten
		/// entries starting at position 1.
		/// </summary>
		IPromise<IEnumerable<Score>> GetRange( ScoreType scoreType, int from = 1, int count = 10 );

		IPromise<Score> SubmitScore( int score, ScoreType scoreType );

		IPromise<Score> GetMyHighscore( ScoreType scoreType );

		IPromise<IEnumerable<Score>> GetCloseRange( Guid userId, ScoreType scoreType );

		IPromise<IEnumerable<Score>> GetCloseRange( ScoreType scoreType );
	}
}
