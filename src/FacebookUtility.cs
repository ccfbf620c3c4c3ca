/*
 * Wraps the Facebook SDK's FB class for initialization, login, feed sharing, and posting and
 * fetching scores through the Graph API. Each asynchronous operation stores the caller's success
 * and failure delegates in a static pair and hands FB a static handler, which picks one by whether
 * result.Error is empty. Because each operation has a single pair of slots, starting the same
 * operation again before its reply arrives replaces the earlier callbacks. InitializeAndLogin runs
 * a coroutine on the lazily created singleton that waits for initialization and then logs in with
 * the full permission list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Facebook;


public class FacebookUtility : MonoBehaviour
{
	#region Constants

	private const string BASIC_AUTHORIZATION = "";
	private const string PUBLIC_PROFILE = "public_profile";
	private const string USER_FRIENDS = "user_friends";
	private const string GAME_ACTIVITY = "user_games_activity";
	private const string PUBLISH_TO_FEED = "publish_actions";

	#endregion


	#region Static members

	/// <summary>
	/// Cached component used to run coroutines; resolved lazily by Instance.
	/// </summary>
	private static FacebookUtility _instance;

	private static FacebookDelegate _loginSuccessCallback;
	private static FacebookDelegate _loginFailedCallback;

	private static FacebookDelegate _shareSuccessCallback;
	private static FacebookDelegate _shareFailedCallback;

	private static FacebookDelegate _scoreSuccessCallback;
	private static FacebookDelegate _scoreFailedCallback;

	private static FacebookDataDelegate _scoreRetrieveSuccessCallback;
	private static FacebookDelegate _scoreRetrieveFailedCallback;

	#endregion


	#region Properties

	/// <summary>
	/// Finds an existing FacebookUtility in the scene, or creates a GameObject carrying one, so
	/// static callers get a component that can start coroutines.
	/// </summary>
	public static FacebookUtility Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<FacebookUtility>();
			}

			if (_instance == null)
			{
				GameObject go = new GameObject("Facebook Utility");
				_instance = go.AddComponent<FacebookUtility>();
			}

			return _instance;
		}
	}

	/// <summary>
	/// Clearing the cache makes the next Instance read search the scene again; DontDestroyOnLoad
	/// keeps this object, and any running login coroutine, alive across scene loads.
	/// </summary>
	private void OnEnable()
	{
		_instance = null;

		DontDestroyOnLoad(gameObject);
	}

	public static bool IsInitialized
	{
		get { return FB.IsInitialized; }
	}

	public static bool IsLoggedIn
	{
		get { return FB.IsLoggedIn; }
	}

	/// <summary>
	/// Returns the literal "None" rather than null when no user is logged in.
	/// </summary>
	public static string CurrentUserID
	{
		get
		{
			if (IsLoggedIn)
			{
				return FB.UserId;
			}

			return "None";
		}
	}

	/// <summary>
	/// Builds the comma-separated scope string
	/// "public_profile,user_friends,publish_actions,user_games_activity" used by
	/// LoginWithAllPermissions.
	/// </summary>
	private static string AuthenticationPermissions
	{
		get
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(PUBLIC_PROFILE);
			sb.Append(',');
			sb.Append(USER_FRIENDS);
			sb.Append(',');
			sb.Append(PUBLISH_TO_FEED);
			sb.Append(',');
			sb.Append(GAME_ACTIVITY);

			return sb.ToString();
		}
	}

	#endregion


	#region Initialization

	/// <summary>
	/// When FB is already initialized the callback runs synchronously before this returns;
	/// otherwise FB.Init invokes it later.
	/// </summary>
	public static void Initialize(InitDelegate onCompletion)
	{
		if (!FB.IsInitialized)
		{
			FB.Init(onCompletion);
		}
		else
		{
			onCompletion();
		}
	}

	#endregion


	#region Login

	public static void InitializeAndLogin(FacebookDelegate onSuccess, FacebookDelegate onFailed)
	{
		Instance.HandleInitializeAndLogin(onSuccess, onFailed);
	}

	public void HandleInitializeAndLogin(FacebookDelegate onSuccess, FacebookDelegate onFailed)
	{
		StartCoroutine(WaitAndLogin(onSuccess, onFailed));
	}

	private IEnumerator WaitAndLogin(FacebookDelegate onSuccess, FacebookDelegate onFailed)
	{
		Initialize(HandleWaitInitializeCompleted);

		// HandleWaitInitializeCompleted only logs, so this loop is what gates the login,
		// re-checking IsInitialized on later frames until the SDK reports ready.
		while (!IsInitialized)
		{
			yield return new WaitForSeconds(0f);
		}

		LoginWithAllPermissions(onSuccess, onFailed);
	}

	private void HandleWaitInitializeCompleted()
	{
		ApplicationUtil.Log("Wait Phase 1) Initialization completed.");
	}

	/// <summary>
	/// If a session already exists, onSuccess runs immediately and the stored callbacks are left
	/// unchanged; otherwise they are stored for HandleLoginCompleted.
	/// </summary>
	public static void Login(FacebookDelegate onSuccess, FacebookDelegate onFailed)
	{
		ApplicationUtil.Log("Login with basic permissions:");

		if (IsLoggedIn)
		{
			onSuccess();
			return;
		}

		_loginSuccessCallback = onSuccess;
		_loginFailedCallback = onFailed;

		FB.Login(BASIC_AUTHORIZATION, HandleLoginCompleted);
	}

	public static void Logout()
	{
		ApplicationUtil.Log("Logout of Facebook:");

		FB.Logout();
	}

	/// <summary>
	/// Same flow as Login, but requests the AuthenticationPermissions scopes.
	/// </summary>
	public static void LoginWithAllPermissions(FacebookDelegate onSuccess, FacebookDelegate onFailed)
	{
		ApplicationUtil.Log("Login with all permissions:");

		if (IsLoggedIn)
		{
			onSuccess();
			return;
		}

		_loginSuccessCallback = onSuccess;
		_loginFailedCallback = onFailed;

		FB.Login(AuthenticationPermissions, HandleLoginCompleted);
	}

	/// <summary>
	/// Shared by both login methods, so it reports to whichever pair was stored last. Any non-empty
	/// Error counts as failure, and a missing callback is skipped.
	/// </summary>
	private static void HandleLoginCompleted(FBResult result)
	{
		ApplicationUtil.Log("Login request completed:");
		ApplicationUtil.Log(FBResultToString(result));

		if (!string.IsNullOrEmpty(result.Error))
		{
			if (_loginFailedCallback != null)
			{
				_loginFailedCallback();
			}
		}
		else
		{
			if (_loginSuccessCallback != null)
			{
				_loginSuccessCallback();
			}
		}
	}

	#endregion


	#region Share

	/// <summary>
	/// Fails synchronously through onShareFailed when the SDK is not initialized or no user is
	/// logged in; in that case the stored share callbacks are not touched.
	/// </summary>
	public static void ShareStatus(string linkCaption, string linkName, string link, string pictureURL, FacebookDelegate onShareSuccess, FacebookDelegate onShareFailed)
	{
		ApplicationUtil.Log("Sharing status");

		if (!IsInitialized)
		{
			ApplicationUtil.LogError("Facebook not initialized!");
			onShareFailed();
			return;
		}

		if (!IsLoggedIn)
		{
			ApplicationUtil.LogError("Facebook not logged in!");
			onShareFailed();
			return;
		}

		_shareFailedCallback = onShareFailed;
		_shareSuccessCallback = onShareSuccess;

		ApplicationUtil.Log(linkCaption + " " + pictureURL + " " + linkName + " " + link);

		// Only link, name, caption and picture carry data; every other text field is passed empty
		// and properties is null.
		FB.Feed(toId: "", link: link, linkName: linkName, linkCaption: linkCaption, linkDescription: "", picture: pictureURL, mediaSource: "", actionName: "", actionLink: "", reference: "", properties: null, callback: HandleFacebookShareCompleted);
	}

	private static void HandleFacebookShareCompleted(FBResult result)
	{
		ApplicationUtil.Log("Facebook share completed:");
		ApplicationUtil.Log(FBResultToString(result));

		if (!string.IsNullOrEmpty(result.Error))
		{
			if (_shareFailedCallback != null)
			{
				_shareFailedCallback();
			}
		}
		else
		{
			if (_shareSuccessCallback != null)
			{
				// The share analytics event is recorded only on success and only when a success
				// callback was stored.
				AnalyticsUtility.HandleShareToFacebook();

				_shareSuccessCallback();
			}
		}
	}

	#endregion


	#region Score

	/// <summary>
	/// Guards like ShareStatus, then POSTs the score as a form field to /me/scores; a score of 10
	/// is sent as score="10".
	/// </summary>
	public static void PostPlayerScore(int score, FacebookDelegate onSuccess, FacebookDelegate onFailure)
	{
		if (!IsInitialized)
		{
			ApplicationUtil.LogError("Facebook not initialized!");
			onFailure();
			return;
		}

		if (!IsLoggedIn)
		{
			ApplicationUtil.LogError("Facebook not logged in!");
			onFailure();
			return;
		}

		_scoreSuccessCallback = onSuccess;
		_scoreFailedCallback = onFailure;

		Dictionary<string, string> data = new Dictionary<string, string>();
		data["score"] = score.ToString();

		FB.API("/me/scores", HttpMethod.POST, HandleFacebookScorePosted, data);
	}

	private static void HandleFacebookScorePosted(FBResult result)
	{
		ApplicationUtil.Log("Facebook score posted:");
		ApplicationUtil.Log(FBResultToString(result));

		if (!string.IsNullOrEmpty(result.Error))
		{
			if (_scoreFailedCallback != null)
			{
				_scoreFailedCallback();
			}
		}
		else
		{
			if (_scoreSuccessCallback != null)
			{
				_scoreSuccessCallback();
			}
		}
	}

	public static void RetrieveFacebookScores(FacebookDataDelegate onSuccess, FacebookDelegate onFailure)
	{
		if (!IsInitialized)
		{
			ApplicationUtil.LogError("Facebook not initialized!");
			onFailure();
			return;
		}

		if (!IsLoggedIn)
		{
			ApplicationUtil.LogError("Facebook not logged in!");
			onFailure();
			return;
		}

		Debug.Log("Retrieving scores for player: " + CurrentUserID);

		_scoreRetrieveSuccessCallback = onSuccess;
		_scoreRetrieveFailedCallback = onFailure;

		// Asks Graph for the app's scores with the score and user fields; parsing happens in
		// HandleFacebookScoreRetrieved.
		FB.API("/app/scores?fields=score,user.limit(100)", HttpMethod.GET, HandleFacebookScoreRetrieved, null);
	}

	/// <summary>
	/// On success the reply must be a JSON object whose "data" entry is a list; entries that are
	/// not objects are logged and skipped, while a missing or non-list "data" reports failure.
	/// </summary>
	private static void HandleFacebookScoreRetrieved(FBResult result)
	{
		ApplicationUtil.Log("Score retrieval completed:");
		ApplicationUtil.Log(FBResultToString(result));

		if (!string.IsNullOrEmpty(result.Error))
		{
			if (_scoreRetrieveFailedCallback != null)
			{
				_scoreRetrieveFailedCallback();
			}
		}
		else
		{
			if (_scoreRetrieveSuccessCallback != null)
			{
				Dictionary<string, object> dictionary = GetDictionaryFromResult(result);

				object rawData;
				if (dictionary.TryGetValue("data", out rawData))
				{
					List<object> list = rawData as List<object>;
					if (list != null)
					{
						List<FacebookScoreData> scoreData = new List<FacebookScoreData>();

						for (int i = 0; i < list.Count; i++)
						{
							Dictionary<string, object> data = list[i] as Dictionary<string, object>;
							if (data != null)
							{
								scoreData.Add(new FacebookScoreData(data));
							}
							else
							{
								ApplicationUtil.Log("Could not cast data entry from raw score list @ index: " + i);
							}
						}

						// Sorting descending and then numbering from 1 gives ranks: scores 30, 50,
						// 10 become 50, 30, 10 with ranks 1, 2, 3. Tied scores compare equal and
						// List.Sort is not stable, so ties get consecutive ranks in no fixed
						// order.
						scoreData.Sort(SortFacebookScores);
						ApplicationUtil.LogError("Retrieved: " + scoreData.Count + " facebook scores");

						for (int i = 0; i < scoreData.Count; i++)
						{
							scoreData[i].rank = i + 1;
						}

						_scoreRetrieveSuccessCallback(scoreData);
					}
					else
					{
						ApplicationUtil.Log("Could not cast data object to list<object>");
						_scoreRetrieveFailedCallback();
					}
				}
				else
				{
					ApplicationUtil.Log("Could not retrieve data from dictionary");
					_scoreRetrieveFailedCallback();
				}
			}
		}
	}

	/// <summary>
	/// Comparison for descending score order: the higher score sorts first, equal scores return 0.
	/// </summary>
	private static int SortFacebookScores(FacebookScoreData a, FacebookScoreData b)
	{
		if (a.score > b.score)
		{
			return -1;
		}
		else if (a.score < b.score)
		{
			return 1;
		}

		return 0;
	}

	/// <summary>
	/// One leaderboard row built from a Graph score entry; rank is not parsed and is assigned after
	/// sorting.
	/// </summary>
	public class FacebookScoreData
	{
		public int score;
		public string userName;
		public string ID;
		public int rank;

		/// <summary>
		/// Parse failures are only logged, so an entry with a missing user, name or id still
		/// becomes a row holding whatever the lookups left in those fields.
		/// </summary>
		public FacebookScoreData(Dictionary<string, object> data)
		{
			DataServiceUtilities.TryGetInt(data, "score", out score);

			Dictionary<string, object> userData;
			if (DataServiceUtilities.TryGetDictionary(data, "user", out userData))
			{
				if (!DataServiceUtilities.TryGetString(userData, "name", out userName))
				{
					ApplicationUtil.LogError("Could not parse username from user data");
				}
				else
				{
					Debug.Log("Name: " + userName);
				}

				if (!DataServiceUtilities.TryGetString(userData, "id", out ID))
				{
					ApplicationUtil.LogError("Could not parse id from user data");
				}
				else
				{
					Debug.Log("ID: " + ID);
				}
			}
			else
			{
				ApplicationUtil.LogError("Could not parse user from score data");
			}
		}

		/// <summary>
		/// Formats as "score: name (id)", for example "50: name (id)".
		/// </summary>
		public override string ToString()
		{
			return score + ": " + userName + " (" + ID + ")";
		}
	}

	public delegate void FacebookDataDelegate(List<FacebookScoreData> data);

	#endregion


	#region Utility methods

	/// <summary>
	/// Deserializes the reply text with the SDK's bundled MiniJSON; the as-cast yields null when
	/// the top level is not a JSON object.
	/// </summary>
	private static Dictionary<string, object> GetDictionaryFromResult(FBResult result)
	{
		return Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;
	}

	/// <summary>
	/// Log formatter showing the raw reply text and the error on two lines.
	/// </summary>
	private static string FBResultToString(FBResult result)
	{
		return "Text: " + result.Text + "\nError: " + result.Error;
	}

	#endregion


	public delegate void FacebookDelegate();
}
