/*
 * Runs a chained check at Start. It initializes SocialScoreUtility, posts a score of 10 to the
 * inspector-set leaderboardID, then retrieves global all-time scores. The results are logged as
 * one message with one "index ) entry" line per score, and then the platform leaderboard UI opens.
 * A failure at any step logs an error and ends the chain, because each step starts only from the
 * previous success callback.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;
using System.Text;

public class SocialScoringTests : MonoBehaviour {
	public string leaderboardID;

	private void Start () {
		SocialScoreUtility.Initialize(OnInitializationSucceeded, OnInitializationFailed);
	}

	private void OnInitializationSucceeded() {
		Debug.Log("Initialization succeeded");
		SocialScoreUtility.PostPlayerScore(leaderboardID, 10, OnPostScoreSuccess, OnPostScoreFailure);
	}

	private void OnInitializationFailed() {
		Debug.LogError("Initialization failed");
	}

	private void OnPostScoreSuccess() {
		Debug.Log("Post score succeeded");
		SocialScoreUtility.RetrieveSocialScoreScores(
			leaderboardID, 10, 1, TimeScope.AllTime, UserScope.Global, OnScoresRetrieved, OnScoreRetrievalFailed, null);
	}

	private void OnPostScoreFailure() {
		Debug.LogError("Post score failed");
	}

	private void OnScoresRetrieved(List<SocialScoreUtility.SocialScoreScoreData> data) {
		Debug.Log("Scores retrieved successfully");
		StringBuilder builder = new StringBuilder();
		for(int i = 0; i < data.Count; i++) {
			builder.Append(i);
			builder.Append(" ) ");
			builder.Append(data[i].ToString());
			builder.Append('\n');
		}
		Debug.Log(builder.ToString());

		Social.ShowLeaderboardUI();
	}

	private void OnScoreRetrievalFailed() {
		Debug.LogError("Retrieve score failed");
	}
}
