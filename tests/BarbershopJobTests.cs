/*
 * Plays the barbershop's jobs end to end through the host. Each test writes saved data or service
 * state directly, loads the Barbershop scene, then issues player commands such as wait, click and
 * show, and checks the printed view, the log and the saved data. What is set before Load is what
 * the scene reads on its first frame, because the base class gives every test a fresh data folder
 * and a reset engine. The asserts match the printed text literally: screens appear as "screen
 * Name" and fields as name="value".
 */
using System.Linq;
using Facebook;
using UnityEngine;
using Xunit;

namespace RunMoRun.Tests
{
    /// <summary>
    /// The barbershop's jobs (B1..B6), played through the host's Barbershop scene.
    /// </summary>
    public class BarbershopJobTests : ServiceTest
    {
        [Fact]
        public void B1_WorldListShowsLocksStampsProgressAndLoadsAnUnlockedWorld()
        {
            // World 0 is set to Nightmare at half progress and a world is marked as played, then
            // saved, so both the world list and the play button read these values when the scene
            // loads.
            WorldData first = TorravioData.GetWorldData(0);
            first.difficulty = (int)Difficulty.Nightmare;
            first.progress = 0.5f;
            TorravioData.GetGameData().hasPlayedWorld = true;
            TorravioData.Save();
            // A false flag keeps the scene from treating this visit as a return from a completed
            // world. B6 shows that case, where the barber announces the new difficulty instead.
            ApplicationUtil.WorldState.didComplete = false;
            Load("Barbershop");

            // Two seconds of frames let the list and the barber's speech build before show prints
            // them.
            string view = Run("wait 2", "show");
            Assert.Contains("W1 difficulty=\"NIGHTMARE\", W1 coins x=\"4\"", view);
            Assert.Contains("W2 locked=\"The Gym\"", view);
            Assert.Contains("progress W1 progress: 50%", view);
            // World 2 is still locked, so clicking it only makes the barber name the world that
            // unlocks it, and no scene loads.
            Assert.Contains("BarberSays=\"You need to complete Main Street to unlock this.\"", Run("click World2", "wait 0.5", "show"));

            // a world was played before: the coin-boost offer counts down, then the world loads
            Assert.Contains("screen PreLoaderScreen", Run("click World1", "show"));
            // Because hasPlayedWorld is true, the preloader with its coin-boost offer comes first.
            // Five seconds let its countdown run out and World 1 load, after which the save
            // records index 0 as the last played world.
            Run("wait 5");
            Assert.Equal("World 1", Host.CurrentScene);
            Assert.Equal(0, TorravioData.GetGameData().lastPlayedWorld);
        }

        [Fact]
        public void B2_StoreBuysCoinItemsAndMoneyItemsAnswerPurchaseFailed()
        {
            // The store lists only the items set up here, so this must run before the scene loads.
            IAPUtility.InitializeIAPItems();
            TorravioData.User.goldenMos.AddSaved(300, false);
            Load("Barbershop");

            // the store button cycles its items
            string before = Run("wait 1", "show");
            Assert.Contains("StoreButtonCoins=\"300\"", before);
            Assert.Contains("StoreItemName=\"MO EVERYTHING\"", before);
            Assert.Contains("StoreItemName=\"DOUBLE COINS\"", Run("wait 5", "show"));

            string store = Run("click StoreButton", "show");
            Assert.Contains("BankedCoins=\"300\"", store);
            Assert.Contains("shield=\"Shield  250 coins\"", store);

            // 300 banked coins minus the 250 the shield costs leaves 50. The second click then
            // finds 50 below 250 and raises an alert instead of buying.
            Assert.Contains("BankedCoins=\"50\"", Run("click shield", "show"));
            Assert.True(TorravioData.User.powerups.shield.HasValue);
            Assert.Contains("AlertText=\"Not enough coins!\"", Run("click shield", "show"));

            // The open alert is dismissed first. Money items go through billing, which declines
            // unless a test turns paying on (as S4 and S7 do), so golden_mo stays unpurchased.
            Assert.Contains("AlertText=\"Purchase Failed\"", Run("click AlertOk", "click golden_mo", "show"));
            Assert.False(IAPUtility.GetIAPItemFor(IAPUtility.GOLDEN_MO).IsPurchased());

            // "unlock all" offers its one item the same way
            string unlock = Run("click AlertOk", "click StoreClose", "click UnlockAll", "show");
            Assert.Contains("unlock_all_mos=\"Unlock All Mos  $2.99\"", unlock);
            Assert.Contains("AlertText=\"Purchase Failed\"", Run("click unlock_all_mos", "show"));
            // The failed unlock-all purchase leaves the world at index 1 locked.
            Assert.True(TorravioData.GetWorldData(1).locked);
        }

        [Fact]
        public void B3_SettingsSwitchSoundKeepItAndOpenTheLinks()
        {
            // Both start on, so the two clicks must leave both off.
            Settings.Data.musicOn = Settings.Data.soundOn = true;
            FB.Logout();
            Load("Barbershop");
            Run("wait 1", "click SettingsButton", "click MusicButton", "click SoundButton");
            Assert.False(Settings.Data.musicOn || Settings.Data.soundOn);
            // The fallback of 1 would fail these asserts if the keys were never written, so they
            // prove the switched values were saved as 0.
            Assert.Equal(0, PlayerPrefs.GetInt("Settings_MusicOn", 1));
            Assert.Equal(0, PlayerPrefs.GetInt("Settings_SoundOn", 1));

            Assert.Contains("screen CreditsScreen", Run("click CreditsButton", "show"));
            // Clicking the credits screen itself closes it.
            Assert.DoesNotContain("screen CreditsScreen", Run("click CreditsScreen", "show"));
            Run("click PrivacyButton", "click AboutButton", "click LearnMore", "click AboutClose", "click RateButton");
            // Log is read once, after the whole click sequence: the privacy and learn-more buttons
            // print their URLs and the rate button prints its dialog title.
            string log = Log;
            Assert.Contains("[url] https://us.charity.example/privacy", log);
            Assert.Contains("[url] https://www.charity.example/", log);
            Assert.Contains("[dialog] Show Us Some Mo Love", log);

            // Facebook logout shows only when logged in; restore purchases is hidden on Android
            Assert.Contains("no active object named \"FacebookLogout\"", Run("click FacebookLogout"));
            Assert.Contains("no active object named \"RestorePurchases\"", Run("click RestorePurchases"));
            // Once logged in, reopening settings shows the logout button, which then logs the
            // player out.
            FacebookUtility.InitializeAndLogin(delegate { }, delegate { });
            Run("click SettingsClose", "click SettingsButton", "click FacebookLogout");
            Assert.False(FB.IsLoggedIn);
        }

        [Fact]
        public void B4_LeaderboardsRankThePlayerAndShareTheRank()
        {
            // more than any test posts: the service keeps each player's best score of the run
            TorravioData.User.goldenMos.BankValue(2000000000, false);
            Load("Barbershop");

            // The leaderboard gets a second of frames to load, and it prints scores with thousands
            // separators.
            string allTime = Run("wait 1", "click LeaderboardButton", "wait 1", "show");
            Assert.Contains("your row: 1. LocalPlayer", allTime);
            Assert.Contains("2,000,000,000", allTime);
            Run("click LeaderboardShareNative");
            Assert.Contains("I'm ranked 1 on the RUN MO RUN! leaderboards", Log);

            // The friends board spells the player as "Local Player", with a space, while the
            // global board uses "LocalPlayer".
            Assert.Contains("your row: 1. Local Player", Run("click Friends", "wait 1", "show"));

            // a service that cannot sign in: the login message
            FB.Logout();
            // Logged out and offline, the friends board cannot load, so the screen shows its login
            // message instead.
            Host.Offline = true;
            string failed = Run("click LeaderboardClose", "click LeaderboardButton", "wait 1", "click Friends", "wait 1", "show");
            Assert.Contains("LeaderboardMessage=\"Login with Facebook to compete against your friends to become the Mo Champion!\"", failed);
        }

        [Fact]
        public void B5_ShareGoesToFacebookOrTheShareSheetAndIsLogged()
        {
            FB.Logout();
            Load("Barbershop");
            // Sharing while logged out logs in first and then posts, so the caption is checked on
            // the last post.
            Run("wait 1", "click ShareFacebook");
            Assert.True(FB.IsLoggedIn);
            Assert.Equal("RUN MO RUN! A Torravio Foundation Game", FB.Posts.Last()["caption"]);
            Assert.Contains("event SHARED_TO_FACEBOOK", Log);

            Static(typeof(AnalyticsUtility), "LAST_SHARE", -100f);   // no native share within the last minute
            Run("click ShareNative");
            string log = Log;
            Assert.Contains("[share] share sheet: RUN MO RUN! A Torravio Foundation Game | I'm changing the face of men's health", log);
            Assert.Contains("event SHARED_TO_NATIVE", log);
        }

        [Fact]
        public void B6_BarberSaysTheTorravioMessagesOrTheNewDifficulty()
        {
            // With the config fetched and the messages reset, the first message request returns
            // the first configured message.
            FetchConfig();
            ResetMessages();
            ApplicationUtil.WorldState.didComplete = false;
            Load("Barbershop");
            Assert.Contains("BarberSays=\"Welcome to the Barbershop! Pick a Mo and run!\"", Run("wait 1.5", "show"));

            // back from a completed world whose difficulty rose
            WorldDefinition world = Resources.Load<WorldDefinition>("World Definitions/World 1");
            // A fresh state loaded, marked as completed, with world 0 raised to Hard, stands for a
            // finished run whose difficulty rose. Going back to the barbershop should then
            // announce the new level and its coin multiplier.
            var state = new WorldState(world);
            ApplicationUtil.LoadWorld(state);
            state.didComplete = true;
            TorravioData.GetWorldData(0).difficulty = (int)Difficulty.Hard;
            ApplicationUtil.LoadBarbershop();
            Assert.Contains("BarberSays=\"Main Street is now HARD! Coins x2\"", Run("wait 1.5", "show"));
        }
    }
}
