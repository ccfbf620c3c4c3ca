/*
 * ServiceTest adds helpers for the services' shared state to the host test base. Log reads
 * everything printed. Until and FetchConfig step frames until a condition holds or the remote
 * config answers. ResetMessages and Static write private static fields by reflection.
 * ServiceJobTests then drives the services' jobs through scenes: the cached config offline,
 * analytics and the heat map, rewarded ads, the coin doubler, leaderboard posting, the SDK check
 * scenes, saving across a restart, and the snapping world list. Tests that turn billing's paying
 * on do it inside try/finally, so the next test sees declining billing again.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Facebook;
using GooglePlayBilling;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

namespace RunMoRun.Tests
{
    /// <summary>
    /// A test of the game's services: what it needs of their shared state, set explicitly.
    /// </summary>
    public abstract class ServiceTest : HostTest
    {
        /// <summary>
        /// Reads the writer that HostTest put in place of the console, so it holds everything since
        /// the test's constructor ran.
        /// </summary>
        protected string Log => printed.ToString();

        /// <summary>
        /// Checks the condition before each step and allows seconds × 60 steps. With the default 10
        /// seconds, that is 600 steps before it gives up and returns false. A condition that
        /// already holds returns true without stepping. Unlike FetchConfig it never sleeps, so it
        /// cannot wait on work done on other threads.
        /// </summary>
        protected static bool Until(Func<bool> condition, float seconds = 10)
        {
            for (int frames = (int)(seconds * 60); !condition(); frames--)
            {
                if (frames == 0) { return false; }
                Host.Step();
            }
            return true;
        }

        /// <summary>
        /// Runs ParseUtility's fetch of the remote config (the app's start does it once; Host.Reset took its object);
        /// whether it succeeded.
        /// </summary>
        protected static bool FetchConfig()
        {
            // Null means no answer yet. The success callback sets true and the error callback sets
            // false.
            bool? fetched = null;
            ParseUtility.InitializeParse(() => fetched = true, error => fetched = false);
            // Parse's answer comes through a task continuation on the thread pool: frames run until it is in
            for (int frames = 0; !fetched.HasValue; frames++)
            {
                // 3000 frames with a 1 ms sleep after each put a bound on the wait, so a config
                // that never arrives fails the test instead of hanging it.
                Assert.True(frames < 3000, "the config never came");
                Host.Step();
                Thread.Sleep(1);
            }
            // False only means the error callback ran. S1 shows that an offline fetch still falls
            // back to the cached config.
            return fetched.Value;
        }

        /// <summary>
        /// ParseUtility's messages as at the start of a run: none read yet, the first request to come.
        /// </summary>
        protected static void ResetMessages()
        {
            // The field names must match the private statics exactly. If a name is wrong, GetField
            // returns null and SetValue throws a NullReferenceException.
            Static(typeof(ParseUtility), "TORRAVIO_MESSAGES", null);
            Static(typeof(ParseUtility), "isFirstRequest", true);
            Static(typeof(ParseUtility), "torravioMessageIndex", 0);
        }

        protected static void Static(Type type, string field, object value)
        {
            // Only non-public static fields are searched, so public or instance fields with these
            // names are not found.
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        /// <summary>
        /// Ids that IAPUtility does not know are loaded from the Free Items resources instead.
        /// </summary>
        protected static IAPItem Item(string id) => IAPUtility.GetIAPItemFor(id) ?? Resources.Load<IAPItem>("Free Items/" + id);
    }

    /// <summary>
    /// The services' and parts' jobs (S1..S8), through the host's scenes.
    /// </summary>
    public class ServiceJobTests : ServiceTest
    {
        [Fact]
        public void S1_RestartedOfflineTheCachedConfigGivesTheBarbersMessages()
        {
            // The fetch runs online first so that a config is saved on the device.
            Assert.True(FetchConfig());
            ResetMessages();
            ApplicationUtil.WorldState.didComplete = false;

            // the device restarts offline: only the config cached on it is left
            Host.Quit();
            // Quit and Reset drop the running objects, and clearing ParseConfig.current removes
            // the config held in memory. The only config left is the one saved on disk.
            Host.Reset();
            Static(typeof(Parse.ParseConfig), "current", null);
            Host.Offline = true;
            Assert.False(FetchConfig());
            Assert.Contains("Parse: Not Connected to Internet. Using Cached Config.", Log);
            // The default passed is 0, so a 4 can only come from the cached config.
            Assert.Equal(4, ParseUtility.Instance.TryGetData(ParseUtility.MULTIPLIER_INCREMENT_2, 0));

            Load("Barbershop");
            Assert.Contains("BarberSays=\"Welcome to the Barbershop! Pick a Mo and run!\"", Run("wait 1.5", "show"));
        }

        [Fact]
        public void S2_WorldEventsReachAnalyticsAndTheHeatMapCountsDeathsAndPowerUps()
        {
            FetchConfig();
            Load("World 1");
            Run("wait 1");
            // One second into World 1, the start-of-game event has reached analytics with the
            // world's name.
            Assert.Contains("[Unity Analytics] event START_GAME {CHECKPOINT_DIFFICULTY: None, WORLD_NAME: Main Street", Log);

            // the heat-map tool: a left click is a death there, a right click a power-up bought; pushed at most every 30 s
            Load("ParseHeatMap");
            // Each wait of 31 s passes the 30 s push gap. The second right click, after the second
            // wait, goes out in a push whose shield count is 2, so the count includes the first
            // right click.
            Run("wait 31", "mouse 0 100 200", "mouse 1 100 200", "wait 31", "mouse 1 100 200");
            Assert.Contains("Parse analytics DeathCounter Death_Coords: 99_198=1", Log);
            Assert.Contains("Parse analytics PowerUpCounter Power_Up_Counts: 0_Shield=2", Log);
        }

        [Fact]
        public void S3_AnAdPaysThePowerUpOffersCoins()
        {
            FetchConfig();
            Load("World 1");
            // The start popup has to be up before its shield button can be clicked.
            Assert.True(Until(() => GameUI.GetScreen<StartPopup>().gameObject.activeInHierarchy));
            // Fresh data holds no coins, so clicking shield offers a video for coins instead of
            // buying.
            Assert.Contains("PowerAdPopup: text=\"Not enough coins for Shield! Watch a video and get 100 coins.\"", Run("wait 0.5", "click shield", "show"));
            Run("click watchButton");
            // Either ad network may serve the video, so the pattern accepts either one's line.
            Assert.Matches(@"\[(Chartboost\] showing rewarded video|Unity Ads\] showing an ad)", Log);
            // The saved coins go from the fresh data's none to the 100 that the watched ad pays.
            Assert.Equal(100, TorravioData.User.goldenMos.Saved);
        }

        [Fact]
        public void S4_CoinDoublerUnpaidLoadsTheWorldPaidBoostsTheCoins()
        {
            IAPUtility.InitializeIAPItems();
            TorravioData.GetGameData().hasPlayedWorld = true;
            TorravioData.Save();
            Load("Barbershop");
            // With a world already played, clicking World1 brings up the preloader's coin-doubler
            // offer. The declined payment still lets the world load, and it leaves the boost
            // unset.
            Run("wait 1", "click World1", "click BuyCoinDoubler", "wait 0.1");
            Assert.Contains("[billing] purchase coin_doubler: Payment declined", Log);
            Assert.Equal("World 1", Host.CurrentScene);
            Assert.False(TorravioData.User.coinBoost.HasValue);

            Load("Barbershop");
            try
            {
                BillingService.SetPaying(true);
                // Paying on, the store purchase goes through billing and reports the product,
                // price and currency to analytics.
                Run("wait 1", "click StoreButton", "click coin_doubler");
            }
            finally { BillingService.SetPaying(false); }
            Assert.Contains("event PURCHASED_IAP {PRODUCT: coin_doubler, PRICE: 1.99, CURRENCY: USD}", Log);
            Assert.Equal(2, TorravioData.User.coinBoost.valueInt);
            // With a boost already owned, clicking World1 skips the preloader and loads the world
            // directly.
            Assert.DoesNotContain("PreLoaderScreen", Run("click StoreClose", "click World1", "show"));
            Assert.Equal("World 1", Host.CurrentScene);
        }

        [Fact]
        public void S5_ACheckpointPostsTheScoreToBothLeaderboards()
        {
            // Both the social service and Facebook are signed in, so the checkpoint can post to
            // both leaderboards.
            Social.localUser.Authenticate(null);
            FacebookUtility.InitializeAndLogin(delegate { }, delegate { });
            TorravioData.User.goldenMos.BankValue(3000000, false);
            Load("World 1");
            // Allows up to 15 seconds for the player to run past x = 18.5 before the tap.
            Assert.True(Until(() => WorldObject.Instance.player.transform.position.x > 18.5f, 15));
            Run("tap");
            // The reported score equals the 3,000,000 coins banked above.
            Assert.True(Until(() => Log.Contains("[Social] score 3000000 reported"), 5), "no score at the checkpoint");
            Assert.Contains("[Facebook] score 3000000 stored", Log);

            // Asks for up to 10 entries from rank 1, over all time and all players.
            var request = new LeaderboardRequest(SocialNetworkUtil.LEADERBOARD_ID, 10, 1, TimeScope.AllTime, UserScope.Global);
            Assert.True(Until(() => request.IsCompleted));
            Assert.Equal(("LocalPlayer", 1), (request.Leaderboard[0].id, request.Leaderboard[0].rank));
            // The comparison is at least, not equal, because an earlier test in the same run may
            // have posted more.
            Assert.True(request.Leaderboard[0].score >= 3000000);   // the player's best of the run
        }

        [Fact]
        public void S6_SdkCheckScenesRunToTheEnd()
        {
            // Each SDK check scene is paired with a line it prints near its end, and each gets one
            // second of frames.
            foreach (var (scene, last) in new[] {
                ("FacebookTests", "[Facebook] logged out"), ("AdvertisingTests", "CB Ad completed!"),
                ("SocialScoringTests", "[Social] leaderboard YOUR_LEADERBOARD_ID:"), ("ScoreUtilityTests", "Got native leaderboard:"),
                ("GooglePlayUnitTests", "Fetched leaderboards:") })
            {
                Load(scene);
                Run("wait 1");
                Assert.Contains(last, Log);
            }
        }

        [Fact]
        public void S7_CoinsWorldsPurchasesAndSettingsSurviveARestart()
        {
            IAPUtility.InitializeIAPItems();
            Settings.Data.musicOn = true;
            TorravioData.User.goldenMos.AddSaved(300, false);
            Load("Barbershop");
            try
            {
                BillingService.SetPaying(true);
                // Golden_mo is paid through billing, the shield costs 250 of the 300 coins, and
                // music is switched off.
                Run("wait 1", "click StoreButton", "click golden_mo", "click shield", "click StoreClose", "click SettingsButton", "click MusicButton");
            }
            finally { BillingService.SetPaying(false); }

            // A restart: the engine is reset, Settings gets a fresh data object so nothing stays
            // in memory, and the data, settings and items are loaded again from the saved folder.
            Host.Quit();
            Host.Reset();
            Settings.Data = new Settings.SettingsData();
            TorravioData.Load();
            Settings.Load();
            IAPUtility.InitializeIAPItems();

            Load("Barbershop");
            string view = Run("wait 1", "show");
            // 300 − 250 = 50 coins are still there after the restart.
            Assert.Contains("StoreButtonCoins=\"50\"", view);
            // World 5 shows by its name, not as locked.
            Assert.Contains("W5 name=\"The Rooftops\"", view);
            Assert.True(TorravioData.User.powerups.shield.HasValue);
            Assert.True(Item(IAPUtility.GOLDEN_MO).IsPurchased());
            Assert.False(Settings.Data.musicOn);
        }

        [Fact]
        public void S8_DraggedWorldListSnapsToAWorldAndSwitchesTheChair()
        {
            // Every world is unlocked, so the list can snap to any of them.
            TorravioData.UnlockAllWorlds();
            TorravioData.Save();
            Load("Barbershop");
            // Dragging 200 up moves the list, and two seconds let inertia, elastic return and
            // snapping settle.
            Run("wait 1", "drag WorldList 0 200", "wait 2");
            var list = UnityEngine.Object.FindObjectOfType<Malee.Hive.UI.ScrollList>();

            Assert.Equal(1, list.Index);
            // Checked to 2 decimal places.
            Assert.Equal(0.75f, list.verticalNormalizedPosition, 2);
            string view = Run("show");
            Assert.Contains("Chair=\"Barber chair 2\"", view);
            // Only the chair of the world at index 1 is shown.
            Assert.DoesNotContain("Barber chair 1", view);

            // a short flick carries the list on to the world its speed points at
            Run("drag WorldList 0 -120", "wait 2");
            Assert.Equal(0, list.Index);
            // a typo in a number is told, not thrown
            Assert.Contains("usage: drag NAME DX DY", Run("drag WorldList 0 x"));
        }
    }
}
