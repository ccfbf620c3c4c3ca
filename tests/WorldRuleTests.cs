/*
 * Checks the separate rules that the World 1 runs depend on, mostly as worked tables or single
 * calls. These cover difficulty clamping, which checkpoints open per difficulty, power-up add and
 * remove, banking of coins, purchases and the billing answers, the bounce parabola, the start
 * countdown, and the checkpoint offer. Tests that need the scene load it through the shared
 * WorldTest helpers. The others call the data and purchase code directly and often reload the save
 * to confirm the results were written.
 */
using System.Linq;
using GooglePlayBilling;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RunMoRun.Tests
{
    /// <summary>
    /// The rules the world jobs rest on: difficulty, checkpoints, power-ups, coins, purchases, the bounce parabola, popups.
    /// </summary>
    public class WorldRuleTests : WorldTest
    {
        /// <summary>
        /// Free items are loaded as resources from the Free Items folder by their id.
        /// </summary>
        private static IAPItem Free(string id) => Resources.Load<IAPItem>("Free Items/" + id);

        /// <summary>
        /// Lists each world's locked flag in TorravioData.Worlds order, so an index here is a world
        /// index.
        /// </summary>
        private static bool[] Locked => TorravioData.Worlds.Select(w => w.locked).ToArray();

        [Fact]
        public void WorldData_ClampsTheDifficultyAndGivesItsRatioAndTheConfigsCoinMultiplier()
        {
            // Each case gives a saved difficulty and its expected clamped difficulty, ratio and
            // coin multiplier. For example, -1 clamps to None, 9 clamps to Nightmare, and Hard
            // gives a ratio of 0.5 and a multiplier of 2.
            var cases = new (int saved, Difficulty difficulty, float ratio, int multiplier)[]
            {
                (-1, Difficulty.None, 0, 1), (1, Difficulty.Easy, 0, 1), (2, Difficulty.Hard, 0.5f, 2), (3, Difficulty.Nightmare, 1, 4), (9, Difficulty.Nightmare, 1, 4)
            };
            foreach (var c in cases)
            {
                var world = new WorldData { difficulty = c.saved };
                Assert.Equal(c.difficulty, world.GetDifficulty());
                Assert.Equal(c.ratio, world.DifficultyRatio);
                Assert.Equal(c.multiplier, world.CoinMultiplier);
            }
        }

        [Fact]
        public void CheckPoint_OpensAllOnEasyEveryOtherOnHardOnlyTheLastOnNightmareAndTheSavedOneIsTheSpawn()
        {
            // Each open string has one character per level, with + for an open checkpoint. For
            // example, Hard's "+-+" opens levels 0 and 2.
            var cases = new (Difficulty difficulty, int saved, string open)[]
            {
                (Difficulty.Easy, -1, "+++"), (Difficulty.Hard, -1, "+-+"), (Difficulty.Nightmare, -1, "--+"), (Difficulty.Hard, 1, "+-+"), (Difficulty.Nightmare, 0, "--+")
            };
            foreach (var c in cases)
            {
                LoadWorld(c.saved, (int)c.difficulty);
                LevelObject[] levels = WorldObject.Instance.levels;
                for (int i = 0; i < levels.Length; i++)
                {
                    Assert.Equal(c.open[i] == '+', levels[i].Checkpoint.IsOpen);
                    // The saved checkpoint stays open but is not enabled again, since the runner
                    // spawns there.
                    Assert.Equal(c.open[i] == '+' && i != c.saved, levels[i].Checkpoint.IsEnabled);
                }
                Assert.Same(c.saved < 0 ? null : levels[c.saved].Checkpoint, GameSession.checkpoint);
                // Only the first two levels' checkpoints are counted, so Hard's "+-+" gives one
                // marker on the progress bar.
                Assert.Equal(c.open.Take(2).Count(o => o == '+'), Screen<GameScreen>().progressBar.GetComponentsInChildren<Image>().Count(i => i.name.StartsWith("Checkpoint")));
            }
        }

        [Fact]
        public void PlayerPowerups_AddsOnlyWhatIsNotOnAndRemovesIt_TripleJumpAllowsAThirdJump()
        {
            Play();
            PlayerPowerups powers = player.Powerups;
            Assert.True(new[] { PowerupType.Shield, PowerupType.CoinMagnet, PowerupType.TripleJump }.All(powers.CanAdd));

            powers.Add(PowerupType.Shield, 2);
            powers.Add(PowerupType.CoinMagnet, 0.5f);
            powers.Add(PowerupType.TripleJump, 1);
            Assert.False(new[] { PowerupType.Shield, PowerupType.CoinMagnet, PowerupType.TripleJump }.Any(powers.CanAdd));
            // One hit against the shield added with a count of 2 leaves it still up.
            powers.shield.AbsorbHit();
            Assert.True(powers.HasProtectiveShieldRaw);
            Assert.Equal(0.5f, powers.MagnetStrength);

            TapAt(2);
            Run("wait 0.1", "tap", "wait 0.2");
            Assert.Equal(Player.State.DoubleJumping, player.CurrentState);
            Assert.True(Body.velocity.y < 10);
            Run("tap", "wait 0.05");
            // With triple jump on, a third tap while double jumping lifts the vertical speed from
            // below 10 to above 12.
            Assert.True(Body.velocity.y > 12);

            powers.Remove(PowerupType.Shield);
            powers.Remove(PowerupType.CoinMagnet);
            powers.Remove(PowerupType.TripleJump);
            Assert.False(powers.HasProtectiveShieldRaw);
            // The shield cannot be re-added right after removal but can be 0.4 seconds later,
            // while the magnet can be added again at once.
            Assert.False(powers.CanAdd(PowerupType.Shield));
            Assert.True(powers.CanAdd(PowerupType.CoinMagnet));
            Assert.Equal(2, powers.allowedJumps);
            Run("wait 0.4");
            Assert.True(powers.CanAdd(PowerupType.Shield));
        }

        [Fact]
        public void GoldenMos_BanksTheBoostedSessionIntoTheSavedAndLifetimeCoinsAndKeepsThemButNotTheSession()
        {
            GoldenMos coins = TorravioData.User.goldenMos;
            int changes = 0;
            coins.OnChanged += _ => changes++;
            coins.AddSaved(100, false);
            TorravioData.User.coinBoost.Set(true, 2, false);

            // With the boost of 2, 5 session coins count as 10. TotalSession adds the 100 banked
            // coins to give 110.
            coins.AddSession(5, true, false);
            Assert.Equal(10, coins.session);
            Assert.Equal(110, coins.TotalSession);
            coins.BankSession();
            // Banking moves the session into Saved, giving 110, but TotalSaved grows only by the
            // banked 10, not by the earlier direct 100.
            Assert.Equal((110, 0, 10), (coins.Saved, coins.session, coins.TotalSaved));
            coins.UseSaved(30, false);
            coins.AddSession(3, false, false);
            Assert.Equal((80, 10), (coins.Saved, coins.TotalSaved));
            // Exactly two change notifications are expected across these calls.
            Assert.Equal(2, changes);

            TorravioData.Load();
            GoldenMos saved = TorravioData.User.goldenMos;
            // After reloading the save, the banked totals persist while the session starts at 0.
            Assert.Equal((80, 0, 10), (saved.Saved, saved.session, saved.TotalSaved));
        }

        [Fact]
        public void PurchaseItem_GivesTheCoinBoostPowerUpAdCoinsAndAConsumableCheckpointAndSavesThem()
        {
            IAPUtility.PurchaseItem("coin_doubler");
            IAPUtility.PurchaseItem(Free("shield"));
            IAPUtility.PurchaseItem(Free("coins_ad"));
            IAPUtility.PurchaseItem("remove_ads");

            UserData user = TorravioData.User;
            Assert.Equal(2, GameSession.coinMultiplier);
            Assert.True(user.powerups.shield.HasValue);
            Assert.False(user.powerups.coinMagnet.HasValue);
            // The coins_ad item adds 100 to both the banked and the lifetime totals.
            Assert.Equal((100, 100), (user.goldenMos.Saved, user.goldenMos.TotalSaved));
            Assert.True(user.checkpoint.HasValue);
            // The checkpoint from this purchase is used up by a single Use.
            user.checkpoint.Use();
            Assert.False(user.checkpoint.HasValue);

            TorravioData.Load();
            user = TorravioData.User;
            Assert.Equal(2, user.coinBoost.valueInt);
            Assert.True(user.powerups.shield.HasValue);
            Assert.Equal(100, user.goldenMos.Saved);
            var doubler = ScriptableObject.CreateInstance<IAPItem>();
            doubler.id = "coin_doubler";
            doubler.Initialize();
            // A new item with the doubler's id reads as purchased once it is initialized, so the
            // purchase is stored by id.
            Assert.True(doubler.IsPurchased());
        }

        [Fact]
        public void PurchaseItem_UnlocksOneWorldAllWorldsOrEverythingWithAKeptCheckpoint()
        {
            IAPUtility.PurchaseItem("golden_mo");
            Assert.All(Locked, Assert.False);
            Assert.Equal(2, GameSession.coinMultiplier);
            TorravioData.User.checkpoint.Use();
            // The golden_mo item unlocks every world and doubles coins, and its checkpoint
            // survives a Use.
            Assert.True(TorravioData.User.checkpoint.HasValue);

            for (int i = 1; i < WorldData.WORLDS; i++) { TorravioData.GetWorldData(i).locked = true; }
            var world = ScriptableObject.CreateInstance<IAPItem>();
            (world.id, world.type, world.value) = ("world_3", IAPType.World, 2);
            IAPUtility.PurchaseItem(world);
            Assert.Equal(new[] { false, true, false, true, true }, Locked);
            IAPUtility.PurchaseItem("unlock_all_mos");
            TorravioData.Load();
            Assert.All(Locked, Assert.False);
        }

        [Fact]
        public void PurchaseProduct_BillingAnswersUnpaidAndPaysOnlyWhenTheTestSaysSo()
        {
            int failed = 0, paid = 0, waiting = 0;
            // The callbacks count, in order, the failed, paid and waiting answers. The third
            // answer is ignored.
            void Buy(string id) => IAPUtility.PurchaseProduct(id, () => failed++, () => paid++, () => { }, () => waiting++);

            Buy("coin_doubler");
            Buy("no_such_product");
            // Without paying, both purchases fail. Only one of them reports waiting, and the coin
            // boost is not granted.
            Assert.Equal((2, 0, 1), (failed, paid, waiting));
            Assert.False(TorravioData.User.coinBoost.HasValue);

            BillingService.SetPaying(true);
            // The finally switches paying off again even if the purchase throws.
            try { Buy("coin_doubler"); }
            finally { BillingService.SetPaying(false); }
            Assert.Equal((2, 1, 2), (failed, paid, waiting));
            // The paid purchase adds one paid and one waiting answer and prints its transaction.
            Assert.Contains("transaction coin_doubler 1.99 USD", printed.ToString());
        }

        [Fact]
        public void Parabola_StartsAtFromEndsAtToAfterTheDurationAndArcsAgainstGravity()
        {
            Vector2 from = new Vector2(66, 2), to = new Vector2(80, 0);
            float gravity = Physics2D.gravity.y * 6, duration = 0.6f;
            var parabola = new PlayerTrajectory.Parabola(from, to, duration, gravity);
            Assert.Equal(0, (from - parabola.GetPosition(0)).magnitude, 3);
            Assert.Equal(0, (to - parabola.GetPosition(duration)).magnitude, 3);
            Vector2 middle = parabola.GetPosition(duration / 2);
            // At half the duration, x is midway between 66 and 80, which is 73.
            Assert.Equal(73, middle.x, 3);
            // At the midpoint, y is the straight-line midpoint of 2 and 0 (which is 1) minus
            // g·d²/8. With a negative gravity this raises the arc above the line.
            Assert.Equal(1 - gravity * duration * duration / 8, middle.y, 3);
        }

        [Fact]
        public void StartPopup_CountsDownInUnscaledTimeClosesItselfAfterCountdownAndBufferAndAPressStopsIt()
        {
            Load("World 1");
            Assert.True(Until(() => Shown<StartPopup>()));
            StartPopup popup = Screen<StartPopup>();
            float start = Time.unscaledTime;
            Run("wait 0.1");
            // The countdown shows 3 at first and 2 after 1.6 seconds.
            Assert.Equal("3", popup.timerText.text);
            Run("wait 1.5");
            Assert.Equal("2", popup.timerText.text);
            Assert.True(Until(() => !Shown<StartPopup>(), 5));
            // The popup closes itself about 4 seconds after it showed, counted in unscaled time.
            Assert.InRange(Time.unscaledTime - start, 3.95f, 4.15f);

            Load("World 1");
            Assert.True(Until(() => Shown<StartPopup>()));
            Run("wait 0.5", "click button");
            Assert.False(Shown<StartPopup>());
            Run("wait 1");
            Assert.InRange(X, 6, 10);
            Run("wait 1.8");
            // Pressing the popup's button at 0.5 seconds closes it and the runner moves 6 to 10
            // units in a second. 2.8 seconds later the timer text still reads 3, so the countdown
            // did not carry on.
            Assert.Equal("3", Screen<StartPopup>().timerText.text);
        }

        [Fact]
        public void CheckpointOffer_PausesTheGameAndUnsavedOnTimeOutOrUnpaidPurchaseSavedAfterAnAd()
        {
            Play();
            Assert.True(Until(() => X >= 9));
            CheckPoint checkpoint = WorldObject.Instance.GetLevel(1).Checkpoint;

            checkpoint.Trigger(player);
            Assert.True(Shown<IAPPopup>());
            // Triggering the checkpoint by hand opens its offer and sets the time scale to 0.
            Assert.Equal(0, Time.timeScale);
            float start = Time.unscaledTime;
            Assert.True(Until(() => !Shown<IAPPopup>(), 5));
            // Left alone, the offer closes about 4 seconds later in unscaled time and reports that
            // the checkpoint was not saved.
            Assert.InRange(Time.unscaledTime - start, 3.95f, 4.15f);
            Assert.True(Callout("CHECKPOINT NOT SAVED"));

            checkpoint.Trigger(player);
            Run("click buyButton");
            // With billing not paying, the buy button ends in a failed-purchase alert.
            Assert.Equal("Purchase Failed", Screen<AlertPopup>().text.text);
            Run("click okButton");

            checkpoint.Trigger(player);
            int session = coins.session;
            Run("click watchButton");
            Assert.True(Callout("CHECKPOINT SAVED!"));
            // Watching the ad banks the session coins, saves checkpoint 1 as the spawn and leaves
            // the user holding no checkpoint item.
            Assert.Equal((session, 0), (coins.Saved, coins.session));
            Assert.Equal(1, TorravioData.GetWorldData(0).checkpoint);
            Assert.Same(checkpoint, GameSession.checkpoint);
            Assert.False(TorravioData.User.checkpoint.HasValue);
        }
    }
}
