// Stand-in for the Chartboost SDK for Unity (ChartboostSDK): an ad service kept on the machine. Caching a rewarded
// video makes it available; showing one raises display, complete (with its reward), dismiss and close, in that order,
// at once, and prints what happens. With auto-caching on, the next one is cached after a show. The game shows only
// what is cached (has* first) and caches no interstitial, so no load fails and no interstitial is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK
{
	public class CBLocation
	{
		public static readonly CBLocation Default = new CBLocation("Default");
		readonly string name;
		CBLocation(string name) { this.name = name; }
		public override string ToString() { return name; }
	}

	public enum CBImpressionError { }

	public class Chartboost : MonoBehaviour
	{
		const int Reward = 1;
		static readonly HashSet<CBLocation> rewarded = new HashSet<CBLocation>();
		static bool autoCache, visible;

		public static event Action<CBLocation> didDismissRewardedVideo, didCloseRewardedVideo, didDisplayRewardedVideo;
		public static event Action<CBLocation, int> didCompleteRewardedVideo;
#pragma warning disable CS0067 // no load fails, no one clicks an ad here, and no interstitial is shown
		public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo, didFailToLoadInterstitial;
		public static event Action<CBLocation> didClickRewardedVideo, didDismissInterstitial, didCloseInterstitial, didClickInterstitial, didDisplayInterstitial;
#pragma warning restore CS0067

		public static void setAutoCacheAds(bool autoCacheAds) { autoCache = autoCacheAds; }
		public static bool isAnyViewVisible() { return visible; }

		public static void cacheRewardedVideo(CBLocation location)
		{
			rewarded.Add(location);
			Debug.Log("[Chartboost] rewarded video cached at " + location);
		}

		public static bool hasRewardedVideo(CBLocation location) { return rewarded.Contains(location); }
		public static bool hasInterstitial(CBLocation location) { return false; }

		public static void showRewardedVideo(CBLocation location)
		{
			rewarded.Remove(location);
			visible = true;
			Debug.Log("[Chartboost] showing rewarded video at " + location);
			didDisplayRewardedVideo?.Invoke(location);
			Debug.Log("[Chartboost] rewarded video completed, reward " + Reward);
			didCompleteRewardedVideo?.Invoke(location, Reward);
			visible = false;
			Debug.Log("[Chartboost] rewarded video closed");
			didDismissRewardedVideo?.Invoke(location);
			didCloseRewardedVideo?.Invoke(location);
			if (autoCache) cacheRewardedVideo(location);
		}

		public static void showInterstitial(CBLocation location) { }
	}
}
