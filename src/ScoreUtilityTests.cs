/*
 * Runs a chained check at Start. It fetches the friends scores, logs them, then fetches the native
 * scores, logs them and opens the platform leaderboard UI. Each step starts only from the previous
 * step's success callback, so an error is logged and ends the chain.
 */
using UnityEngine;

public class ScoreUtilityTests : MonoBehaviour {
	private void Start () {
		TestFriendScores();
	}

	private void TestFriendScores() {
		SocialNetworkUtil.GetFriendsScores(OnFriendLeaderboardRetrieved, OnFriendLeaderboardError);
	}

	private void OnFriendLeaderboardRetrieved(SocialNetworkUtil.Leaderboard leaderboard) {
		Debug.LogError("Got friend leaderboard:");
		Debug.Log(leaderboard.ToString());

		TestNativeScores();
	}

	private void OnFriendLeaderboardError(string error) {
		Debug.LogError("Could not get friend leaderboard: " + error);
	}

	private void TestNativeScores() {
		SocialNetworkUtil.GetNativeScores(OnNativeLeaderboardRetrieved, OnNativeLeaderboardError);
	}

	private void OnNativeLeaderboardRetrieved(SocialNetworkUtil.Leaderboard leaderboard) {
		Debug.LogError("Got native leaderboard:");
		Debug.Log(leaderboard.ToString());

		Social.ShowLeaderboardUI();
	}

	private void OnNativeLeaderboardError(string error) {
		Debug.LogError("Could not get native leaderboard: " + error);
	}

}
