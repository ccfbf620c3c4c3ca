/*
 * Drives the World 1 scene frame by frame and checks what a player would see and feel. WorldTest
 * gives each test the same tools: shortcuts to the runner, its body and the coin purse, a frame
 * loop that waits for a condition, and loaders that write world 0's checkpoint and difficulty to
 * the save before opening the scene. WorldJobTests builds on these, running the scene through Play
 * or LoadWorld and then TapAt, Until and scripted Run commands. Each test asserts positions, coin
 * totals, screens and saved data along one run.
 */
using System;
using System.Linq;
using Malee.Hive.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace RunMoRun.Tests
{
    /// <summary>
    /// A world scene ("World 1", the host's test course) played as a player would.
    /// </summary>
    public abstract class WorldTest : HostTest
    {
        protected static Player player => WorldObject.Instance.player;

        /// <summary>
        /// Both the session coins and the banked Saved coins are read from this one purse, so the
        /// tests see the values the game itself keeps.
        /// </summary>
        protected static GoldenMos coins => TorravioData.User.goldenMos;

        protected static float X => player.transform.position.x;

        protected static Rigidbody2D Body => player.GetComponent<Rigidbody2D>();

        protected static T Screen<T>() where T : UIScreen => GameUI.GetScreen<T>();

        /// <summary>
        /// Uses activeInHierarchy, so a screen whose own object is active but sits under an
        /// inactive parent counts as hidden.
        /// </summary>
        protected static bool Shown<T>() where T : UIScreen => Screen<T>().gameObject.activeInHierarchy;

        /// <summary>
        /// Runs frames until the condition holds, at most for the seconds given; whether it held.
        /// </summary>
        protected static bool Until(Func<bool> condition, float seconds = 12)
        {
            // The time limit becomes a frame budget at 60 frames a second. For example, 12 seconds
            // gives 720 frames and 0.1 seconds gives 6. The condition is checked before each step,
            // so a condition that already holds returns true without stepping. Because of the int
            // cast, a limit under 1/60 second gives 0 frames and fails at once unless the
            // condition already holds.
            for (int frames = (int)(seconds * 60); !condition(); frames--)
            {
                if (frames == 0) { return false; }
                Host.Step();
            }
            return true;
        }

        /// <summary>
        /// Whether the big callout says the text within five seconds (callouts queue).
        /// </summary>
        protected static bool Callout(string text)
        {
            // Both checks are needed: the callout screen may still be showing an earlier queued
            // text, so a match only counts while it is shown. Five seconds is 300 frames.
            return Until(() => Shown<MessageCallout>() && Screen<MessageCallout>().text.text == text, 5);
        }

        /// <summary>
        /// Loads World 1 with this saved checkpoint and difficulty.
        /// </summary>
        protected void LoadWorld(int checkpoint = -1, int difficulty = 0)
        {
            // The checkpoint and difficulty are written and saved before the scene loads, so the
            // scene starts from them. A checkpoint of -1 means none is saved, as the checkpoint
            // rule test expects no spawn checkpoint for -1.
            WorldData data = TorravioData.GetWorldData(0);
            data.checkpoint = checkpoint;
            data.difficulty = difficulty;
            TorravioData.Save();
            Load("World 1");
        }

        /// <summary>
        /// Loads World 1 and waits until the runner runs.
        /// </summary>
        protected void Play(int checkpoint = -1, int difficulty = 0)
        {
            LoadWorld(checkpoint, difficulty);
            // A forward speed above 1 is taken to mean that the countdown has ended and the run
            // has started. It must happen within the default 12 seconds.
            Assert.True(Until(() => Body.velocity.x > 1), "the runner never ran");
        }

        /// <summary>
        /// Taps once the runner has reached x.
        /// </summary>
        protected void TapAt(float x)
        {
            // The tap fires on the first frame at or past x, so it can land up to one frame's
            // travel beyond x.
            Assert.True(Until(() => X >= x), "the runner never reached x " + x);
            Run("tap");
        }
    }

    public class WorldJobTests : WorldTest
    {
        /// <summary>
        /// Single throws if no object or more than one object has the name, so a missing or
        /// duplicated parallax layer fails the test here.
        /// </summary>
        private static Transform Find<T>(string name) where T : Component => Object.FindObjectsOfType<T>().Single(c => c.name == name).transform;

        /// <summary>
        /// Takes the first hazard of the first hazard zone found, so the tests assume the scene has
        /// one zone.
        /// </summary>
        private static MovableHazard MovingHazard => Object.FindObjectOfType<MovableHazardZone>().hazards[0];

        [Fact]
        public void W1_TheOverlayFadesTheIntroPlaysAndTheCountdownWithThePowerPanelStartsTheRunner()
        {
            Load("World 1");
            Image overlay = TorravioGame.Instance.gameUI.overlay;
            Assert.True(overlay.gameObject.activeSelf);
            // Before the intro the overlay covers the screen, and the camera starts zoomed in to
            // the left of the course.
            Assert.Equal(-4, Camera.main.transform.position.x, 1);
            Assert.Equal(3, Camera.main.orthographicSize, 1);

            Assert.True(Until(() => Shown<StartPopup>()));
            Assert.False(overlay.gameObject.activeSelf);
            // Once the start popup shows, the overlay has faded and the camera has panned to x
            // 6.5.
            Assert.Equal(6.5f, Camera.main.transform.position.x, 1);
            Assert.Equal("GET READY!", Screen<StartPopup>().title.text);
            Assert.True(Screen<GameScreen>().powerPanel.IsVisible);
            Run("wait 1");
            // The runner stays at x 0 while the countdown runs.
            Assert.Equal(0, X, 1);

            Assert.True(Until(() => !Shown<StartPopup>()));
            Run("wait 1");
            // After the popup closes, one second of running carries the runner about 5 to 10
            // units.
            Assert.InRange(X, 5, 10);
        }

        [Fact]
        public void W2_TapJumpsASecondTapDoubleJumpsAThirdDoesNotAndTheRunnerLandsAndFallsOffEdges()
        {
            Play();
            // Records the head's height above the runner's origin while standing, to compare
            // against the airborne shape.
            float head = player.Physics.HeadPosition.y - player.transform.position.y;
            TapAt(2);
            // The 0.1 second limit (6 frames) requires the tap to take effect almost at once.
            Assert.True(Until(() => player.CurrentState == Player.State.Jumping, 0.1f));
            // in the air the runner's box is shorter, within the standing one
            Assert.True(player.Physics.HeadPosition.y - player.transform.position.y <= head + 0.001f, "the head rose above the standing one");
            Run("wait 0.1", "tap");
            Assert.True(Until(() => player.CurrentState == Player.State.DoubleJumping, 0.1f));
            Run("wait 0.2");
            float rising = Body.velocity.y;
            // A third tap while double jumping leaves the state unchanged, and the vertical speed
            // keeps falling below the earlier reading.
            Run("tap", "wait 0.05");
            Assert.Equal(Player.State.DoubleJumping, player.CurrentState);
            Assert.True(Body.velocity.y < rising);

            Assert.True(Until(() => player.IsGrounded));
            // The runner lands back on ground at height 0.8, somewhere between x 8 and 16.
            Assert.Equal(0.8f, player.transform.position.y, 1);
            Assert.InRange(X, 8, 16);
            // The camera leads the runner by 3 to 7 units.
            Assert.InRange(Camera.main.transform.position.x, X + 3, X + 7);

            Assert.True(Until(() => player.CurrentState == Player.State.Falling));
            // Falling past the edge is expected between x 19.5 and 23.
            Assert.InRange(X, 19.5f, 23);
        }

        [Fact]
        public void W3_CoinsAndPickupsPayTheirValueTimesTheWorldAndBoostMultipliersAndTheMagnetPullsCoinsIn()
        {
            // A coin boost of 2 times the Hard difficulty's multiplier of 2 gives the x4 shown.
            TorravioData.User.coinBoost.Set(true, 2, false);
            Play(difficulty: (int)Difficulty.Hard);
            Assert.Equal("COINS <size=50>x</size>4", Screen<GameScreen>().coinMultiplier.text);

            TapAt(18.5f);
            Assert.True(Until(() => X >= 24));
            // A 5 coin and a 10 coin, each times 4, give 20 + 40 = 60, and the on-screen counter
            // matches.
            Assert.Equal(5 * 4 + 10 * 4, coins.session);
            Assert.Equal(60, Screen<GameScreen>().sessionMos.Value);
            Assert.False(player.Powerups.HasMagnet);

            Assert.True(Until(() => X >= 35));
            Assert.True(player.Powerups.HasMagnet);
            // The magnet pickup before x 35 pulls in coins worth 4 each, times 4: 60 + 16 = 76.
            Assert.Equal(60 + 4 * 4, coins.session);
            Assert.Equal(76, Screen<GameScreen>().sessionMos.Value);
        }

        [Fact]
        public void W4_LandingOnABroBouncesTheRunnerToItsTargetAndTheBroFollowsToTheNextCheckpoint()
        {
            Play(checkpoint: 0);
            Bro bro = Object.FindObjectOfType<Bro>();
            // These four taps follow the course from checkpoint 0 so that the runner lands on the
            // bro.
            TapAt(40.7f);
            TapAt(49.5f);
            TapAt(51.9f);
            TapAt(63.5f);
            // The bro's collider switching off marks the landing. The bro pays 10 session coins
            // and is recorded as collected.
            Assert.True(Until(() => !bro.GetComponent<BoxCollider2D>().enabled, 2));
            Assert.Equal(10, coins.session);
            Assert.Contains(bro, GameSession.Data.collectedBros);

            Assert.True(Until(() => player.IsGrounded, 2));
            // The bounce carries the runner to ground between x 78 and 83.
            Assert.InRange(X, 78, 83);

            Assert.True(Until(() => Shown<IAPPopup>()));
            CheckPoint checkpoint = WorldObject.Instance.GetLevel(1).Checkpoint;
            // When the next checkpoint's offer shows, the bro has moved under that checkpoint and
            // the collected list is emptied.
            Assert.Same(checkpoint.transform, bro.transform.parent);
            Assert.Empty(GameSession.Data.collectedBros);
        }

        [Fact]
        public void W5_ThePowerPanelBuysAndRefundsWithBankedCoinsOffersTheAdAndTheShieldAbsorbsAHit()
        {
            coins.AddSaved(300, false);
            // The free magnet is bought before the scene loads, so it is on at the start and its
            // buy button is disabled.
            IAPUtility.PurchaseItem(Resources.Load<IAPItem>("Free Items/coin_magnet"));
            LoadWorld(checkpoint: 0);
            PowerPanel panel = Screen<GameScreen>().powerPanel;
            Assert.True(Until(() => Shown<StartPopup>() && panel.IsReady));
            Assert.True(player.Powerups.HasMagnet);
            Assert.False(panel.powerButtons.Single(b => b.name == "coin_magnet").Button.interactable);

            Run("click shield");
            // The shield costs 250 of the 300 banked coins. A second click refunds it in full and
            // removes it.
            Assert.Equal(50, coins.Saved);
            Assert.True(player.Powerups.HasProtectiveShieldRaw);
            Run("click shield");
            Assert.Equal(300, coins.Saved);
            Assert.False(player.Powerups.HasProtectiveShieldRaw);
            // After half a second the shield is bought again, leaving 50 coins. That is too few
            // for triple jump, so the ad offer names it.
            Run("wait 0.5", "click shield", "click triple_jump");
            Assert.Equal(50, coins.Saved);
            Assert.True(Shown<PowerAdPopup>());
            Assert.StartsWith("Not enough coins for Triple Jump!", Screen<PowerAdPopup>().text.text);
            Run("click closeButton");

            ActivePowerPanel active = Screen<GameScreen>().activePowerPanel;
            Assert.True(Until(() => active.gameObject.activeSelf));
            Assert.Equal(1, active.icon_shield.image.color.a);
            Assert.Equal(1, active.icon_magnet.image.color.a);
            // Active power-ups show at full alpha and inactive ones at half, so shield and magnet
            // read 1 and triple jump reads 0.5.
            Assert.Equal(0.5f, active.icon_tripleJump.image.color.a);

            Assert.True(Until(() => X >= 46));
            Assert.True(player.IsAlive);
            // The runner is still alive past x 46 but has lost the shield, so the shield took the
            // hit.
            Assert.False(player.Powerups.HasProtectiveShieldRaw);
        }

        [Fact]
        public void W6_ADeathLosesTheSessionCoinsTakesALifeAndRespawnsWithTheCoinsBackUntilNoLivesAreLeft()
        {
            coins.AddSaved(100, false);
            Play();
            // Records the pickups before x 10, so that each respawn can be checked to have
            // restored them.
            Coin[] pickups = Object.FindObjectsOfType<Coin>().Where(c => c.transform.position.x < 10).ToArray();
            // The runner is left to die three times. The remaining lives count down 2, 1, 0, and
            // the last death shows the progress screen instead of a new start.
            for (int lives = 2; lives >= 0; lives--)
            {
                Assert.True(Until(() => !player.IsAlive));
                // Each death happens after collecting the same 15 session coins, which appear as a
                // single coin fountain, while the 100 banked coins are never touched.
                Assert.Equal(15, coins.session);
                Assert.True(Callout("SHAVED!"));
                Assert.Equal(lives, (int)GameSession.lives);
                Assert.Single(Object.FindObjectsOfType<CoinFountain>());
                Assert.True(Until(() => Shown<StartPopup>() || Shown<ProgressScreen>(), 5));
                Assert.Equal(lives == 0, Shown<ProgressScreen>());
                Assert.Equal(100, coins.Saved);
                if (lives > 0)
                {
                    Assert.Equal(0, coins.session);
                    // On respawn the session is back to 0, the runner is at x 0 and every recorded
                    // pickup is active again.
                    Assert.Equal(0, X, 0);
                    Assert.All(pickups, c => Assert.True(c.gameObject.activeSelf));
                }
            }
            Assert.Equal("OUT OF LIVES!", Screen<ProgressScreen>().title.text);
            Assert.False(Screen<ProgressScreen>().resumeButton.gameObject.activeSelf);
        }

        [Fact]
        public void W7_TheHazardZoneSetsTheHazardMovingAndARespawnPutsItBack()
        {
            Play(checkpoint: 1);
            MovableHazard hazard = MovingHazard;
            // Starting from checkpoint 1, the hazard stays hidden until the runner enters its
            // zone.
            Assert.False(hazard.gameObject.activeSelf);
            Assert.True(Until(() => hazard.gameObject.activeSelf));
            float x = hazard.transform.position.x;
            Run("wait 0.25");
            // The hazard moves 1 unit to the left in a quarter second.
            Assert.Equal(x - 1, hazard.transform.position.x, 1);

            Assert.True(Until(() => !player.IsAlive));
            Assert.True(Until(() => Shown<StartPopup>()));
            Assert.False(hazard.gameObject.activeSelf);
            // After the death and respawn, the hazard is hidden again and back at x 112.
            Assert.Equal(112, hazard.transform.position.x, 1);
        }

        [Fact]
        public void W8_TheWelcomeCheckpointSavesAndBanksTheCoinsAndALaterDeathOrLoadStartsThere()
        {
            Play();
            TapAt(18.5f);
            Assert.True(Until(() => Shown<IAPPopup>()));
            // The welcome checkpoint's offer freezes game time while it shows.
            Assert.Equal(0, Time.timeScale);
            Assert.Equal(19, coins.session);
            Run("click saveButton");
            Assert.True(Callout("CHECKPOINT SAVED!"));
            // Saving banks the 19 session coins. Reloading the save shows that the coins,
            // checkpoint 0 and a progress of 0.2 to 0.4 were written out.
            Assert.Equal(19, coins.Saved);
            Assert.Equal(0, coins.session);
            TorravioData.Load();
            Assert.Equal(19, TorravioData.User.goldenMos.TotalSaved);
            Assert.Equal(0, TorravioData.GetWorldData(0).checkpoint);
            Assert.InRange(TorravioData.GetWorldData(0).progress, 0.2f, 0.4f);

            Assert.True(Until(() => !player.IsAlive));
            Assert.True(Until(() => Shown<StartPopup>()));
            // Both a death and a fresh scene load now start the runner at the saved checkpoint, x
            // 36.
            Assert.Equal(36, X, 0);

            Load("World 1");
            Assert.True(Until(() => Shown<StartPopup>()));
            Assert.Equal("CONTINUE FROM YOUR CHECKPOINT", Screen<StartPopup>().title.text);
            Assert.Equal(36, X, 0);
        }

        [Fact]
        public void W9_TheLastCheckpointCompletesTheWorldRaisesItsDifficultyUnlocksTheNextAndSharesTheBadgedPhoto()
        {
            Play(checkpoint: 1, difficulty: (int)Difficulty.Hard);
            MovableHazard hazard = MovingHazard;
            // Waits until the moving hazard is active and less than 3.6 units ahead, then taps to
            // jump it on the way to the last checkpoint.
            Assert.True(Until(() => hazard.gameObject.activeSelf && hazard.transform.position.x - X < 3.6f));
            Run("tap");
            Assert.True(Until(() => Shown<CompletePopup>()));
            // On completion the body turns kinematic and stops being moved by physics.
            Assert.True(Body.isKinematic);

            TorravioData.Load();
            WorldData world = TorravioData.GetWorldData(0);
            // The reloaded save shows Hard raised to Nightmare, full progress and the checkpoint
            // cleared to -1. World index 1 is unlocked while index 2 stays locked.
            Assert.Equal((int)Difficulty.Nightmare, world.difficulty);
            Assert.Equal(1, world.progress);
            Assert.Equal(-1, world.checkpoint);
            Assert.False(TorravioData.GetWorldData(1).locked);
            Assert.True(TorravioData.GetWorldData(2).locked);

            Texture photo = Screen<CompletePopup>().shareImage.texture;
            Texture2D background = Resources.Load<Texture2D>("share_world_1");
            // The share photo is a new texture built at the background's width, not the background
            // itself.
            Assert.NotSame(background, photo);
            Assert.Equal(background.width, photo.width);
            Run("click shareNativeButton");
            Assert.Contains("I completed Main Street hard level on RUN MO RUN!", printed.ToString());

            Run("click continueButton");
            // The limit of 1 second is 60 frames.
            Assert.True(Until(() => Host.CurrentScene == "Barbershop", 1));
            Assert.True(TorravioData.GetGameData().hasPlayedWorld);
        }

        [Fact]
        public void W10_PauseStopsTheRunResumeCarriesOnAndQuitGoesToTheBarbershop()
        {
            Play();
            Run("click pauseButton");
            Assert.True(Shown<ProgressScreen>());
            Assert.Equal("PAUSED", Screen<ProgressScreen>().title.text);
            float x = X;
            Run("wait 1");
            // While paused, the runner does not move over a second.
            Assert.Equal(x, X);

            Run("click resumeButton", "wait 0.5");
            Assert.False(Shown<ProgressScreen>());
            // Half a second after resuming, the runner has moved about 4 units, rounded to whole
            // units.
            Assert.Equal(x + 4, X, 0);

            Run("click pauseButton", "click quitButton");
            Assert.True(Until(() => Host.CurrentScene == "Barbershop", 1));
        }

        [Fact]
        public void W11_TheProgressBarFollowsTheRunnerKeepsTheBestAndShowsOpenCheckpointsAndTheParallaxFollowsTheCamera()
        {
            Play();
            ProgressBar bar = Screen<GameScreen>().progressBar;
            // Two checkpoint markers show on the bar for this difficulty.
            Assert.Equal(2, bar.GetComponentsInChildren<Image>().Count(i => i.name.StartsWith("Checkpoint")));
            Transform camera = Camera.main.transform, sky = Find<ParallaxBackground>("Sky"), hills = Find<ParallaxBackground>("Hills");
            float cameraX = camera.position.x, skyX = sky.position.x, hillsX = hills.position.x;

            Assert.True(Until(() => X >= 15));
            // The bar may lead the runner's own progress by at most 0.05.
            Assert.InRange(bar.Progress, WorldObject.Instance.GetProgress(X), WorldObject.Instance.GetProgress(X) + 0.05f);
            float moved = camera.position.x - cameraX;
            Assert.True(moved > 5);
            Assert.Equal(skyX + moved, sky.position.x, 1);
            // The sky moves the full distance the camera moves and the hills move half of it.
            Assert.Equal(hillsX + moved / 2, hills.position.x, 1);

            Assert.True(Until(() => !player.IsAlive));
            float best = bar.Progress;
            Assert.True(Until(() => Shown<StartPopup>()));
            Run("wait 0.1");
            Assert.True(bar.Progress < best);
            // After the respawn the current progress drops, but the bar keeps the best progress
            // from before the death.
            Assert.Equal(best, bar.BestProgress, 2);
        }
    }
}
