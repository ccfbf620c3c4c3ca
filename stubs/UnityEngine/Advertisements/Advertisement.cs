// Stand-in for Unity Ads (UnityEngine.Advertisements): supported, ready once initialized; an ad "plays" at once and finishes.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		static bool initialized;

		public static bool isSupported { get { return true; } }
		public static bool isShowing { get; private set; }

		public static void Initialize(string appId, bool testMode = false)
		{
			initialized = true;
			Debug.Log("[Unity Ads] initialized: " + appId);
		}

		public static bool IsReady(string placementId = null) { return initialized; }

		public static void Show(string placementId = null, ShowOptions showOptions = null)
		{
			var result = ShowResult.Failed;
			if (IsReady(placementId) && !isShowing)
			{
				isShowing = true;   // the ad plays to its end at once
				Debug.Log("[Unity Ads] showing an ad: " + (placementId ?? "default placement"));
				isShowing = false;
				result = ShowResult.Finished;
			}
			Debug.Log("[Unity Ads] show result: " + result);
			if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(result);
		}
	}
}
