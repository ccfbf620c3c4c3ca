/*
 * Wraps Unity's Social API to authenticate the local user, load leaderboard scores with the
 * scoring users' profiles, and report scores. Each asynchronous platform callback only sets a flag
 * or local variable, and a coroutine on a lazily created persistent singleton polls it about once
 * a frame before calling the caller's success or failure delegate. Score reads and posts call
 * onFailure at once unless the local user is already authenticated, so Initialize has to succeed
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using Parse;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GameCenterUtility : MonoBehaviour
{
	public class GameCenterScoreData
	{
		public int score;

		public int rank;

		public string userName;

		public string ID;

		public bool isFriend;

		/// <summary>
		/// userName starts as the user ID. HandleWaitOnLeaderboardScores swaps in the display name
		/// and sets isFriend once profiles load. The score value is cast to int.
		/// </summary>
		public GameCenterScoreData(IScore score)
		{
			this.score = (int)score.value;
			rank = score.rank;
			userName = score.userID;
			ID = score.userID;
		}

		public override string ToString()
		{
			return "(" + rank + ") " + score + ": " + userName + " (" + ID + ")";
		}
	}

	public delegate void GameCenterDelegate();

	public delegate void GameCenterLeaderboardDelegate(ILeaderboard leaderboard);

	public delegate void GameCenterDataDelegate(List<GameCenterScoreData> data);

	private static GameCenterUtility _instance;

	/// <summary>
	/// Reuses a component already in the scene, else builds a new GameObject to host one, so the
	/// coroutines below always have a live MonoBehaviour to run on.
	/// </summary>
	public static GameCenterUtility Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = Object.FindObjectOfType<GameCenterUtility>();
			}
			if (_instance == null)
			{
				GameObject gameObject = new GameObject("GameCenter Utility");
				_instance = gameObject.AddComponent<GameCenterUtility>();
			}
			return _instance;
		}
	}

	public static bool IsInitialized
	{
		get
		{
			return Social.localUser.authenticated;
		}
	}

	/// <summary>
	/// Returns "None" when no user is authenticated, so it is safe to put in log lines before
	/// login.
	/// </summary>
	public static string CurrentUserID
	{
		get
		{
			if (IsInitialized)
			{
				return Social.localUser.userName;
			}
			return "None";
		}
	}

	private bool Authenticating { get; set; }

	private bool AuthenticationResult { get; set; }

	private void OnEnable()
	{
		// Clearing the cache makes the next Instance access look the object up again;
		// DontDestroyOnLoad keeps pending coroutines alive across scene changes.
		_instance = null;
		Object.DontDestroyOnLoad(base.gameObject);
	}

	public static void Initialize(GameCenterDelegate onSuccess, GameCenterDelegate onFailure)
	{
		// When already authenticated, onSuccess runs synchronously on the caller's stack instead
		// of a later frame.
		if (!IsInitialized)
		{
			Instance.WaitOnAuthentication(onSuccess, onFailure);
		}
		else
		{
			onSuccess();
		}
	}

	public void WaitOnAuthentication(GameCenterDelegate onSuccess, GameCenterDelegate onFailure)
	{
		StartCoroutine(HandleWaitOnAuthentication(onSuccess, onFailure));
	}

	private IEnumerator HandleWaitOnAuthentication(GameCenterDelegate onSuccess, GameCenterDelegate onFailure)
	{
		ApplicationUtil.Log("Initializing");
		// Set before Authenticate: if the callback fired synchronously and cleared the flag first,
		// setting it afterwards would make the loop below wait forever.
		Authenticating = true;
		Social.localUser.Authenticate(HandleAuthenticationSuccessful);
		ApplicationUtil.Log("Waiting on initialization");
		while (Authenticating)
		{
			yield return new WaitForSeconds(0f);
		}
		ApplicationUtil.Log("Initialization completed: " + AuthenticationResult);
		if (AuthenticationResult)
		{
			onSuccess();
		}
		else
		{
			onFailure();
		}
	}

	/// <summary>
	/// Also called when authentication fails, with success false; clearing Authenticating releases
	/// the wait loop in HandleWaitOnAuthentication.
	/// </summary>
	private void HandleAuthenticationSuccessful(bool success)
	{
		ApplicationUtil.Log("Authentication completed: " + success + " for user: " + CurrentUserID);
		AuthenticationResult = success;
		Authenticating = false;
	}

	public static ILeaderboard GetLeaderboard(string leaderboardID)
	{
		ILeaderboard leaderboard = Social.CreateLeaderboard();
		leaderboard.id = leaderboardID;
		return leaderboard;
	}

	public static void RetrieveGameCenterScores(string leaderboardID, int maxScores, int fromScore, TimeScope timeRange, UserScope userScope, GameCenterDataDelegate onSuccess, GameCenterDelegate onFailure)
	{
		if (!IsInitialized)
		{
			ApplicationUtil.LogError("GameCenter not initialized");
			onFailure();
			return;
		}
		ApplicationUtil.Log("Retrieving scores for: " + leaderboardID + " Count: " + maxScores + " From: " + fromScore + " Time range: " + timeRange.ToString() + " User scope: " + userScope);
		ILeaderboard leaderboard = GetLeaderboard(leaderboardID);
		// Range takes a start rank and a count, so fromScore 1 and maxScores 10 asks for ranks 1
		// to 10.
		leaderboard.range = new Range(fromScore, maxScores);
		leaderboard.timeScope = timeRange;
		leaderboard.userScope = userScope;
		Instance.WaitOnLeaderboardScores(leaderboard, onSuccess, onFailure);
	}

	public void WaitOnLeaderboardScores(ILeaderboard leaderboard, GameCenterDataDelegate onSuccess, GameCenterDelegate onFailure)
	{
		StartCoroutine(HandleWaitOnLeaderboardScores(leaderboard, onSuccess, onFailure));
	}

	private IEnumerator HandleWaitOnLeaderboardScores(ILeaderboard leaderboard, GameCenterDataDelegate onSuccess, GameCenterDelegate onFailure)
	{
		bool loaded = false;
		// loaded stays false unless the callback reports success, so a callback that never runs
		// before loading ends is treated as failure.
		leaderboard.LoadScores(result => { HandleGameCenterScoresRetrieved(result); loaded = result; });
		ApplicationUtil.Log("Loading scores...");
		while (leaderboard.loading)
		{
			yield return new WaitForSeconds(0f);
		}
		if (!loaded)
		{
			onFailure();
			yield break;
		}
		IScore[] scores = leaderboard.scores;
		// Parallel to scores so every scoring user's profile is requested in one LoadUsers call.
		string[] userIDs = new string[scores.Length];
		ApplicationUtil.Log("Retrieved scores: " + scores.Length);
		List<GameCenterScoreData> data = new List<GameCenterScoreData>();
		for (int i = 0; i < scores.Length; i++)
		{
			data.Add(new GameCenterScoreData(scores[i]));
			userIDs[i] = scores[i].userID;
		}
		bool loadingUsers = true;
		ApplicationUtil.Log("Loading users for scores...");
		Social.LoadUsers(userIDs, delegate(IUserProfile[] users)
		{
			ApplicationUtil.Log("Retrieved users: " + users.Length);
			for (int j = 0; j < users.Length; j++)
			{
				string userName = users[j].userName;
				string id = users[j].id;
				// Only the first entry with a matching ID gets the profile data because of the
				// break; later duplicates keep the raw ID as their name.
				for (int k = 0; k < data.Count; k++)
				{
					if (data[k].ID == id)
					{
						data[k].userName = userName;
						data[k].isFriend = users[j].isFriend;
						break;
					}
				}
			}
			loadingUsers = false;
		});
		while (loadingUsers)
		{
			yield return new WaitForSeconds(0f);
		}
		ApplicationUtil.Log("Load completed");
		// The list keeps the leaderboard's order, and entries with no returned profile keep their
		// ID as userName.
		onSuccess(data);
	}

	private static void HandleGameCenterScoresRetrieved(bool success)
	{
		ApplicationUtil.Log("Scores retrieved: " + success);
	}

	public static void PostPlayerScore(string leaderboardID, int score, GameCenterDelegate onSuccess, GameCenterDelegate onFailure)
	{
		if (!IsInitialized)
		{
			ApplicationUtil.LogError("GameCenter not initialized");
			onFailure();
		}
		else
		{
			// The outcome is known only inside the ReportScore callback, so both delegates fire
			// from there.
			Social.ReportScore(score, leaderboardID, delegate(bool success)
			{
				ApplicationUtil.Log("Score reported to leaderboard: " + leaderboardID + ": " + success);
				if (success)
				{
					onSuccess();
				}
				else
				{
					onFailure();
				}
			});
		}
	}
}
