/*
 * Shows the all-time or friends leaderboard as a list of pooled HighScoreItem rows. OnShow clears
 * score caches and requests the all-time board after a 0.2 second delay. Each request clears the
 * list and highlights the matching tab. Results then arrive through OnLeaderboardData or
 * OnLeaderboardError. Errors retry up to twice while the matching service is ready, then show a
 * login message. The loading flag blocks tab presses until a request finishes or gives up.
 * Successful loads also set the share content to include the user's rank.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Malee.Hive.Components;
using UnityEngine.UI;
using DG.Tweening;

public class LeaderboardScreen : BaseScreen {
    public Button closeButton;
	public VerticalLayoutGroup list;
	public ScrollRect scrollRect;
	public GameObject shareGroup;
	public Text message;
	public GenericButton friendsButton;
	public GenericButton allTimeButton;
	public PollingLoader loader;

	/// <summary>
	/// Failures for the current board type; reset only when the type changes, so retries of the
	/// same type accumulate.
	/// </summary>
	private int fails;
	private bool loading;

	private Leaderboard type;
	private List<HighScoreItem> items;
	private GenericButton current;

	protected override void Awake()
	{
		base.Awake();
		items = new List<HighScoreItem>();
		friendsButton.Button.onClick.AddListener(OnFriendsPress);
		allTimeButton.Button.onClick.AddListener(OnAllTimePress);
        closeButton.onClick.AddListener(OnClosePress);
	}

	public override void OnShow() {
		ScoreUtility.ClearScoreCaches();
		base.OnShow();
		// None differs from every real type, so the first ShowLeaderboard resets fails.
		type = Leaderboard.None;
		fails = 0;
		loading = true;
		loader.Show();
		shareGroup.SetActive(false);
		message.gameObject.SetActive(false);
		ShareButton.ClearContent();
		
		DOVirtual.DelayedCall(0.2f, () =>
		{
			ShowLeaderboard(Leaderboard.AllTime);
		});
	}

	public override void OnHide()
	{
		base.OnHide();
		ClearList();
	}

	private void ShowLeaderboard(Leaderboard type)
	{
		ClearList();
		ApplicationUtil.Log("**** Show Leaderboard: " + type + " ****");
		loading = true;
		loader.Show();
		message.gameObject.SetActive(false);
		// Comparing against the field lets retries keep their failure count while a tab switch
		// starts fresh.
		if(this.type != type)
		{
			this.type = type;
			fails = 0;
		}
		
		if(type == Leaderboard.Friends) {
			SocialNetworkUtil.GetFriendsScores(OnLeaderboardData, OnLeaderboardError);
		}
		else {
			SocialNetworkUtil.GetNativeScores(OnLeaderboardData, OnLeaderboardError);
		}

		if(current != null)
		{
			current.TurnOff();
		}
		current = GetButtonForType(type);
		current.TurnOn();

		// A value of 1 scrolls a ScrollRect to the top.
		scrollRect.verticalNormalizedPosition = 1;
	}

	private GenericButton GetButtonForType(Leaderboard type)
	{
		switch(type)
		{
		case Leaderboard.AllTime:
			return allTimeButton;
		case Leaderboard.Friends:
			return friendsButton;
		}
		return null;
	}

	private void ClearList()
	{
		// Despawns rows back to the pool from last to first, then empties the list.
		int index = items.Count;
		while(--index > -1)
		{
			SpawnManager.Instance.Despawn(items[index]);
		}
		items.Clear();
	}

	private void OnLeaderboardError(string error) {
		loader.Hide();
		// Trace: the first error has fails 0 and retries, the second has fails 1 and retries, the
		// third has fails 2 and shows the message, giving three attempts in total. The increment
		// below runs before the delayed retry fires. loading stays true during retries, so tab
		// presses are ignored.
		if(fails < 2 && CanTryLoadAgain(type)) {
			ApplicationUtil.LogWarning("Leaderboard Failed, " + error + " trying again...");
			DOVirtual.DelayedCall(0.2f, () =>
			{
				ShowLeaderboard(type);
			});
		}
		else {
			loading = false;
			message.gameObject.SetActive(true);
			message.text = GetLoginMessage(type);
		}
		fails++;
	}

	private string GetLoginMessage(Leaderboard type)
	{
		switch(type)
		{
		case Leaderboard.Friends:
			return "Login with Facebook to compete against\nyour friends to become the Mo Champion!";
		case Leaderboard.AllTime:
			return "Login with Google Play Services and\nbecome the Mo Champion of the world!";
		default:
			return string.Empty;
		}
	}

	private bool CanTryLoadAgain(Leaderboard type)
	{
		switch(type)
		{
		case Leaderboard.Friends:
			return FacebookUtility.IsLoggedIn;
		case Leaderboard.AllTime:
			return SocialScoreUtility.IsInitialized;
		}
		return false;
	}

	private void OnLeaderboardData(SocialNetworkUtil.Leaderboard leaderboard) {
		loading = false;
		loader.Hide();
		shareGroup.SetActive(true);
		leaderboard.Sort();
		
		int i = 0;
		int l = leaderboard.Length;
		for(; i < l; i++) {
			SocialNetworkUtil.LeaderboardItem data = leaderboard[i];
			// Ranks below 1 are clamped to 1. Ranks 1 to 3 get a trophy, taken from
			// trophySprites[rank-1], so at least three sprites are needed.
			int rank = Mathf.Max(1, data.rank);
			
			HighScoreItem item = SpawnManager.Instance.Spawn<HighScoreItem>(UIType.HighScoreItem);
			item.trophy.gameObject.SetActive(rank <= 3);
			item.nameId.text = rank + ". " + data.name;
			// n0 groups thousands with no decimals, for example 12345 becomes "12,345" in an
			// English culture.
			item.goldenMos.text = string.Format("{0:n0}", data.score);
			
			// Reads the active state set just above: trophy rows get a left padding of 20 and
			// other rows 40.
			if(item.trophy.isActiveAndEnabled)
			{
				item.trophy.sprite = item.trophySprites[rank-1];
				item.prefix.padding = new RectOffset(20, 0, 0, 0);
			}
			else
			{
				item.prefix.padding = new RectOffset(40, 0, 0, 0);
			}

			// Passing false keeps the row's local layout values instead of its world position.
			item.transform.SetParent(list.transform, false);
			items.Add(item);
			
			bool isCurrent = false;
			if(type == Leaderboard.AllTime)
			{
				// The user's ID comes from the service matching the board type, and the matching
				// row is tinted and its rank stored.
				isCurrent = data.id.Equals(SocialScoreUtility.CurrentUserID);
			}
			else
			{
				isCurrent = data.id.Equals(FacebookUtility.CurrentUserID);
			}
			
			if(isCurrent) {
				item.background.color = item.userColor;
				ScoreUtility.CurrentUserRank = rank;
			}
			else {
				item.background.color = item.defaultColor;
			}
		}
		
		// Uses the rank ScoreUtility holds, which this method writes only when the user's row
		// appears.
		int currentRank = ScoreUtility.CurrentUserRank;
		string msg = currentRank > 0
			? "I'm ranked " + currentRank + " on the RUN MO RUN! leaderboards. Doin' good for Torravio!"
			: "I'm changing the face of men's health, one jump at a time!";
		ShareButton.SetContent(new ShareContent{
			linkName    = msg,
			linkCaption = "RUN MO RUN! A Torravio Foundation Game",
			link        = "http://www.rungame.example",
			pictureURL  = string.Empty,
			message     = msg + " http://www.rungame.example",
			image = SocialNetworkUtil.AppImage
		});
	}

	private void OnFriendsPress()
	{
		// Ignored while a request or retry is pending.
		if(!loading) {
			ShowLeaderboard(Leaderboard.Friends);
		}
	}

	private void OnAllTimePress()
	{
		if(!loading) {
			ShowLeaderboard(Leaderboard.AllTime);
		}
	}

    private void OnClosePress()
    {
        Pop();
    }

	private enum Leaderboard {
		None,
		AllTime,
		Friends
	}
}
