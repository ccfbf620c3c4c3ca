// Stand-in for the Chartboost SDK for Unity (ChartboostSDK): an ad service kept on the machine. Caching a rewarded
// video makes it available; showing one raises display, complete (with its reward), dismiss and close, in that order,
// at once, and prints what happens. With auto-caching on, the next ad of that kind is cached after a show.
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

	public enum CBImpressionError { Internal, NoAdFound }

	public class Chartboost : MonoBehaviour
	{
		const int Reward = 1;
		static readonly HashSet<CBLocation> rewarded = new HashSet<CBLocation>(), interstitials = new HashSet<CBLocation>();
		static bool autoCache, visible;

		public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo, didFailToLoadInterstitial;
#pragma warning disable CS0067 // the click events: no one clicks an ad here
		public static event Action<CBLocation> didDismissRewardedVideo, didCloseRewardedVideo, didClickRewardedVideo, didDisplayRewardedVideo;
		public static event Action<CBLocation> didDismissInterstitial, didCloseInterstitial, didClickInterstitial, didDisplayInterstitial;
		public static event Action<CBLocation, int> didCompleteRewardedVideo;
#pragma warning restore CS0067

		public static void setAutoCacheAds(bool autoCacheAds) { autoCache = autoCacheAds; }
		public static bool isAnyViewVisible() { return visible; }

		public static void cacheRewardedVideo(CBLocation location)
		{
			rewarded.Add(location);
			Debug.Log("[Chartboost] rewarded video cached at " + location);
		}

		public static bool hasRewardedVideo(CBLocation location) { return rewarded.Contains(location); }
		public static bool hasInterstitial(CBLocation location) { return interstitials.Contains(location); }

		public static void showRewardedVideo(CBLocation location)
		{
			if (!rewarded.Remove(location)) { Fail("rewarded video", location, didFailToLoadRewardedVideo); return; }
			Show("rewarded video", location, didDisplayRewardedVideo, didDismissRewardedVideo, didCloseRewardedVideo, true);
			if (autoCache) cacheRewardedVideo(location);
		}

		public static void showInterstitial(CBLocation location)
		{
			if (!interstitials.Remove(location)) { Fail("interstitial", location, didFailToLoadInterstitial); return; }
			Show("interstitial", location, didDisplayInterstitial, didDismissInterstitial, didCloseInterstitial, false);
			if (autoCache) interstitials.Add(location);
		}

		static void Fail(string kind, CBLocation location, Action<CBLocation, CBImpressionError> failed)
		{
			Debug.Log("[Chartboost] no " + kind + " cached at " + location);
			failed?.Invoke(location, CBImpressionError.NoAdFound);
		}

		static void Show(string kind, CBLocation location, Action<CBLocation> display, Action<CBLocation> dismiss, Action<CBLocation> close, bool reward)
		{
			visible = true;
			Debug.Log("[Chartboost] showing " + kind + " at " + location);
			display?.Invoke(location);
			if (reward)
			{
				Debug.Log("[Chartboost] rewarded video completed, reward " + Reward);
				didCompleteRewardedVideo?.Invoke(location, Reward);
			}
			visible = false;
			Debug.Log("[Chartboost] " + kind + " closed");
			dismiss?.Invoke(location);
			close?.Invoke(location);
		}
	}
}
