/*
 * Front end for social features: sharing to Facebook or the native share sheet, checking login and
 * logging out per network, posting scores to every logged-in network, fetching leaderboards
 * through ScoreUtility, and showing a rate-the-app dialog. Calls are routed by SocialNetwork
 * value; Native stands for whichever network ScoreUtility.GetCurrentScoreNetwork returns, and
 * GameCenter and Google_Play both map to SocialScoreUtility. Leaderboard and LeaderboardItem hold
 * fetched entries, and asynchronous results are reported through the Complete and ErrorCallback
 * delegates.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

public static class SocialNetworkUtil
{
	#region Constants

	public const string APP_URL = "http://www.game.example";
	public const string STORE_SHARE_URL = "https://play.google.com/store/apps/details?id=com.example.runmorun";
	private static string ANDROID_URL = "market://details?id=com.example.runmorun";
	private const string APPLE_ID = "YOUR_APPLE_APP_ID";
	/// <summary>
	/// PlayerPrefs key that records a completed rating as the integer 1.
	/// </summary>
	private const string APP_RATED_KEY = "A_R";

	public const string LEADERBOARD_ID = "YOUR_LEADERBOARD_ID";

	#endregion


	#region Members

	private static Texture2D appImage;
	/// <summary>
	/// Caller's callback for the rating dialog in progress; RateApp overwrites it on each call.
	/// </summary>
	private static Complete onRatingCompleted;

	#endregion


	#region Leaderboard fetching

	/// <summary>
	/// Entries are unique by id; duplicates are dropped with a log message, not merged.
	/// </summary>
	public class Leaderboard
	{
		private List<LeaderboardItem> items = new List<LeaderboardItem>();

		public int Length
		{
			get
			{
				return items.Count;
			}
		}

		public LeaderboardItem this[int index]
		{
			get
			{
				return items[index];
			}
		}

		/// <summary>
		/// Copies each entry through the single-item Append, so ids already present are skipped; a
		/// null leaderboard is ignored.
		/// </summary>
		public void Append(Leaderboard leaderboard)
		{
			if (leaderboard == null)
			{
				return;
			}

			for (int i = 0; i < leaderboard.Length; i++)
			{
				Append(leaderboard[i]);
			}
		}

		public void Append(int rank, string id, string name, int score, DateTime date)
		{
			Append(new LeaderboardItem { rank = rank, id = id, name = name, score = score, date = date });
		}

		/// <summary>
		/// The first entry for an id wins; a later one with a different score or rank is ignored.
		/// Null items are skipped.
		/// </summary>
		public void Append(LeaderboardItem item)
		{
			if (item == null)
			{
				return;
			}

			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].id == item.id)
				{
					ApplicationUtil.Log("Leaderboard already contains entry for: " + item.id + " abandoning");
					return;
				}
			}

			items.Add(item);
		}

		/// <summary>
		/// Orders by ascending rank so rank 1 comes first; ranks are not recomputed from scores.
		/// </summary>
		public void Sort()
		{
			items.Sort((LeaderboardItem item1, LeaderboardItem item2) =>
				{
					return item1.rank.CompareTo(item2.rank);
				});
		}

		/// <summary>
		/// Writes a header line with the entry count, then one "i) item" line per entry numbered
		/// from 0.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("Leaderboard entries: ");
			sb.Append(items.Count);
			sb.Append("\n");

			for (int i = 0; i < items.Count; i++)
			{
				sb.Append(i);
				sb.Append(") ");
				sb.Append(items[i].ToString());
				sb.Append("\n");
			}

			return sb.ToString();
		}
	}

	public class LeaderboardItem
	{
		public int rank;
		public string id;
		public string name;
		public int score;
		public DateTime date;

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("Rank: ");
			sb.Append(rank);
			sb.Append(" ID: ");
			sb.Append(id);
			sb.Append(" Name: ");
			sb.Append(name);
			sb.Append(" Score: ");
			sb.Append(score);
			sb.Append(" Date: ");
			sb.Append(date.ToShortDateString());

			return sb.ToString();
		}
	}

	public delegate void LeaderboardCallback(Leaderboard leaderboard);

	#endregion


	#region Properties

	/// <summary>
	/// Loads the "ShareImage" texture from Resources on first use; Unity's object truthiness means
	/// a destroyed texture is reloaded too.
	/// </summary>
	public static Texture2D AppImage
	{
		get
		{
			if (!appImage)
			{
				appImage = Resources.Load<Texture2D>("ShareImage");
			}

			return appImage;
		}
	}

	/// <summary>
	/// Native is resolved to the current score network and checked again by recursion; Twitter and
	/// unknown values log an error and return false.
	/// </summary>
	public static bool IsLoggedIn(SocialNetwork network)
	{
		switch (network)
		{
		case SocialNetwork.Facebook:
			return FacebookUtility.IsLoggedIn;

		case SocialNetwork.Twitter:
			ApplicationUtil.LogError("Twitter network not yet implemented");
			return false;

		case SocialNetwork.GameCenter:
		case SocialNetwork.Google_Play:
			return SocialScoreUtility.IsInitialized;

		case SocialNetwork.Native:
			return IsLoggedIn(ScoreUtility.GetCurrentScoreNetwork());

		default:
			ApplicationUtil.LogError("No valid network found: " + network);
			return false;
		}
	}

	/// <summary>
	/// Dispatch mirrors IsLoggedIn; a value not listed falls through without doing anything.
	/// </summary>
	public static void Logout(SocialNetwork network)
	{
		switch (network)
		{
		case SocialNetwork.Facebook:
			FacebookUtility.Logout();
			break;

		case SocialNetwork.Twitter:
			ApplicationUtil.LogError("Twitter network not yet implemented");
			break;

		case SocialNetwork.GameCenter:
		case SocialNetwork.Google_Play:
			SocialScoreUtility.Logout();
			break;

		case SocialNetwork.Native:
			Logout(ScoreUtility.GetCurrentScoreNetwork());
			break;
		}
	}

	#endregion


	#region Sharing

	private static void OnFacebookShareSuccess()
	{
		ApplicationUtil.Log("Facebook share succeeded");
	}

	private static void OnFacebookShareFailed(string error)
	{
		ApplicationUtil.Log("Facebook share failed: " + error);
	}

	/// <summary>
	/// Uses STORE_SHARE_URL as the link whatever the content holds, with callbacks that only log
	/// the outcome.
	/// </summary>
	public static void ShareFacebook(ShareContent content)
	{
		ShareFacebook(content.linkCaption, content.linkName, STORE_SHARE_URL, content.pictureURL, OnFacebookShareSuccess, OnFacebookShareFailed);
	}

	public static void ShareFacebook(string linkCaption, string linkName, string link, string pictureURL, Complete onComplete, ErrorCallback onError)
	{
		ApplicationUtil.Log("Sharing Facebook status: " + linkCaption + " " + linkName + " " + link + " " + pictureURL);

		ShareUtility.LoginAndShareToFacebook(linkCaption, linkName, link, pictureURL, onComplete, onError);
	}

	/// <summary>
	/// Picks the image variant only when content.image refers to a live texture.
	/// </summary>
	public static void ShareNative(ShareContent content)
	{
		ApplicationUtil.Log("Sharing Native status: " + content.linkCaption + " " + content.message + " " + content.image);

		if (content.image)
		{
			ShareUtility.ShareToNativeWithImage(content.linkCaption, content.message, content.image);
		}
		
		else
		{
			ShareUtility.ShareToNative(content.linkCaption, content.message);
		}
	}

	#endregion


	#region Score requests

	public static void PostScore(int score)
	{
		PostScore(score, null, null);
	}

	/// <summary>
	/// Each logged-in network gets its own post, so both can run. scorePosted is called as soon as
	/// the requests are issued, before any network replies, and the per-network results are only
	/// logged.
	/// </summary>
	public static void PostScore(int score, Complete scorePosted, ErrorCallback error)
	{
		if (IsLoggedIn(SocialNetwork.Facebook))
		{
			ApplicationUtil.Log("Posting Facebook score: " + score);
			FacebookUtility.PostPlayerScore(score, OnFacebookScorePostSucceeded, OnFacebookScorePostFailed);
		}

		if (IsLoggedIn(SocialNetwork.Native))
		{
			ApplicationUtil.Log("Posting native network score " + score);
			SocialScoreUtility.PostPlayerScore(LEADERBOARD_ID, score, OnSocialScorePostSucceeded, OnSocialScorePostFailed);
		}

		if (scorePosted != null)
		{
			scorePosted();
		}
	}

	public static void GetNativeScores(LeaderboardCallback onComplete, ErrorCallback onError)
	{
		ApplicationUtil.Log("Retrieving native scores");

		ScoreUtility.GetLeaderboard(SocialNetwork.Native, onComplete, onError);
	}

	public static void GetFriendsScores(LeaderboardCallback onComplete, ErrorCallback onError)
	{
		ApplicationUtil.Log("Retrieving Facebook scores");

		ScoreUtility.GetLeaderboard(SocialNetwork.Facebook, onComplete, onError);
	}

	#endregion


	#region Rate management

	public static bool CanRateApp()
	{
		return true;
	}

	private static void SaveRatedApp()
	{
		PlayerPrefs.SetInt(APP_RATED_KEY, 1);
	}

	/// <summary>
	/// An unset key reads as 0, so only a saved 1 counts as rated.
	/// </summary>
	private static bool HasRatedApp()
	{
		return PlayerPrefs.GetInt(APP_RATED_KEY, 0) == 1;
	}

	/// <summary>
	/// Stores the callback, then builds and shows the native rate dialog with the store
	/// identifiers; OnRateCompleted receives the dialog result.
	/// </summary>
	public static void RateApp(Complete onCompleted)
	{
		onRatingCompleted = onCompleted;

		MobileNativeRateUs rcDialog = new MobileNativeRateUs("Show Us Some Mo Love", "If you love playing this game show your support by rating us in the app store.", "Yes!", "Later", "No, thanks");
		rcDialog.OnComplete = OnRateCompleted;
		rcDialog.appleId = APPLE_ID;
		rcDialog.SetAndroidAppUrl(ANDROID_URL);
		rcDialog.Start();
	}

	/// <summary>
	/// Logs which choice was made and calls the stored callback whatever the result.
	/// </summary>
	private static void OnRateCompleted(MNDialogResult result)
	{
		ApplicationUtil.Log(result.ToString());
		onRatingCompleted();
	}

	#endregion


	#region Callbacks

	private static void OnFacebookScorePostSucceeded()
	{
		ApplicationUtil.Log("Facebook score post successful");
	}

	private static void OnFacebookScorePostFailed()
	{
		ApplicationUtil.Log("Facebook score post failed");
	}

	private static void OnSocialScorePostSucceeded()
	{
		ApplicationUtil.Log("Native score post successful");
	}

	private static void OnSocialScorePostFailed()
	{
		ApplicationUtil.Log("Native score post failed");
	}

	public delegate void Complete();
	public delegate void ErrorCallback(string error);

	#endregion
}
