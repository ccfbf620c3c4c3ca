/*
 * Runs a Facebook share that may first need initialization and login, and forwards plain native
 * shares. LoginAndShareToFacebook keeps the link data and caller callbacks in static fields
 * because FacebookUtility's login callbacks take no arguments; once login succeeds they are
 * replayed into ShareStatus. FacebookProcessing marks one share in flight and is cleared on every
 * outcome before the caller's callback runs.
 */
using UnityEngine;

public class ShareUtility : MonoBehaviour
{
	#region Members

	public const string IMAGE_URL = "http://images.example/run-mo-run.jpg";

	private static ShareUtility _instance;

	private static SocialNetworkUtil.Complete facebookShareCompleteCallback;
	private static SocialNetworkUtil.ErrorCallback facebookShareErrorCallback;

	private static string _linkCaption;
	private static string _linkName;
	private static string _link;
	private static string _pictureURL;

	#endregion


	#region Properties

	/// <summary>
	/// Same lazy find-or-create singleton pattern as FacebookUtility.Instance.
	/// </summary>
	public static ShareUtility Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<ShareUtility>();
			}

			if (_instance == null)
			{
				GameObject go = new GameObject("Share Utility");
				_instance = go.AddComponent<ShareUtility>();
			}

			return _instance;
		}
	}

	/// <summary>
	/// Clears the cache for the next lookup and keeps this object across scene loads.
	/// </summary>
	private void OnEnable()
	{
		_instance = null;

		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// True from the start of a Facebook share until its login or share result arrives; a second
	/// request during that time is rejected through onError.
	/// </summary>
	public static bool FacebookProcessing
	{
		get;
		private set;
	}

	#endregion


	#region Facebook shares

	public static void LoginAndShareToFacebook(string linkCaption, string linkName, string link, string pictureURL, SocialNetworkUtil.Complete onComplete, SocialNetworkUtil.ErrorCallback onError)
	{
		if (FacebookProcessing)
		{
			onError("Facebook sharing in progress");
			return;
		}

		facebookShareCompleteCallback = onComplete;
		facebookShareErrorCallback = onError;

		_linkCaption = linkCaption;
		_linkName = linkName;
		_link = link;
		_pictureURL = pictureURL;

		FacebookProcessing = true;

		FacebookUtility.InitializeAndLogin(OnFacebookLoginCompleted, OnFacebookLoginFailed);
	}

	private static void OnFacebookLoginCompleted()
	{
		FacebookUtility.ShareStatus(_linkCaption, _linkName, _link, _pictureURL, OnFacebookShareCompleted, OnFacebookShareFailed);
	}

	private static void OnFacebookLoginFailed()
	{
		FacebookProcessing = false;

		facebookShareErrorCallback("Could not login to Facebook!");
	}

	private static void OnFacebookShareCompleted()
	{
		FacebookProcessing = false;

		facebookShareCompleteCallback();
	}

	private static void OnFacebookShareFailed()
	{
		FacebookProcessing = false;

		facebookShareErrorCallback("Could not share to Facebook!");
	}

	#endregion


	#region Native share

	/// <summary>
	/// Hands the text to SPShareUtility and records analytics right away; no result is reported
	/// back to the caller.
	/// </summary>
	public static void ShareToNative(string caption, string message)
	{
		SPShareUtility.ShareMedia(caption, message);
		AnalyticsUtility.HandleShareToNative();
	}

	public static void ShareToNativeWithImage(string caption, string message, Texture2D image)
	{
		SPShareUtility.ShareMedia(caption, message, image);
		AnalyticsUtility.HandleShareToNative();
	}

	#endregion
}
