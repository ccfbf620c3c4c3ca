/*
 * Main hub screen. Once ApplicationUtil finishes initializing, it sets sound, starts the music and
 * wires the settings and leaderboard buttons. Start scrolls the world list to the last played
 * world and shows a completion or difficulty message. When that message closes, the screen scrolls
 * to the next world. Showing and focusing it restore its default share content, because
 * LeaderboardScreen clears or replaces that content. LoadWorld either loads directly or goes
 * through PreLoaderScreen.
 */
using UnityEngine;
using Malee.Hive.Components;
using UnityEngine.UI;

public class BarbershopScreen : BaseScreen {
	public BarberStoreButton barberStoreButton;
	public Button settingsButton;
	public Button leaderboardButton;
	public BarbershopMessage message;
	public WorldSelect worldSelect;

	/// <summary>
	/// Index of the world to scroll to after the message closes; -1 means none.
	/// </summary>
	private int showCompletionWorld = -1;

	protected override void Awake()
	{
		base.Awake();
		ApplicationUtil.Initialize(OnInitialized);
		message.OnClosed += OnMessageClosed;
	}

	protected override void Start()
	{
		base.Start();
		worldSelect.canUpdate = true;
		int world = TorravioData.GetGameData().lastPlayedWorld;
		if(world >= 0 && world < worldSelect.items.Length)
		{
			// The true argument makes this first scroll differ from the one in OnMessageClosed,
			// which passes false.
			worldSelect.ScrollTo(worldSelect.items[world], true);
		}

		showCompletionWorld = -1;
		if (ApplicationUtil.WorldState.didComplete)
		{
			if(ApplicationUtil.WorldState.DifficultyChanged(ApplicationUtil.WorldState.world))
			{
				// With lastPlayedWorld 2 this is 3, and OnMessageClosed scrolls there only if 3 is
				// below items.Length.
				showCompletionWorld = world + 1;
				message.ShowLevelDifficulty(ApplicationUtil.WorldState.world.displayName, ApplicationUtil.WorldState.world.GetDifficulty());
			}
			else
			{
				message.ShowLevelComplete();
			}
		}
		else if(!message.ShowMessage(randomMessage))
		{
		}

		// The static flag persists across instances, so only the first Start in a run passes false
		// to ShowMessage and later ones pass true.
		randomMessage = true;
	}

	private static bool randomMessage = false;

	private void OnInitialized()
	{
		Settings.UpdateSound();
		ApplicationUtil.PlayMusic("BarberShop_Intro");
		settingsButton.onClick.AddListener(OnSettingsClick);
		leaderboardButton.onClick.AddListener(OnLeaderboardClick);
	}

	public override void OnShow() {
		base.OnShow();
		barberStoreButton.Refresh();
		UpdateShareContent();
	}

	private void OnMessageClosed()
	{
		// Unsubscribing here means the scroll runs at most once per screen instance.
		message.OnClosed -= OnMessageClosed;
		if(showCompletionWorld >= 0 && showCompletionWorld < worldSelect.items.Length)
		{
			worldSelect.ScrollTo(worldSelect.items[showCompletionWorld], false);
		}
	}

	public override void OnFocus() {
		base.OnFocus();
		UpdateShareContent();
		// BroadcastMessage reaches this object and its children; DontRequireReceiver avoids errors
		// when none handle it.
		gameObject.BroadcastMessage("OnBarbershopFocus", SendMessageOptions.DontRequireReceiver);
	}

	public override void OnLostFocus() {
		base.OnLostFocus();
		gameObject.BroadcastMessage("OnBarbershopLostFocus", SendMessageOptions.DontRequireReceiver);
	}

	public void LoadWorld(WorldDefinition worldToLoad)
	{
		// An active coin boost or a player who has never played a world loads straight away;
		// otherwise the coin boost offer screen is shown first.
		if (TorravioData.User.coinBoost.HasValue || !TorravioData.GetGameData().hasPlayedWorld)
		{
			ApplicationUtil.LoadWorld(new WorldState(worldToLoad));
		}
		else
		{
			GetScreen<PreLoaderScreen>().Show(worldToLoad);
		}
	}

	private void UpdateShareContent()
	{
		ShareButton.SetContent(new ShareContent{
			linkName    = "Join me and take a run at changing the face of men's health.",
			linkCaption = "RUN MO RUN! A Torravio Foundation Game",
			link        = "http://www.rungame.example",
			pictureURL  = "http://images.studio.example/run-mo-run.jpg",
			message     = "I'm changing the face of men's health, one jump at a time! http://www.rungame.example",
			image = SocialNetworkUtil.AppImage
		});
	}

	private void OnSettingsClick()
	{
		GetScreen<SettingsScreen>().Push();
	}

	private void OnLeaderboardClick()
	{
		GetScreen<LeaderboardScreen>().Push();
	}
}
