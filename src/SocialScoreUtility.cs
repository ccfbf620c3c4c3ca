/*
 * Puts a static API over GameCenterUtility for authentication, score posting and score reads, and
 * turns its results into SocialScoreScoreData rows. A lazily created, persistent component runs
 * the coroutines and holds the pending read's callbacks, so static methods reach that state
 * through Instance. Authentication starts the platform login, then a coroutine polls a flag until
 * a handler records the result and the matching delegate runs. Posting and reading call their
 * failure delegate at once when not initialized, so Initialize must succeed first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

public class SocialScoreUtility : MonoBehaviour {
	
	public delegate void SocialScoreDelegate();
	public delegate void SocialScoreDataDelegate ( List < SocialScoreScoreData > data );
	public delegate void SocialScoreLeaderboardDelegate ( ILeaderboard leaderboard );
	
	private static SocialScoreUtility _instance;
	/// <summary>
	/// These are single slots, so a second RetrieveSocialScoreScores made before the first answers
	/// overwrites them. Both results then go to the later caller's delegates.
	/// </summary>
	private SocialScoreDataDelegate _gpScoreSuccess;
	private SocialScoreDelegate _gpScoreFailure;

	public static SocialScoreUtility Instance {
		get {
			if ( _instance == null ) {
				_instance = FindObjectOfType<SocialScoreUtility>();
			}
			
			if ( _instance == null ) {
				GameObject go = new GameObject ( "SocialScore Utility" );
				_instance = go.AddComponent<SocialScoreUtility>();
			}
			
			return _instance;
		}
	}
	/// <summary>
	/// Same pattern as ScoreUtility: drop the cached reference and keep this object across scene
	/// loads.
	/// </summary>
	void OnEnable() {
		_instance = null;
		DontDestroyOnLoad ( this.gameObject );
	}
	
#region Initialization
	
	public static bool IsInitialized {
		get {
			return GameCenterUtility.IsInitialized;
		}
	}

	/// <summary>
	/// Returns the literal "None" before initialization. ScoreUtility passes this value as its user
	/// filter.
	/// </summary>
	public static string CurrentUserID {
		get {
			if ( IsInitialized ) {
				return GameCenterUtility.CurrentUserID;
			} else {
				return "None";
			}			
		}
	}
	
	
	/// <summary>
	/// When already initialized, onSuccess runs synchronously and no coroutine starts.
	/// </summary>
	public static void Initialize( SocialScoreDelegate onSuccess, SocialScoreDelegate onFailure ) {
		if ( ! IsInitialized ) {
			Instance.WaitOnAuthentication ( onSuccess, onFailure );
		} else {
			onSuccess();
		}
	}
	
	private bool Authenticating { get; set; }
	private bool AuthenticationResult { get; set; }
	
	public void WaitOnAuthentication( SocialScoreDelegate onSuccess, SocialScoreDelegate onFailure ) {
		StartCoroutine ( HandleWaitOnAuthentication( onSuccess, onFailure ) );
	}
	
	/// <summary>
	/// Authenticating is set before GameCenterUtility.Initialize is called, so a handler that fires
	/// synchronously still ends the loop.
	/// </summary>
	private IEnumerator HandleWaitOnAuthentication( SocialScoreDelegate onSuccess, SocialScoreDelegate onFailure ) {
		ApplicationUtil.Log ( "Initializing" );
		
		Authenticating = true;
		
		GameCenterUtility.Initialize ( HandleAuthenticationSuccessful, HandleAuthenticationFailed );
		
		ApplicationUtil.Log ( "Waiting on initialization" );
		// Each yield resumes on a later frame, and the flag is checked again until one of the
		// handlers clears it.
		while ( Authenticating ) {
			yield return new WaitForSeconds ( 0.0f );
		}
		
		ApplicationUtil.Log ( "Initialization completed: " + AuthenticationResult + " User ID: " + CurrentUserID );
		
		if ( AuthenticationResult ) {
			onSuccess ();
		} else {
			onFailure ();
		}
	}
	
	private void HandleAuthenticationFailed() {
		AuthenticationResult = false;
		Authenticating = false;
	}
	
	private void HandleAuthenticationSuccessful() {
		AuthenticationResult = true;
		Authenticating = false;
	}
	
	private void HandleAuthenticationSuccessful( bool success ) {
		ApplicationUtil.Log ( "Authentication completed: " + success + " for user: " + CurrentUserID );
		AuthenticationResult = success;
		Authenticating = false;
	}
	
	private static ILeaderboard GetLeaderboard() {
		return Social.CreateLeaderboard ();
	}
	
#endregion
	
#region Retrieval
	
	public class SocialScoreScoreData {
		public int score;
		public int rank;
		public string userName;
		public string ID;
		public bool isFriend;
		
		public SocialScoreScoreData() {
			
		}
		
		/// <summary>
		/// The user ID fills both ID and userName until a loaded profile replaces the name.
		/// IScore.value is a long, so the cast keeps only its int range.
		/// </summary>
		public SocialScoreScoreData( IScore score ) {
			this.score = (int) score.value;
			this.rank = score.rank;
			this.userName = score.userID;
			this.ID = score.userID;
		}
		
		/// <summary>
		/// For example, rank 3, score 120, user u1 gives "(3) 120: u1 (u1)".
		/// </summary>
		public override string ToString ()
		{
			return "(" + rank + ") " + score + ": " + userName + " (" + ID + ")";
		}
		
	}
	
	/// <summary>
	/// The delegates are stored on the instance because GameCenterUtility reports back through the
	/// static handlers below.
	/// </summary>
	public static void RetrieveSocialScoreScores ( string leaderboardID, int maxScores, int fromScore, TimeScope timeRange, UserScope userScope, SocialScoreDataDelegate onSuccess, SocialScoreDelegate onFailure, string[] userFilter = null ) {
		if ( !IsInitialized ) {
			ApplicationUtil.LogError ( "SocialScore not initialized" );
			onFailure ();
			return;
		}
		
		Instance._gpScoreSuccess = onSuccess;
		Instance._gpScoreFailure = onFailure;
		
		GameCenterUtility.RetrieveGameCenterScores ( leaderboardID, maxScores, fromScore, timeRange, userScope, OnGPLeaderboardSuccess, OnGPLeaderboardFailure );
	}
	
	public void WaitOnLeaderboardScores( ILeaderboard leaderboard, SocialScoreDataDelegate onSuccess, SocialScoreDelegate onFailure ) {
		StartCoroutine ( HandleWaitOnLeaderboardScores( leaderboard, onSuccess, onFailure ) );
	}
	
	private bool IsLoadingScores { get; set; }
	private bool ScoresLoaded { get; set; }
	
	/// <summary>
	/// Works in two waits: first LoadScores until its handler clears IsLoadingScores, then
	/// Social.LoadUsers until the local flag clears. If the scores fail to load, onFailure runs and
	/// the user step never starts.
	/// </summary>
	private IEnumerator HandleWaitOnLeaderboardScores( ILeaderboard leaderboard, SocialScoreDataDelegate onSuccess, SocialScoreDelegate onFailure ) {
		ApplicationUtil.Log ( "Loading scores..." );
		
		IsLoadingScores = true;
		
		leaderboard.LoadScores ( HandleSocialScoreScoresRetrieved );
		
		while ( IsLoadingScores ) {
			ApplicationUtil.Log ( IsLoadingScores );
			yield return new WaitForSeconds ( 0.0f );
		}
		
		ApplicationUtil.Log ( "Finished loading scores");
		if ( !ScoresLoaded ) {
			onFailure ();
			yield break;
		}
		
		IScore[] scores = leaderboard.scores;
		string[] userIDs = new string [ scores.Length ];
		
		ApplicationUtil.Log ( "Retrieved scores: " + scores.Length );
		List < SocialScoreScoreData > data = new List<SocialScoreScoreData> ();
		
		for ( int i = 0; i < scores.Length; i++ ) {
			data.Add ( new SocialScoreScoreData ( scores[i] ) );
			
			userIDs[i] = scores[i].userID;
		}
		
		bool loadingUsers = true;
		
		ApplicationUtil.Log ( "Loading users for scores..." );
		// Each profile fills name and friend status into the first row with the same ID. Rows
		// without a matching profile keep the user ID as their name.
		Social.LoadUsers ( userIDs, delegate ( IUserProfile[] users ) {
			ApplicationUtil.Log ( "Retrieved users: " + users.Length );
			
			for ( int i = 0; i < users.Length; i++ ) {
				string userName = users[i].userName;
				string userID = users[i].id;
				
				for ( int d = 0; d < data.Count; d++ ) {
					if ( data[d].ID == userID ) {
						data[d].userName = userName;
						data[d].isFriend = users[i].isFriend;
						
						break;
					}
				}
			}
			
			loadingUsers = false;
		});
		
		ApplicationUtil.Log ( "Waiting on users...");
		while ( loadingUsers ) {
			yield return new WaitForSeconds ( 0.0f );
		}
		
		ApplicationUtil.Log ( "Load completed");
		
		onSuccess ( data );
	}
	
	/// <summary>
	/// Records the outcome before it clears the loading flag, so the coroutine reads a settled
	/// ScoresLoaded.
	/// </summary>
	private void HandleSocialScoreScoresRetrieved( bool success ) {
		ApplicationUtil.Log ( "Scores retrieved: " + success );
		ScoresLoaded = success;
		IsLoadingScores = false;
	}
	
	
	/// <summary>
	/// The delegates are passed as Invoke method groups, so GameCenterUtility calls these exact
	/// delegates.
	/// </summary>
	public static void PostPlayerScore ( string leaderboardID, int score, SocialScoreDelegate onSuccess, SocialScoreDelegate onFailure ) {
		if ( ! IsInitialized ) {
			ApplicationUtil.LogError ( "SocialScore not initialized" );
			onFailure ();
			return;
		}
		
		ApplicationUtil.Log ( "Attempting to post played score: " + leaderboardID + " " + score );
		
		GameCenterUtility.PostPlayerScore ( leaderboardID, score, onSuccess.Invoke, onFailure.Invoke );
	}
	
	public static void Logout() {
		ApplicationUtil.LogWarning ( "No logout functionality available for platform" );
	}
	
	
	/// <summary>
	/// Copies each GameCenter row field by field into a new list in the same order, then hands the
	/// list to the stored success delegate, if there is one.
	/// </summary>
	private static void OnGPLeaderboardSuccess ( List < GameCenterUtility.GameCenterScoreData > data ) {
		List< SocialScoreScoreData > pendingLeaderboardItems = new List<SocialScoreScoreData> ();
		
		for ( int i = 0; i < data.Count; i++ ) {
			SocialScoreScoreData pendingData = new SocialScoreScoreData ();

			pendingData.ID = data[i].ID;
			pendingData.rank = data[i].rank;
			pendingData.userName = data[i].userName;
			pendingData.isFriend = data[i].isFriend;
			pendingData.score = data[i].score;
			
			pendingLeaderboardItems.Add ( pendingData );
		}
		
		if ( Instance._gpScoreSuccess != null ) {
			Instance._gpScoreSuccess ( pendingLeaderboardItems );
		}
	}
	
	/// <summary>
	/// When no failure delegate is stored, the failure is silently dropped.
	/// </summary>
	private static void OnGPLeaderboardFailure() {
		if ( Instance._gpScoreFailure != null ) {
			Instance._gpScoreFailure ();
		}
	}
	
#endregion
}
