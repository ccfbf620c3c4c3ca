/*
 * Checks, piece by piece, the rules the job tests depend on. These are leaderboard merging and
 * sorting, Facebook score parsing, config defaults offline, message rotation, the screen stack and
 * its history, the toggle's graphics, the loader animation, restoring purchases, leaderboard
 * retries, heat-map counting and ad callbacks. Private handlers are invoked directly through Call,
 * and private statics are set through Static, so each rule can be fed inputs that the scenes
 * cannot easily produce. Several tests still load a scene first, because the component under test
 * lives in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Facebook;
using Malee.Hive.UI;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace RunMoRun.Tests
{
    /// <summary>
    /// The rules the barbershop's and the services' jobs rest on.
    /// </summary>
    public class ServiceRuleTests : ServiceTest
    {
        /// <summary>
        /// A Type target calls a static method; any other object calls an instance method on
        /// itself. Only non-public methods are searched, so a public method is not found. If the
        /// name has overloads, GetMethod throws an AmbiguousMatchException.
        /// </summary>
        private static object Call(object target, string method, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke(target is Type ? null : target, args);
        }

        [Fact]
        public void Leaderboard_KeepsTheFirstEntryPerIdAndSortsByRank()
        {
            // Ann's second entry has the same id, "a", so it is dropped and her score stays 30.
            // The null item is ignored, and merging "more" adds Bob. Sorting by rank gives a(1),
            // b(2), c(3), as the assert lists.
            var board = new SocialNetworkUtil.Leaderboard();
            board.Append(3, "c", "Cy", 10, default(DateTime));
            board.Append(1, "a", "Ann", 30, default(DateTime));
            board.Append(2, "a", "Ann again", 99, default(DateTime));
            board.Append((SocialNetworkUtil.LeaderboardItem)null);
            var more = new SocialNetworkUtil.Leaderboard();
            more.Append(2, "b", "Bob", 20, default(DateTime));
            board.Append(more);
            board.Sort();
            Assert.Equal(new[] { "a:30", "b:20", "c:10" }, Enumerable.Range(0, board.Length).Select(i => board[i].id + ":" + board[i].score));

            // the native request gathers the player's own score, the top and the player's range: the player comes twice
            var me = new SocialScoreUtility.SocialScoreScoreData { ID = "me", userName = "Me", rank = 4, score = 7 };
            var top = new SocialScoreUtility.SocialScoreScoreData { ID = "top", userName = "Top", rank = 1, score = 90 };
            // "me" is passed twice, yet the board holds only 2 entries, so the duplicate id is
            // dropped.
            SocialNetworkUtil.Leaderboard native = ScoreUtility.NativeScoresToLeaderboard(new List<SocialScoreUtility.SocialScoreScoreData> { me, top, me });
            native.Sort();
            Assert.Equal(2, native.Length);
            Assert.Equal(("top", "Top", 1, 90), (native[0].id, native[0].name, native[0].rank, native[0].score));
            Assert.Equal(("me", 4, 7), (native[1].id, native[1].rank, native[1].score));
        }

        [Fact]
        public void FacebookScores_ParsedFromTheGraphJsonSortedByScoreAndRanked()
        {
            FacebookUtility.InitializeAndLogin(delegate { }, delegate { });
            List<FacebookUtility.FacebookScoreData> scores = null;
            int failures = 0;
            FacebookUtility.RetrieveFacebookScores(data => scores = data, () => failures++);
            // The callback has already run when this line is reached, so the first result is
            // delivered before RetrieveFacebookScores returns.
            Assert.NotNull(scores);

            // The handler sends its list to the callback given above, so scores is replaced. The
            // "junk" string entry is skipped. The rest are sorted by score, highest first, and
            // ranked 1 to 3: Bob 50, Cy 20, Ann 5.
            Call(typeof(FacebookUtility), "HandleFacebookScoreRetrieved", new FBResult(
                "{\"data\":[{\"score\":5,\"user\":{\"id\":\"1\",\"name\":\"Ann\"}},\"junk\",{\"score\":50,\"user\":{\"id\":\"2\",\"name\":\"Bob\"}},{\"score\":20,\"user\":{\"id\":\"3\",\"name\":\"Cy\"}}]}"));
            Assert.Equal(new[] { "1 Bob 2 50", "2 Cy 3 20", "3 Ann 1 5" }, scores.Select(s => s.rank + " " + s.userName + " " + s.ID + " " + s.score));

            // Three bad answers: an error object, data that is not an array, and a transport error
            // with no body. Each one calls the failure callback once, giving 3.
            Call(typeof(FacebookUtility), "HandleFacebookScoreRetrieved", new FBResult("{\"error\":{}}"));
            Call(typeof(FacebookUtility), "HandleFacebookScoreRetrieved", new FBResult("{\"data\":{}}"));
            Call(typeof(FacebookUtility), "HandleFacebookScoreRetrieved", new FBResult("", "An active access token must be used"));
            Assert.Equal(3, failures);
        }

        [Fact]
        public void Config_AFreshDeviceOfflineHasOnlyTheDefaults()
        {
            try
            {
                // nothing fetched in this run, nothing saved on the device
                Static(typeof(ParseConfig), "current", null);
                // A new folder under the test's own has nothing saved in it, so no cached config
                // exists.
                Host.DataFolder = System.IO.Path.Combine(Host.DataFolder, "fresh");
                Host.Reset();
                Host.Offline = true;
                Assert.False(FetchConfig());
                // With no config at all, the caller's default of 7 comes back and the missing key
                // is logged.
                Assert.Equal(7, ParseUtility.Instance.TryGetData(ParseUtility.COIN_VALUE, 7));
                Assert.Contains("No config entry for: COIN_VALUE", Log);
                ResetMessages();
                // With no messages read, the message is the empty string.
                Assert.Equal(string.Empty, ParseUtility.GetTorravioMessage(false));
            }
            finally
            {
                Host.Offline = false;
                FetchConfig();
            }
        }

        [Fact]
        public void Messages_FirstRequestIsTheFirstMessageThenTheyRotateOrComeAtRandom()
        {
            FetchConfig();
            ResetMessages();
            // Reads the ten configured messages; every one must be non-empty for the rotation
            // check below.
            string[] all = Enumerable.Range(1, 10).Select(i => ParseUtility.Instance.TryGetData("TORRAVIO_MESSAGING_" + i, "")).ToArray();
            Assert.DoesNotContain("", all);

            // The first request returns message 1 whatever the flag. The next 11 non-random
            // requests give messages 2 to 10, then wrap to 1 and 2. After that, random requests
            // return only configured messages.
            Assert.Equal(all[0], ParseUtility.GetTorravioMessage(true));
            Assert.Equal(all.Skip(1).Append(all[0]).Append(all[1]), Enumerable.Range(0, 11).Select(i => ParseUtility.GetTorravioMessage(false)));
            Assert.All(Enumerable.Range(0, 20).Select(i => ParseUtility.GetTorravioMessage(true)), message => Assert.Contains(message, all));
        }

        [Fact]
        public void ScreenCollection_StacksReplacesSwapsAndKeepsTheLastActions()
        {
            Load("Barbershop");
            var screens = Object.FindObjectOfType<ScreenCollection>();
            UIScreen barbershop = screens.Current;
            Assert.IsType<BarbershopScreen>(barbershop);

            // Pushing keeps the screens below shown: with credits on top, barbershop and settings
            // are still active. Two pops return to the barbershop and hide settings.
            SettingsScreen settings = screens.Push<SettingsScreen>();
            screens.Push<CreditsScreen>();
            Assert.True(barbershop.gameObject.activeSelf && settings.gameObject.activeSelf);
            screens.Pop();
            Assert.Same(settings, screens.Current);
            screens.Pop();
            Assert.Same(barbershop, screens.Current);
            Assert.False(settings.gameObject.activeSelf);

            // Swap hides the screen it replaces, unlike Push.
            StoreScreen store = screens.Swap<StoreScreen>();
            Assert.False(barbershop.gameObject.activeSelf);
            AlertPopup alert = screens.Push<AlertPopup>();
            // Replace leaves neither the swapped-in store nor the alert pushed over it shown, and
            // the store no longer counts as active.
            LeaderboardScreen leaderboard = screens.Replace<LeaderboardScreen>();
            Assert.Same(leaderboard, screens.Current);
            Assert.False(store.gameObject.activeSelf || alert.gameObject.activeSelf);
            Assert.False(screens.IsActive(store));

            // the history keeps the last five actions, oldest first
            Assert.Equal(5, screens.History.Length);
            Assert.Equal(new UIScreen[] { settings, screens.GetScreen<CreditsScreen>(), store, alert, leaderboard }, Enumerable.Range(0, 5).Select(i => screens.History[i].screen));
            Assert.Equal(ScreenCollection.ScreenType.Replace, screens.History[4].type);

            // replaced by the screen it shows, it stays shown
            Assert.Same(leaderboard, screens.Replace<LeaderboardScreen>());
            Assert.Same(leaderboard, screens.Current);
            Assert.True(leaderboard.gameObject.activeSelf);
        }

        [Fact]
        public void Toggle_ShowsTheOnGraphicWhenOnAndTheOffGraphicWhenOff()
        {
            // The scene loads without a step, so the graphics can be added before the first frame
            // applies isOn.
            Host.LoadScene("Toggle");
            var toggle = Object.FindObjectOfType<Malee.Hive.UI.Toggle>();
            toggle.onGraphic = SceneKit.Add<Image>("On", toggle.transform);
            toggle.offGraphic = SceneKit.Add<Image>("Off", toggle.transform);
            toggle.isOn = true;
            // One step shows the on graphic and hides the off one.
            Host.Step();
            Assert.True(toggle.onGraphic.gameObject.activeSelf);
            Assert.False(toggle.offGraphic.gameObject.activeSelf);

            // The click flips isOn, and the graphics follow right away.
            Run("click Toggle");
            Assert.False(toggle.isOn);
            Assert.False(toggle.onGraphic.gameObject.activeSelf);
            Assert.True(toggle.offGraphic.gameObject.activeSelf);
        }

        [Fact]
        public void PollingLoader_PlaysItsFramesAtItsRateLoopsAndRestartsWhenShownAgain()
        {
            Host.LoadScene("PollingLoader");
            var loader = Object.FindObjectOfType<PollingLoader>();
            // Each sprite is named f plus its index, so play can read the frame number with
            // Substring(1).
            loader.frames = Enumerable.Range(0, 4).Select(i => { Sprite s = Sprite.Create(SceneKit.Blank.texture, new UnityEngine.Rect(0, 0, 8, 8), Vector2.zero); s.name = "f" + i; return s; }).ToArray();
            Image image = loader.GetComponent<Image>();
            // Steps n times and records the frame shown after each step.
            Func<int, string> play = n => string.Concat(Enumerable.Range(0, n).Select(i => { Host.Step(); return image.sprite.name.Substring(1); }));

            // 30 frames a second at 60 steps a second: two steps a frame; once the playhead passes the last frame it starts over
            Assert.Equal("0112230011", play(10));
            loader.Hide();
            Assert.False(loader.gameObject.activeSelf);
            loader.Show();
            // Showing it again starts over at the same phase: the same "011" as the first three
            // steps.
            Assert.Equal("011", play(3));
        }

        [Fact]
        public void RestorePurchases_AlertsThatTheTransactionsWereRestored()
        {
            Load("Barbershop");
            Run("wait 1", "click SettingsButton");
            var settings = Object.FindObjectOfType<SettingsScreen>();
            // The restore handler is called directly because its button is hidden on Android, as
            // B3 shows.
            Call(settings, "OnRestorePurchasesPress");
            Assert.Contains("[billing] restore: nothing to restore", Log);
            Assert.Contains("AlertText=\"Your transactions were successfully restored!\"", Run("show"));
            // OK closes the alert, and its screen is gone from the view.
            Assert.DoesNotContain("screen AlertPopup", Run("click AlertOk", "show"));
        }

        [Fact]
        public void LeaderboardRetry_RetriesTwiceWhileSignedInThenShowsTheLoginMessage()
        {
            Load("Barbershop");
            Run("wait 1", "click LeaderboardButton", "wait 1", "click Friends", "wait 1");
            var screen = Object.FindObjectOfType<LeaderboardScreen>();

            // The first error logs the retry message, and the retried load brings the player's row
            // back.
            Call(screen, "OnLeaderboardError", "timed out");
            Assert.Contains("Leaderboard Failed, timed out trying again...", Log);
            Assert.Contains("your row: 1. Local Player", Run("wait 0.5", "show"));
            // After the second error retries too, the third gives up and shows the login message.
            Call(screen, "OnLeaderboardError", "timed out");
            Run("wait 0.5");
            Call(screen, "OnLeaderboardError", "timed out");
            Assert.Contains("LeaderboardMessage=\"Login with Facebook to compete against your friends", Run("wait 0.5", "show"));
        }

        [Fact]
        public void HeatMapQuery_AddsCountsToTheObjectOfTheSameTermsOnly()
        {
            // A unique user id keeps rows saved by earlier runs out of these counts.
            string user = Guid.NewGuid().ToString();
            ParseAnalyticsQuery.QueryTerm[] Terms(string world) => new[] { new ParseAnalyticsQuery.QueryTerm("World_Name", world), new ParseAnalyticsQuery.QueryTerm("User", user) };
            var query = new ParseAnalyticsQuery("DeathCounter");
            // "0_3" appears twice in one push and "6_3" comes in two separate pushes for Main
            // Street, so both count 2. The Gym's terms differ, so its "6_3" goes to its own
            // object.
            query.Query(new ParseAnalyticsQuery.QueryItem("Death_Coords", new[] { "0_3", "6_3", "0_3" }), Terms("Main Street"));
            query.Query(new ParseAnalyticsQuery.QueryItem("Death_Coords", new[] { "6_3" }), Terms("Main Street"));
            query.Query(new ParseAnalyticsQuery.QueryItem("Death_Coords", new[] { "6_3" }), Terms("The Gym"));

            IDictionary<string, object> Counts(string world)
            {
                // .Result blocks until the query's task finishes.
                ParseObject found = new ParseQuery<ParseObject>("DeathCounter").WhereEqualTo("World_Name", world).WhereEqualTo("User", user).FirstOrDefaultAsync().Result;
                return found.Get<IDictionary<string, object>>("Death_Coords");
            }
            Assert.Equal((2, 2), ((int)Counts("Main Street")["0_3"], (int)Counts("Main Street")["6_3"]));
            Assert.Equal(new[] { "6_3" }, Counts("The Gym").Keys);
        }

        [Fact]
        public void Ads_CallBackCompletedOnceWhicheverNetworkShowsTheAd()
        {
            AdvertisingUtility.InitializeAdvertising();
            int completed = 0, other = 0;
            for (int i = 0; i < 20; i++)
            {
                // Twenty shows are enough for both networks to serve at least one ad. Each show
                // calls only the completed callback, exactly once.
                AdvertisingUtility.ShowAd(() => other++, () => other++, () => completed++);
            }
            Assert.Equal((20, 0), (completed, other));
            Assert.Contains("[Chartboost] showing rewarded video", Log);
            Assert.Contains("[Unity Ads] showing an ad", Log);
        }
    }
}
