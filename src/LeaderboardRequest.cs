using System.Collections.Generic;
using Parse;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Callers poll IsCompleted. Leaderboard stays null until then, and after a failure it holds an
/// empty leaderboard rather than null.
/// </summary>
public class LeaderboardRequest
{
	public bool IsCompleted { get; private set; }

	public SocialNetworkUtil.Leaderboard Leaderboard { get; private set; }

	public LeaderboardRequest(string leaderboardID, int maxScores, int fromScore, TimeScope timeRange, UserScope userScope, string[] userFilter = null)
	{
		IsCompleted = false;
		// The callbacks may run before the constructor returns.
		SocialScoreUtility.RetrieveSocialScoreScores(leaderboardID, maxScores, fromScore, timeRange, userScope, OnLeaderboardRetrieved, OnLeaderboardRetrievalFailed, userFilter);
	}

	private void OnLeaderboardRetrieved(List<SocialScoreUtility.SocialScoreScoreData> data)
	{
		IsCompleted = true;
		Leaderboard = ScoreUtility.NativeScoresToLeaderboard(data);
	}

	private void OnLeaderboardRetrievalFailed()
	{
		IsCompleted = true;
		Leaderboard = new SocialNetworkUtil.Leaderboard();
	}
}
