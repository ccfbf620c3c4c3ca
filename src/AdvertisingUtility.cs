/*
 * Chooses between Chartboost and Unity Ads to show a full-screen ad and passes the outcome to
 * callbacks supplied by the caller. All entry points are static. A single persistent GameObject
 * carrying this component and a Chartboost component is found or created lazily through Instance.
 * InitializeAdvertising must run first, so that Unity Ads is initialized and the Chartboost event
 * handlers are subscribed. ShowAd picks a network, and that network's Show method stores the
 * callbacks in static fields. The matching result handler then invokes one of them and clears the
 * fields, tying the stored callbacks to that single request.
 */
using System;
using System.Collections.Generic;
using ChartboostSDK;
using UnityEngine;
using UnityEngine.Advertisements;

// This is the main class that our game will utilize as an interaction point for showing ads
public class AdvertisingUtility : MonoBehaviour 
{
	//	PUBLIC AD EVENT
	public delegate void AdEvent();
	
	//	INSTANCE
	static AdvertisingUtility _instance;
	/// <summary>
	/// Returns the live component, searching the scene first and only then creating a new
	/// "Advertising Utility" object. The Chartboost component is added before this one, so both
	/// live on the same object.
	/// </summary>
	public static AdvertisingUtility Instance
	{
		get
		{
			if ( _instance == null )
			{
				_instance = FindObjectOfType<AdvertisingUtility>();
			}

			if ( _instance == null )
			{
				GameObject obj = new GameObject("Advertising Utility");
				obj.AddComponent<Chartboost>();
				_instance = obj.AddComponent<AdvertisingUtility>();
			}
			return _instance;
		}
	}
	
	//	EVENT HANDLING
	private static AdEvent _onSkipped;
	private static AdEvent _onFailed;
	private static AdEvent _onCompleted;

	/// <summary>
	/// These are kept apart from the Unity Ads callbacks because Chartboost reports through its own
	/// events. _onSkipped is shared with Unity Ads and is also reset by the Chartboost paths.
	/// </summary>
	private static AdEvent _onCBFailed;
	private static AdEvent _onCBCompleted;

	#region Callbacks
	/// <summary>
	/// Clearing the cached reference makes the next Instance access look the object up again.
	/// DontDestroyOnLoad keeps the object and its Chartboost component alive across scene loads.
	/// </summary>
	void OnEnable()
	{
		_instance = null;
		DontDestroyOnLoad(this.gameObject);
	}

	public static bool AreUnityAdsSupported
	{
        get
        {
	        return Advertisement.isSupported;
        }
    }
	#endregion
	
	#region Initialize Region
	public static void InitializeAdvertising()
	{
		InitializeUnityAds();
		InitializeChartboost();
	}
	#endregion
	
	#region Public Methods
	public static bool CanShowAd()
	{
		return CanShowChartboostAd() || CanShowUnityAd();
	}
	
	/// <summary>
	/// When nothing can be shown, onCompleted is still called, so the caller carries on as if the
	/// ad had played. The callbacks are invoked without null checks, so callers pass real
	/// delegates.
	/// </summary>
	public static void ShowAd( AdEvent onSkipped, AdEvent onFailed, AdEvent onCompleted )
	{
		if ( !CanShowAd() )
		{
			ApplicationUtil.LogError("Cannot show ad right now...");
			onCompleted();
			return;
		}
		
		// Each available network is listed by a code: 0 for Chartboost and 1 for Unity Ads.
		List<int> ads = new List<int>();
		if ( CanShowChartboostAd() )
			ads.Add(0);
		if ( CanShowUnityAd() )
			ads.Add(1);
		
		// When both networks are available but Chartboost holds only an interstitial and no
		// rewarded video, Unity Ads is chosen outright instead of picking at random.
		if ( ads.Count == 2 && IsChartboostInterstitialOnly() && CanShowUnityAd() )
		{
			AdvertisingUtility.ShowUnityAd(null, onSkipped, onFailed, onCompleted);
			return;
		}
		
		if ( ads.Count > 0 )
		{
			// The integer Range excludes its upper bound. With two entries the index is 0 or 1
			// with equal odds; with one entry it is always 0.
			int randInt = ads[ UnityEngine.Random.Range(0, ads.Count) ];
			if ( randInt == 0 )
			{
				AdvertisingUtility.ShowChartboostAd(onSkipped, onFailed, onCompleted);
				return;
			}
			else if ( randInt == 1 )
			{
				AdvertisingUtility.ShowUnityAd(null, onSkipped, onFailed, onCompleted);
				return;
			}
		}
		
		if ( !AdvertisingUtility.CanShowAd() )
		{
			ApplicationUtil.LogError("No ads available...");
			onCompleted();
			return;
		}
	}
	#endregion
	
	#region Unity Ad Methods
	public static void InitializeUnityAds()
	{
		if ( Advertisement.isSupported )
		{
			Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");
		}
		else
		{
			ApplicationUtil.Log("Platform not supported");
		}
	}

	/// <summary>
	/// Checks the given placement, or the default placement when zone is null. On platforms without
	/// Unity Ads support it reports true.
	/// </summary>
	public static bool IsUnityAdsReady( string zone = null )
	{
		if ( !AdvertisingUtility.AreUnityAdsSupported )
			return true;
		
		return Advertisement.IsReady( zone );
	}
	
	public static bool CanShowUnityAd()
	{
		if ( Advertisement.IsReady() && !Advertisement.isShowing )
		{
			return true;
		}
		return false;
	}
	
	public static void ShowUnityAd( string zone, AdEvent onSkipped, AdEvent onFailed, AdEvent onCompleted )
	{
		// An empty string is turned into null so that Advertisement uses the default placement.
		if ( String.IsNullOrEmpty(zone) )
			zone = null;
		
		if ( Advertisement.IsReady(zone) && !Advertisement.isShowing )
		{
			// The callbacks are stored in static fields before Show because the result arrives
			// later, in UnityAdCompleted. A second request made before that result would overwrite
			// them.
			_onSkipped = onSkipped;
			_onFailed = onFailed;
			_onCompleted = onCompleted;
			
			ShowOptions options = new ShowOptions {resultCallback = UnityAdCompleted};
			Advertisement.Show(zone, options);
		} 
		else {
			ApplicationUtil.Log("Advertisement isn't ready!");
			onFailed();
		}
	}
	
	/// <summary>
	/// Raises the finished event.
	/// </summary>
	static void UnityAdCompleted( ShowResult result )
	{
		// One stored callback runs per result. All three are then cleared, tying them to this
		// single request.
		switch ( result )
		{
			case ShowResult.Failed:
				_onFailed();
				break;

			case ShowResult.Finished:
				_onCompleted();
				break;

			case ShowResult.Skipped:
				_onSkipped();
				break;
		}
		
		_onSkipped = null;
		_onFailed = null;
		_onCompleted = null;
	}
	#endregion
	
	#region Chartboost Methods
	/// <summary>
	/// Interstitial events are routed to the same handlers as rewarded-video events, so both ad
	/// kinds end in the same callbacks.
	/// </summary>
	public static void InitializeChartboost()
	{
		//	NOTICE: This is here to instantiate the chartboost object!
		Instance.ToString();
		
		//	ChartBoost: Rewarded Video
		Chartboost.didFailToLoadRewardedVideo += DidFailToLoadRewardedVideo;
		Chartboost.didDismissRewardedVideo += DidDismissRewardedVideo;
		Chartboost.didCloseRewardedVideo += DidCloseRewardedVideo;
		Chartboost.didClickRewardedVideo += DidClickRewardedVideo;
		Chartboost.didCompleteRewardedVideo += DidCompleteRewardedVideo;
		Chartboost.didDisplayRewardedVideo += DidDisplayRewardedVideo;
		
		Chartboost.didFailToLoadInterstitial += DidFailToLoadRewardedVideo;
		Chartboost.didDismissInterstitial += DidDismissRewardedVideo;
		Chartboost.didCloseInterstitial += DidCloseRewardedVideo;
		Chartboost.didClickInterstitial += DidClickRewardedVideo;
		Chartboost.didCompleteRewardedVideo += DidCompleteRewardedVideo;
		Chartboost.didDisplayInterstitial += DidDisplayRewardedVideo;
		
		Chartboost.setAutoCacheAds( true );
		Chartboost.cacheRewardedVideo( CBLocation.Default );
	}
	
	/// <summary>
	/// A visible Chartboost view blocks a new ad even when content is cached.
	/// </summary>
	public static bool CanShowChartboostAd()
	{
		if ( Chartboost.isAnyViewVisible() )
			return false;

		return IsChartboostReady();
	}

	public static bool IsChartboostInterstitialOnly()
	{
		return !Chartboost.hasRewardedVideo( CBLocation.Default ) && Chartboost.hasInterstitial( CBLocation.Default );
	}
	public static bool IsChartboostReady()
	{
		return Chartboost.hasRewardedVideo( CBLocation.Default ) || Chartboost.hasInterstitial( CBLocation.Default );
	}
	
	/// <summary>
	/// Stale Chartboost callbacks and _onSkipped are cleared first. Rewarded video is preferred
	/// over an interstitial at the default location, and the new callbacks are stored only when
	/// something is cached.
	/// </summary>
	public static void ShowChartboostAd( AdEvent onSkipped, AdEvent onFailed, AdEvent onCompleted )
	{
		_onCBFailed = null;
		_onCBCompleted = null;
		_onSkipped = null;

		if ( Chartboost.isAnyViewVisible() )
		{
			ApplicationUtil.Log("Already showing Chartboost ad!");
			onFailed();
		}

		if ( IsChartboostReady() )
		{
			_onCBFailed = onFailed;
			_onCBCompleted = onCompleted;
			
			if ( Chartboost.hasRewardedVideo( CBLocation.Default ) )
			{
				Chartboost.showRewardedVideo( CBLocation.Default );
			}
			else if ( Chartboost.hasInterstitial( CBLocation.Default ) )
			{
				Chartboost.showInterstitial( CBLocation.Default );
			}
		}
	}
	
	/// <summary>
	/// HANDLE ALL CHARTBOOST FEEDBACK
	/// </summary>
	/// <param name="location">Location.</param>
	/// <param name="error">Error.</param>
	private static void DidFailToLoadRewardedVideo ( CBLocation location, CBImpressionError error)
	{
		// A load failure answers the pending request through onFailed, then clears the stored
		// callbacks.
		ApplicationUtil.Log( "Failed to load rewarded video: " + location.ToString() + " " + error.ToString());
		
		if ( _onCBFailed != null )
		{
			_onCBFailed();
		}
		
		_onCBFailed = null;
		_onCBCompleted = null;
		_onSkipped = null;
	}
	
	/// <summary>
	/// Dids the dismiss rewarded video.
	/// </summary>
	/// <param name="location">Location.</param>
	private static void DidDismissRewardedVideo( CBLocation location )
	{
		// Dismiss and close both report completion. Because the callbacks are cleared right
		// afterwards, whichever of the two events arrives first triggers onCompleted, and the
		// second finds null and does nothing.
		ApplicationUtil.Log("Skipped CB video at " + location );
		
		if ( _onCBCompleted != null )
		{
			_onCBCompleted();
		}
		
		_onCBFailed = null;
		_onCBCompleted = null;
		_onSkipped = null;
	}
	
	/// <summary>
	/// Dids the close rewarded video.
	/// </summary>
	/// <param name="location">Location.</param>
	private static void DidCloseRewardedVideo(CBLocation location)
	{
		ApplicationUtil.Log("Closed CB video at " + location );
		
		if ( _onCBCompleted != null )
		{
			_onCBCompleted();
		}

		_onCBFailed = null;
		_onCBCompleted = null;
		_onSkipped = null;
	}

	/// <summary>
	/// Dids the click rewarded video.
	/// </summary>
	/// <param name="location">Location.</param>
	private static void DidClickRewardedVideo(CBLocation location)
	{
		// Clicks, completions and displays are only logged. The stored callbacks stay in place
		// until a dismiss, close or failure event.
		ApplicationUtil.Log("Clicked CB video at " + location );
	}
	
	/// <summary>
	/// Dids the complete rewarded video.
	/// </summary>
	/// <param name="location">Location.</param>
	/// <param name="reward">Reward.</param>
	private static void DidCompleteRewardedVideo(CBLocation location, int reward)
	{
		ApplicationUtil.Log("Completed CB video at " + location + " with i " + reward );
	}
	
	/// <summary>
	/// Dids the display rewarded video.
	/// </summary>
	/// <param name="location">Location.</param>
	private static void DidDisplayRewardedVideo(CBLocation location)
	{
		ApplicationUtil.Log("Displayed CB video at: " + location.ToString() );
	}
	#endregion
}
