/*
 * Fetches a leaderboard for the chosen network and hands it to the caller's completion or error
 * callback. Each network path is a chain of asynchronous callbacks: log in, post the current
 * user's saved total, read scores, then convert them to SocialNetworkUtil.Leaderboard items.
 * Static fields hold the caller's callbacks and an in-progress flag for each path, so a second
 * request on a busy path gets its error callback at once. The native path gathers rows from up to
 * three successive reads in one shared static list before it builds a single leaderboard. Score
 * caches are static fields that callers can clear.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

public class ScoreUtility : MonoBehaviour {
	/// <summary>
	/// Leaderboard id used for the native score post and for every native read.
	/// </summary>
	private const string LEADERBOARD_ID = "YOUR_LEADERBOARD_ID";

	private static ScoreUtility _instance;
	/// <summary>
	/// Holds the rows of one native request: the user's row, then the top rows, then the range
	/// rows. It is cleared when a new native request starts and read once, after the last read
	/// succeeds.
	/// </summary>
	private static List<SocialScoreUtility.SocialScoreScoreData> pendingLeaderboardData = new List<SocialScoreUtility.SocialScoreScoreData>();
	/// <summary>
	/// Resolved lazily: first any component already in the scene, otherwise a new GameObject with
	/// the component added, so the getter returns a component even when none was placed in a scene.
	/// </summary>
	public static ScoreUtility Instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<ScoreUtility>();
			}
			
			if (_instance == null) {
				GameObject go = new GameObject("Score Utility");
				_instance = go.AddComponent<ScoreUtility>();
			}
			
			return _instance;
		}
	}

	/// <summary>
	/// Clearing the cached reference makes the next Instance call search the scene again, and
	/// DontDestroyOnLoad keeps this object alive across scene loads.
	/// </summary>
	void OnEnable() {
		_instance = null;
		DontDestroyOnLoad(this.gameObject);
	}

	/// <summary>
	/// Native goes back through this switch with GetCurrentScoreNetwork, which returns Google_Play,
	/// so it ends in RequestNativeLeaderboards. Twitter only logs an error and calls neither
	/// callback.
	/// </summary>
	public static void GetLeaderboard( SocialNetwork network, SocialNetworkUtil.LeaderboardCallback onComplete, SocialNetworkUtil.ErrorCallback onError ) {
		switch ( network ) {
		case SocialNetwork.Facebook:
			RequestFacebookLeaderboards ( onComplete, onError );
			break;
		case SocialNetwork.Twitter:
			ApplicationUtil.LogError( "No leaderboards for Twitter" );
			break;
		case SocialNetwork.GameCenter:
		case SocialNetwork.Google_Play:
			RequestNativeLeaderboards ( onComplete, onError );
			break;
		case SocialNetwork.Native:
			GetLeaderboard ( GetCurrentScoreNetwork (), onComplete, onError );
			break;
		}
	}

	/// <summary>
	/// Fixed value; it decides where a Native request is routed.
	/// </summary>
	public static SocialNetwork GetCurrentScoreNetwork() {
		return SocialNetwork.Google_Play;
	}

#region Facebook Retrieval

	private static SocialNetworkUtil.LeaderboardCallback onFacebookRequestComplete;
	private static SocialNetworkUtil.ErrorCallback onFacebookRequestError;

	/// <summary>
	/// Set when a Facebook request starts and cleared only by CompleteFacebookRequest, on both the
	/// success and the error path.
	/// </summary>
	private static bool facebookRequestInProgress;
	
	/// <summary>
	/// A call made while a request is running gets onError at once and leaves the running request's
	/// stored callbacks untouched.
	/// </summary>
	private static void RequestFacebookLeaderboards( SocialNetworkUtil.LeaderboardCallback onComplete, SocialNetworkUtil.ErrorCallback onError ) {
		if( facebookRequestInProgress ) {
			onError( "Facebook request already in progress." );
			return;
		}
		
		if ( HasFacebookScoreCache () ) {
			GetCachedFacebookLeaderboard ();
		}
		
		facebookRequestInProgress = true;
		
		onFacebookRequestComplete = onComplete;
		onFacebookRequestError = onError;
		
		// The rest of the request continues in the login callbacks below, and each step starts the
		// next one.
		FacebookUtility.InitializeAndLogin ( OnFacebookLoginSuccessful, OnFacebookLoginFailed );
	}
	
	private static void OnFacebookLoginSuccessful() {
		// The same handler is passed for success and failure, so scores are read whether or not
		// the post worked.
		FacebookUtility.PostPlayerScore ( TorravioData.User.goldenMos.TotalSaved, OnFacebookScorePostSuccessOrFail, OnFacebookScorePostSuccessOrFail );
	}
	
	private static void OnFacebookScorePostSuccessOrFail() {
		FacebookUtility.RetrieveFacebookScores ( OnFacebookScoresRetrieveSuccess, OnFacebookScoreRetrieveFailed );
	}
	
	private static void OnFacebookLoginFailed() {
		OnFacebookRequestError ( "Could not login to Facebook" );
	}
	
	/// <summary>
	/// The raw list is cached before conversion, so later requests find HasFacebookScoreCache true.
	/// </summary>
	private static void OnFacebookScoresRetrieveSuccess( List < FacebookUtility.FacebookScoreData > data ) {
		CacheFacebookScores ( data ); 
		SocialNetworkUtil.Leaderboard leaderboard = FacebookScoresToLeaderboard ( data );
		
		// Reset the current request holders - control will be removed to another view
		
		SocialNetworkUtil.LeaderboardCallback onComplete = onFacebookRequestComplete;
		CompleteFacebookRequest ();
		
		if ( onComplete != null ) {
			onComplete.Invoke ( leaderboard );
		} else {
			ApplicationUtil.LogWarning( "Facebook onFacebookRequestComplete callback disposed!" );
		}
	}
	
	private static void OnFacebookScoreRetrieveFailed() {
		OnFacebookRequestError ( "Could not retrieve Facebook scores" );
	}
	
	/// <summary>
	/// Every Facebook failure handler ends here. It uses the same capture-then-complete order as
	/// the success path, so the flag is already clear when onError runs.
	/// </summary>
	private static void OnFacebookRequestError( string text ) {
		SocialNetworkUtil.ErrorCallback onError = onFacebookRequestError;
		CompleteFacebookRequest ();
		
		if ( onError != null ) {
			onError.Invoke ( text );
		} else {
			ApplicationUtil.Log ( "onFacebookRequestError callback missing! " + text );
		}
	}
	
	/// <summary>
	/// One LeaderboardItem is appended per score, in list order, with no sorting.
	/// </summary>
	private static SocialNetworkUtil.Leaderboard FacebookScoresToLeaderboard ( List < FacebookUtility.FacebookScoreData > data ) {
		ApplicationUtil.LogError ( "Constructing Leaderboard from Facebook scores: " + data.Count ) ;
		SocialNetworkUtil.Leaderboard leaderboard = new SocialNetworkUtil.Leaderboard ();
		
		for ( int i = 0; i < data.Count; i++ ) {
			SocialNetworkUtil.LeaderboardItem leaderboardItem = FacebookScoreToLeaderboardItem ( data[i] );
			leaderboard.Append ( leaderboardItem );
		}
		
		ApplicationUtil.LogError ( "Leaderboard length from Facebook scores: " + leaderboard.Length ) ;

		return leaderboard;
	}
	
	private static SocialNetworkUtil.LeaderboardItem FacebookScoreToLeaderboardItem( FacebookUtility.FacebookScoreData data ) {
		SocialNetworkUtil.LeaderboardItem item = new SocialNetworkUtil.LeaderboardItem () {
			id = data.ID,
			name = data.userName,
			rank = data.rank,
			score = data.score
		};
		
		return item;
	}


	/// <summary>
	/// Ends a Facebook request. Without this reset, every later Facebook request would be rejected
	/// as already in progress.
	/// </summary>
	private static void CompleteFacebookRequest() {
		ApplicationUtil.Log ( "CompleteFacebookRequest");
		facebookRequestInProgress = false;
		onFacebookRequestComplete = null;
		onFacebookRequestError = null;
	}
	
#endregion

#region Native Retrieval
	
	private static SocialNetworkUtil.LeaderboardCallback onNativeRequestComplete;
	private static SocialNetworkUtil.ErrorCallback onNativeRequestError;
	
	private static bool nativeRequestInProgress { get; set; }
	private static SocialNetworkUtil.Leaderboard currentLeaderboard { get; set; }
	
	/// <summary>
	/// Set from the user's own row and used to pick where the range read starts. It keeps its
	/// previous value when the user read returns no rows.
	/// </summary>
	public static int CurrentUserRank {
		get;
		set;
	}
	
	public static int CurrentUserScore {
		get;
		set;
	}
	
	
	/// <summary>
	/// Follows the same one-at-a-time rule as the Facebook path, guarded by
	/// nativeRequestInProgress.
	/// </summary>
	private static void RequestNativeLeaderboards( SocialNetworkUtil.LeaderboardCallback onComplete, SocialNetworkUtil.ErrorCallback onError ) {
		if( nativeRequestInProgress ) {
			onError ( "Native request already in progress." );
			return;
		}
		
		// Otherwise load them again from the server
		pendingLeaderboardData.Clear ();
		
		// From here on, every exit of the chain must reach CompleteNativeRequest or the flag stays
		// set.
		nativeRequestInProgress = true;
		
		onNativeRequestComplete = onComplete;
		onNativeRequestError = onError;
		
		// If the user is already initialized, the success handler runs at once on this call stack;
		// otherwise it runs after the authentication coroutine finishes.
		SocialScoreUtility.Initialize ( OnNativeLoginSuccessful, OnNativeLoginFailed );
	}
	
	private static void OnNativeLoginSuccessful() {
		// As with Facebook, one handler serves both post outcomes, so the read chain always
		// continues.
		SocialScoreUtility.PostPlayerScore ( LEADERBOARD_ID, TorravioData.User.goldenMos.TotalSaved, OnScorePostSuccessOrFail, OnScorePostSuccessOrFail );
	}
	
	private static void OnScorePostSuccessOrFail() {
		
		ApplicationUtil.Log ( "NATIVE LOGIN SUCCESS");
		ApplicationUtil.Log ( "LOADING SCORES");
		
		// The first read asks for the current user's own row: maxScores 0, fromScore 0, filtered
		// to CurrentUserID.
		SocialScoreUtility.RetrieveSocialScoreScores ( LEADERBOARD_ID, 0, 0, TimeScope.AllTime, UserScope.Global, OnNativeUserScoreRetrieveSuccess, OnNativeUserScoreRetrieveFailed, new string[] { SocialScoreUtility.CurrentUserID } );
	}
	
	private static void OnNativeLoginFailed() {
		OnNativeRequestError ( "Could not login to Native" );
	}
	
	private static void OnNativeRequestError( string text ) {
		SocialNetworkUtil.ErrorCallback onError = onNativeRequestError;
		CompleteNativeRequest ();
		
		if ( onError != null ) {
			onError.Invoke ( text );
		} else {
			ApplicationUtil.Log ( "onNativeRequestError callback missing! " + text );
		}
	}



	/// <summary>
	/// A user row gives the rank that drives the next two reads. Without one, the chain skips to a
	/// plain top-ten read that goes straight to the range handler and ends the request.
	/// </summary>
	private static void OnNativeUserScoreRetrieveSuccess( List < SocialScoreUtility.SocialScoreScoreData > data ) {
		if ( data.Count > 0 ) {
			pendingLeaderboardData.AddRange ( data );
			
			CurrentUserRank = data[0].rank;
			CurrentUserScore = data[0].score;
			
			ApplicationUtil.Log ( "Got user rank: " + CurrentUserRank + " getting top scores" );
			
			// Reads the top three rows (maxScores 3, fromScore 1) before the rows around the user.
			SocialScoreUtility.RetrieveSocialScoreScores ( LEADERBOARD_ID, 3, 1, TimeScope.AllTime, UserScope.Global, OnNativeTopScoresRetrieveSuccess, OnNativeTopScoreRetrieveFailed );
		} else {
			ApplicationUtil.Log ( "No score retrieved for user! Getting Top 10" );
			
			SocialScoreUtility.RetrieveSocialScoreScores ( LEADERBOARD_ID, 10, 1, TimeScope.AllTime, UserScope.Global, OnNativeRangeScoresRetrieveSuccess, OnNativeRangeScoreRetrieveFailed );
		}
	}
	
	private static void OnNativeUserScoreRetrieveFailed() {
		OnNativeRequestError ( "Could not retrieve Native user score" );
	}


	/// <summary>
	/// Picks the range start so that it does not overlap the top three. Rank 2 gives fromScore 4.
	/// Rank 10 gives fromScore 10 - 3 = 7, so six rows from 7 put the user inside the range.
	/// </summary>
	private static void OnNativeTopScoresRetrieveSuccess( List < SocialScoreUtility.SocialScoreScoreData > data ) {
		
		ApplicationUtil.Log ( "Got top scores. Querying ranged scores" );
		pendingLeaderboardData.AddRange ( data );
		
		if ( CurrentUserRank <= 3 ) {
			SocialScoreUtility.RetrieveSocialScoreScores ( LEADERBOARD_ID, 6, 4, TimeScope.AllTime, UserScope.Global, OnNativeRangeScoresRetrieveSuccess, OnNativeRangeScoreRetrieveFailed );
		} else {
			SocialScoreUtility.RetrieveSocialScoreScores ( LEADERBOARD_ID, 6, CurrentUserRank - 3, TimeScope.AllTime, UserScope.Global, OnNativeRangeScoresRetrieveSuccess, OnNativeRangeScoreRetrieveFailed );
		}
	}
	
	private static void OnNativeTopScoreRetrieveFailed() {
		OnNativeRequestError ( "Could not retrieve Native top scores" );
	}


	/// <summary>
	/// Last step of every successful native chain. The list is converted as gathered, with no
	/// sorting or merging, so the user's row can appear both first and again inside the range.
	/// </summary>
	private static void OnNativeRangeScoresRetrieveSuccess( List < SocialScoreUtility.SocialScoreScoreData > data ) {
		ApplicationUtil.Log ( "Got scores in range. Completing" );
		pendingLeaderboardData.AddRange ( data );

		SocialNetworkUtil.Leaderboard leaderboard = NativeScoresToLeaderboard ( pendingLeaderboardData );
		
		// Reset the current request holders - control will be removed to another view
		
		SocialNetworkUtil.LeaderboardCallback onComplete = onNativeRequestComplete;
		CompleteNativeRequest ();
		
		if ( onComplete != null ) {
			onComplete.Invoke ( leaderboard );
		} else {
			ApplicationUtil.Log ( "onNativeRequestComplete callback has been disposed!" );
		}
	}
	
	private static void OnNativeRangeScoreRetrieveFailed() {
		OnNativeRequestError ( "Could not retrieve Native scores in user range" );
	}

	
	/// <summary>
	/// Public so that callers can convert native rows they hold themselves. Output order matches
	/// input order.
	/// </summary>
	public static SocialNetworkUtil.Leaderboard NativeScoresToLeaderboard ( List < SocialScoreUtility.SocialScoreScoreData > data ) {
		SocialNetworkUtil.Leaderboard leaderboard = new SocialNetworkUtil.Leaderboard ();
		
		for ( int i = 0; i < data.Count; i++ ) {
			SocialNetworkUtil.LeaderboardItem leaderboardItem = NativeScoreToLeaderboardItem ( data[i] );
			leaderboard.Append ( leaderboardItem );
		}
		
		return leaderboard;
	}
	
	private static SocialNetworkUtil.LeaderboardItem NativeScoreToLeaderboardItem( SocialScoreUtility.SocialScoreScoreData data ) {
		SocialNetworkUtil.LeaderboardItem item = new SocialNetworkUtil.LeaderboardItem () {
			id = data.ID,
			name = data.userName,
			rank = data.rank,
			score = data.score
		};
		
		return item;
	}

	/// <summary>
	/// Mirrors CompleteFacebookRequest for the native path.
	/// </summary>
	private static void CompleteNativeRequest() {
		ApplicationUtil.Log ( "CompleteNativeRequest");

		nativeRequestInProgress = false;
		onNativeRequestComplete = null;
		onNativeRequestError = null;
	}

#endregion

#region Cache

	#region Cache IO
	
	/// <summary>
	/// After this, the next Facebook request finds no cached scores.
	/// </summary>
	public static void ClearScoreCaches() {
		ClearCachedNativeScores ();
		ClearCachedFacebookScores ();
	}
	
	#endregion

	#region Native caches
	
	private static List < SocialScoreUtility.SocialScoreScoreData > _cachedNativeScores;
	public static void ClearCachedNativeScores() {
		_cachedNativeScores = null;
	}
	
	private static bool HasNativeScoreCache () {
		return _cachedNativeScores != null;
	}
	
	private static void CacheNativeScores( List < SocialScoreUtility.SocialScoreScoreData > cachedNativeScores ) {
		_cachedNativeScores = cachedNativeScores;
	}
	
	#endregion
	
	#region Facebook caches

	private static List < FacebookUtility.FacebookScoreData > _cachedFacebookScores;
	public static void ClearCachedFacebookScores() {
		_cachedFacebookScores = null;
	}
	
	private static bool HasFacebookScoreCache () {
		return _cachedFacebookScores != null;
	}
	
	private static void CacheFacebookScores( List < FacebookUtility.FacebookScoreData > cachedFacebookScores ) {
		_cachedFacebookScores = cachedFacebookScores;
	}

	/// <summary>
	/// Needs a non-null cache, because the conversion reads data.Count. Its caller checks
	/// HasFacebookScoreCache first.
	/// </summary>
	private static SocialNetworkUtil.Leaderboard GetCachedFacebookLeaderboard() {
		return FacebookScoresToLeaderboard ( _cachedFacebookScores );
	}
	
	#endregion
	
	#region Native caches

	private static SocialNetworkUtil.Leaderboard GetCachedNativeLeaderboard() {
		return NativeScoresToLeaderboard ( _cachedNativeScores );
	}
	
	#endregion
	
#endregion
}
