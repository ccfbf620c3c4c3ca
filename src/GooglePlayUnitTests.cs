/*
 * Runs a chained check at Start. It initializes GameCenterUtility, posts a score of 1000, then
 * fetches global all-time scores and logs each entry on its own indexed line. Each step starts
 * only from the previous success callback, so any failure logs a message and ends the chain.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;

public class GooglePlayUnitTests : MonoBehaviour {
	private void Start () {
		GameCenterUtility.Initialize(OnInitializeSuccess, OnInitializeFailure);
	}

	private void OnLeaderboardFetch(List<GameCenterUtility.GameCenterScoreData> data) {
		Debug.Log("Fetched leaderboards:");
		for(int i = 0; i < data.Count; i++) {
			Debug.Log(i + ") " + data[i].ToString());
		}
	}

	private void OnLeaderboardFailed() {
		Debug.Log("Failed to fetch leaderboard");
	}

	private void OnScoreSuccess() {
		Debug.Log("Score post success");
		GameCenterUtility.RetrieveGameCenterScores("YOUR_LEADERBOARD_ID", 10, 10, TimeScope.AllTime,
			UserScope.Global, OnLeaderboardFetch, OnLeaderboardFailed);
	}

	private void OnScoreFailure() {
		Debug.Log("Score post failure");
	}

	private void OnInitializeSuccess() {
		Debug.Log("Init success");
		GameCenterUtility.PostPlayerScore("YOUR_LEADERBOARD_ID", 1000, OnScoreSuccess, OnScoreFailure);
	}
	
	private void OnInitializeFailure() {
		Debug.Log("Init failure");
	}
}
