// Stand-in for Unity Ads (UnityEngine.Advertisements): supported, ready once initialized; an ad "plays" at once and
// finishes (so one is never showing between calls). The game shows one only when ready.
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
		public static bool isShowing => false;

		public static void Initialize(string appId)
		{
			initialized = true;
			Debug.Log("[Unity Ads] initialized: " + appId);
		}

		/// <summary>
		/// The stub ignores placementId, while Unity Ads answers per placement.
		/// </summary>
		public static bool IsReady(string placementId = null) { return initialized; }

		public static void Show(string placementId, ShowOptions showOptions)
		{
			Debug.Log("[Unity Ads] showing an ad: " + (placementId ?? "default placement") + ", result " + ShowResult.Finished);
			showOptions.resultCallback(ShowResult.Finished);
		}
	}
}
