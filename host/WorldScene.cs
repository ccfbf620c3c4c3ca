// The world scene: one plain test course for every world, in world units from left to right. Ground boxes (tops at
// y 0) x -30..20, 23..52, 58..70, 76..160; the runner (0.8 x 1.6, speed 8, jump speed 18 under 6 x gravity) starts
// at x 0: one jump clears about 4.9 units, a double jump about 8.
//   level 1 (x -10..40): coins x 4..8; a pickup x 11; gap x 20..23 (one jump); a coin magnet power pickup x 26;
//     coins up high x 29..32 (the magnet pulls them in); checkpoint x 36.
//   level 2 (x 40..90): hazard x 44 (jump it); gap x 52..58 (double jump); a bro x 67 (land on it from a jump:
//     it bounces the runner over gap x 70..76 to x 80); checkpoint x 85.
//   level 3 (x 90..140): a hazard zone x 95 sets off a hazard at x 112 coming left at 4; the end checkpoint x 130.
//   A death zone (y -12..-9) lies under the whole course. Buttons keep away from the screen centre (where tap touches).
using System;
using System.Collections.Generic;
using System.Linq;
using Malee.Game.Data;
using Malee.Hive.UI;
using Malee.Pooling;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace RunMoRun
{
    /// <summary>
    /// Builds a world scene as the scene file held it: the game, the world and its course, the camera, the runner, the UI and the pools.
    /// </summary>
    public static class WorldScene
    {
        /// <summary>
        /// These layer numbers match the ones Scenes.Register names: Terrain 8, Hazard 9, Bro 10,
        /// Collectable 12 and Zone 13. The player's layer 11 is set directly further down.
        /// </summary>
        const int Terrain = 8, Hazards = 9, Bros = 10, Zone = 13, Pickups = 12;

        public static void Build(WorldDefinition definition)
        {
            var game = SceneKit.Add<TorravioGame>("TorravioGame", null);
            game.playIntro = true;

            // the world and its course
            var world = SceneKit.Add<WorldObject>("World", null);
            SceneKit.Set(world, "definition", definition);
            world.introStart = new Vector3(-4, 1, -10);
            Transform w = world.transform;
            // Each level object spans its x range and holds its own checkpoint; the items below go
            // under the level they fall in, as children of levels[0], levels[1] or levels[2].
            Transform[] levels = { Level(w, 1, -10, 40, 36), Level(w, 2, 40, 90, 85), Level(w, 3, 90, 140, 130) };
            float[] ground = { -30, 20, 23, 52, 58, 70, 76, 160 };
            // Works through start and end x pairs: (-30, 20) gives a ground box centred at x -5,
            // 50 wide, from y -4 to 0, and the spaces between pairs are the course's gaps. Ground
            // is not a trigger, so the runner stands on it.
            for (int i = 0; i < ground.Length; i += 2) { Box(w, "Ground", ground[i], ground[i + 1], -4, 0, Terrain, false); }
            // Five coins at x 4 to 8, each at y 0.8.
            for (int i = 0; i < 5; i++) { Item<Coin>(levels[0], "Coin", 4 + i, 0.8f); }
            Item<Collectable>(levels[0], "Pickup", 11, 0.8f);
            Item<PowerPickup>(levels[0], "MagnetPickup", 26, 0.8f).type = PowerupType.CoinMagnet;
            for (int i = 0; i < 4; i++) { Item<Coin>(levels[0], "HighCoin", 29 + i, 4); }
            // A hazard box 0.8 wide and 1 tall, centred on x 44.
            Box(levels[1], "Hazard", 43.6f, 44.4f, 0, 1, Hazards, true, typeof(Hazard));
            // The bro is 1.2 wide and 2 tall; its jumpTarget (80, 0) lies past the gap that starts
            // at x 70.
            Box(levels[1], "Bro", 66.4f, 67.6f, 0, 2, Bros, true, typeof(Animator), typeof(Bro)).GetComponent<Bro>().jumpTarget = new Vector2(80, 0);
            var moving = Box(levels[2], "MovingHazard", 111.6f, 112.4f, 0, 1, Hazards, true, typeof(MovableHazard)).GetComponent<MovableHazard>();
            // A negative x scale mirrors the hazard.
            moving.transform.localScale = new Vector3(-1, 1, 1);
            moving.speed = 4;
            // The zone holds the hazard it sets off; it is a trigger 1 wide and 10 tall on the
            // Zone layer.
            Box(levels[2], "HazardZone", 94.5f, 95.5f, 0, 10, Zone, true, typeof(MovableHazardZone)).GetComponent<MovableHazardZone>().hazards = new[] { moving };
            // A trigger from x -40 to 180, wider than the ground's -30 to 160, so a fall anywhere
            // along the course ends in it.
            world.deathZone = Box(w, "DeathZone", -40, 180, -12, -9, Hazards, true);

            // the parallax backgrounds
            var parallax = SceneKit.Object("Parallax", w, typeof(ParallaxGroup)).transform;
            // The sky stays fixed on both axes at z 20, behind the hills at z 10. The hills follow
            // camera movement on x at ratio 0.5 and repeat, while on y they keep to their origin.
            Background(parallax, "Sky", ParallaxType.Fixed, ParallaxType.Fixed, 1, false, new Vector3(0, 2, 20), new Vector3(40, 20, 1));
            Background(parallax, "Hills", ParallaxType.CameraMovement, ParallaxType.Origin, 0.5f, true, new Vector3(0, -1, 10), new Vector3(30, 4, 1));

            // the camera
            var manager = SceneKit.Add<GameManager>("GameManager", null);
            var camera = SceneKit.Add<Camera>("GameCamera", manager.transform);
            camera.tag = "MainCamera";
            // An orthographic size of 6 shows 12 world units of height.
            camera.orthographicSize = 6;
            camera.gameObject.AddComponent<BlurOptimized>();
            manager.gameCamera = camera.gameObject.AddComponent<GameCamera>();
            // A straight line from (0, 0) to (1, 1) with slope 1 at both ends, so the intro path
            // advances at an even rate.
            SceneKit.Set(manager.gameCamera, "introPathCurve", new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1)));

            // the runner
            var player = SceneKit.Add<Player>("Player", null);
            // Layer 11 is Player.
            player.gameObject.layer = 11;
            player.moveSpeed = 8;
            player.jumpSpeed = 18;
            SceneKit.Set(player, "doubleJumpEffect", true);
            SceneKit.Set(player, "hairColor", new Color(0.3f, 0.2f, 0.1f));
            player.GetComponent<BoxCollider2D>().size = new Vector2(0.8f, 1.6f);
            // the prefab animates the child that draws the runner: its root holds no Animator (RequireComponent adds one
            // only when the script is added to an object), so Complete()'s local jump moves the drawing, not the runner
            UnityEngine.Object.DestroyImmediate(player.GetComponent<Animator>());
            SceneKit.Add<Animator>("Animator", player.transform);
            SceneKit.Add<SpriteRenderer>("CharacterShadow", player.transform).sprite = SceneKit.Blank;
            SceneKit.Add<SpriteRenderer>("Visibility", player.transform).gameObject.AddComponent<VisibilityCallback>();
            // Fill runs only after the Animator, CharacterShadow and Visibility children exist.
            SceneKit.Fill(player);
            // The accessory is read by field name after Fill and given its ranges: angle 60 to
            // 120, force 6 to 9, torque -3 to 3.
            var accessory = (PlayerAccessory)SceneKit.Get(player, "accessory");
            accessory.angle = new Stat { min = 60, max = 120 };
            accessory.force = new Stat { min = 6, max = 9 };
            accessory.torque = new Stat { min = -3, max = 3 };
            world.player = player;

            // the UI
            var uiCamera = SceneKit.Add<Camera>("UICamera", null, new Vector3(640, 360, -10));
            uiCamera.orthographicSize = 360;
            RectTransform canvas = SceneKit.Rect("GameUI", null, 1280, 720, typeof(Canvas), typeof(GameUI));
            canvas.anchoredPosition = new Vector2(640, 360);
            var ui = canvas.GetComponent<GameUI>();
            ui.canvas = canvas.GetComponent<Canvas>();
            ui.uiCamera = uiCamera;
            var screens = SceneKit.Rect("Screens", canvas, 1280, 720, typeof(ScreenCollection)).GetComponent<ScreenCollection>();
            ui.screens = screens;
            // A black image the size of the canvas.
            ui.overlay = SceneKit.Rect("Overlay", canvas, 1280, 720, typeof(Image)).GetComponent<Image>();
            ui.overlay.color = Color.black;

            var gameScreen = Screen<GameScreen>(screens);
            Transform gs = gameScreen.transform;
            gameScreen.pauseButton = SceneKit.Rect("pauseButton", gs, 80, 80, typeof(Image), typeof(Button)).GetComponent<Button>();
            // At (-580, 300) from the centre of a 1280 by 720 screen, the button's centre sits 60
            // pixels in from the left and top edges.
            gameScreen.pauseButton.rectTransform().anchoredPosition = new Vector2(-580, 300);
            gameScreen.progressBar = SceneKit.Rect("progressBar", gs, 600, 40, typeof(ProgressBar)).GetComponent<ProgressBar>();
            // The bar's centre sits 320 below the screen centre, which is 40 above the bottom
            // edge.
            gameScreen.progressBar.rectTransform().anchoredPosition = new Vector2(0, -320);
            gameScreen.progressBar.background = SceneKit.Rect("background", gameScreen.progressBar.transform, 600, 40, typeof(Image)).GetComponent<Image>();
            // One hidden 40 by 40 icon per ProgressBar.IconType name, set before Fill runs.
            gameScreen.progressBar.icons = Enum.GetNames(typeof(ProgressBar.IconType)).Select(n => Inactive(SceneKit.Rect(n, gameScreen.progressBar.transform, 40, 40, typeof(Image)).GetComponent<Image>())).ToArray();
            SceneKit.Fill(gameScreen.progressBar);
            gameScreen.powerPanel = Top<PowerPanel>(gs, "powerPanel");
            string[] powers = { "shield", "coin_magnet", "triple_jump" };
            // Buttons for shield, coin_magnet and triple_jump go at x -120, 0 and 120 along the
            // panel.
            gameScreen.powerPanel.powerButtons = powers.Select((id, i) => PowerButton(gameScreen.powerPanel.transform, id, i)).ToArray();
            SceneKit.Fill(gameScreen.powerPanel);
            SceneKit.Add<Text>("help", gameScreen.powerPanel.messageGroup.transform).text = "Power up to get further!";
            var active = Top<ActivePowerPanel>(gs, "activePowerPanel");
            gameScreen.activePowerPanel = active;
            // Icons are made in the powers order, so index 0 is the shield, 1 the coin magnet and
            // 2 triple jump, matching the three fields set below.
            var icons = powers.Select((id, i) => SceneKit.Rect("icon_" + id, active.transform, 80, 80, typeof(Image), typeof(ActivePowerIcon)).GetComponent<ActivePowerIcon>()).ToArray();
            for (int i = 0; i < 3; i++)
            {
                icons[i].powerItem = Resources.Load<IAPPowerup>("Free Items/" + powers[i]);
                icons[i].image = icons[i].GetComponent<Image>();
            }
            active.icon_shield = icons[0];
            active.icon_magnet = icons[1];
            active.icon_tripleJump = icons[2];
            SceneKit.Fill(gameScreen);
            SceneKit.Set(gameScreen.sessionMos, "format", ValuePanel.Format.Value);

            var iap = Screen<IAPPopup>(screens);
            iap.timerContainer = SceneKit.Rect("timerContainer", iap.transform, 200, 60).gameObject;
            iap.timerText = SceneKit.Add<Text>("timerText", iap.timerContainer.transform);
            iap.timerImage = SceneKit.Add<Image>("timerImage", iap.timerContainer.transform);
            // Both items are loaded from Resources by path; Resources.Load gives null for a path
            // with no asset.
            SceneKit.Set(iap, "adIAP", Resources.Load<IAPItem>("Free Items/checkpoint_ad"));
            SceneKit.Set(iap, "noAdsIAP", Resources.Load<IAPItem>("IAP Items/remove_ads"));
            var complete = Screen<CompletePopup>(screens);
            SceneKit.Add<Text>("title", complete.transform).text = "WORLD COMPLETE!";
            // This share button keeps its default network; only shareNativeButton has Native set.
            SceneKit.Rect("shareButton", complete.transform, 100, 60, typeof(Image), typeof(ShareButton));
            SceneKit.Set(SceneKit.Rect("shareNativeButton", complete.transform, 100, 60, typeof(Image), typeof(ShareButton)).GetComponent<ShareButton>(), "socialNetwork", SocialNetwork.Native);
            // The gameScreen is first in the list and is also the default screen.
            var all = new UIScreen[] { gameScreen, Screen<StartPopup>(screens), Screen<ProgressScreen>(screens), Screen<MessageCallout>(screens), iap, Screen<VideoPopup>(screens), Screen<PowerAdPopup>(screens), Screen<AlertPopup>(screens), complete };
            SceneKit.Set(screens, "screens", all);
            screens.defaultScreen = gameScreen;
            // gameScreen already went through Fill above, so it is skipped and each other screen
            // gets Fill once.
            foreach (UIScreen screen in all.Skip(1)) { SceneKit.Fill(screen); }

            // the pools
            var spawn = SceneKit.Add<SpawnManager>("SpawnManager", null);
            var prefabs = new List<Pooling<SpawnManager>.Prefab>();
            // Deactivates a made object and registers it in the pool under its enum key's name. A
            // particle system also gets a 0.5 second length and lifetime, and only MagnetTrailFX
            // loops.
            GameObject Prefab(Enum key, Transform made)
            {
                made.gameObject.SetActive(false);
                prefabs.Add(new Pooling<SpawnManager>.Prefab { name = key.ToString(), prefab = made.gameObject });
                var particles = made.GetComponent<ParticleSystem>();
                // key.Equals compares the boxed enum's type as well as its value, so an EffectType
                // member with the same number does not count as MagnetTrailFX.
                if (particles) { SceneKit.Set(particles, "length", 0.5f); particles.startLifetime = 0.5f; particles.loop = key.Equals(PlayerEffectType.MagnetTrailFX); }
                return made.gameObject;
            }
            // Every key in this list gets a plain particle system named after the key.
            foreach (Enum key in new Enum[] { EffectType.LandFX, EffectType.JumpFX, EffectType.CoinFX, EffectType.DeathFX, EffectType.HairBurst, EffectType.ShieldPickupFX, EffectType.ShieldPopFX, EffectType.CoinMagnetPickupFX, EffectType.TripleJumpPickupFX, PlayerEffectType.MagnetTrailFX, PlayerEffectType.TripleJumpExplodeFX })
            {
                Prefab(key, SceneKit.Add<ParticleSystem>(key.ToString(), spawn.transform).transform);
            }
            Prefab(EffectType.CoinFountain, SceneKit.Add<CoinFountain>("CoinFountain", spawn.transform).transform);
            Prefab(EffectType.CoinPopup, SceneKit.Add<CoinPopup>("CoinPopup", spawn.transform).transform);
            // Prefab hands back the game object, so the component is fetched from it for Fill.
            SceneKit.Fill(Prefab(PlayerEffectType.Shield, SceneKit.Add<Shield>("Shield", spawn.transform).transform).GetComponent<Shield>());
            SceneKit.Fill(Prefab(UIType.MessagePopup, SceneKit.Rect("MessagePopup", spawn.transform, 200, 60, typeof(MessagePopup))).GetComponent<MessagePopup>());
            spawn.prefabs = prefabs.ToArray();

            // The game is given the manager and the UI only after both are fully built.
            game.gameManager = manager;
            game.gameUI = ui;
        }

        /// <summary>
        /// A level: its bounds (y -4 to 10 around the ground) and its checkpoint, a tall trigger at x on the ground.
        /// </summary>
        static Transform Level(Transform world, int number, float min, float max, float checkpointX)
        {
            var level = SceneKit.Add<LevelObject>("Level " + number, world);
            // The bounds are centred on the range's middle x at y 3 and are 14 high, so y runs
            // from -4 to 10: level 1 (-10 to 40) is centred at x 15 and 50 wide.
            SceneKit.Set(level, "levelBounds", new Bounds(new Vector3((min + max) / 2, 3), new Vector3(max - min, 14)));
            // The checkpoint is a trigger 1 wide and 10 tall on the Zone layer, standing on the
            // ground at checkpointX.
            var checkpoint = Box(level.transform, "CheckPoint " + number, checkpointX - 0.5f, checkpointX + 0.5f, 0, 10, Zone, true, typeof(CheckPoint)).GetComponent<CheckPoint>();
            SceneKit.Fill(checkpoint);
            SceneKit.Set(level, "checkpoint", checkpoint);
            return level.transform;
        }

        /// <summary>
        /// A box collider from x0 to x1 and y0 to y1, its object standing at its bottom middle.
        /// </summary>
        static BoxCollider2D Box(Transform parent, string name, float x0, float x1, float y0, float y1, int layer, bool trigger, params Type[] types)
        {
            GameObject go = SceneKit.Object(name, parent);
            go.layer = layer;
            go.transform.position = new Vector3((x0 + x1) / 2, y0);
            var box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(x1 - x0, y1 - y0);
            // The object stands at the box's bottom middle, and the offset lifts the collider by
            // half its height: ground -30 to 20, -4 to 0 stands at (-5, -4) with size (50, 4) and
            // offset (0, 2), covering y -4 to 0.
            box.offset = new Vector2(0, (y1 - y0) / 2);
            box.isTrigger = trigger;
            foreach (Type type in types) { go.AddComponent(type); }
            return box;
        }

        static T Item<T>(Transform parent, string name, float x, float y) where T : Collectable
        {
            GameObject go = SceneKit.Object(name, parent);
            // Every pickup is a 0.3 radius trigger circle on the Collectable layer, standing at
            // world position (x, y).
            go.layer = Pickups;
            go.transform.position = new Vector3(x, y);
            var circle = go.AddComponent<CircleCollider2D>();
            circle.radius = 0.3f;
            circle.isTrigger = true;
            return go.AddComponent<T>();
        }

        static void Background(Transform group, string name, ParallaxType x, ParallaxType y, float ratio, bool repeat, Vector3 position, Vector3 size)
        {
            var background = SceneKit.Add<ParallaxBackground>(name, group, position);
            background.xType = x;
            background.yType = y;
            background.ratio = ratio;
            SceneKit.Set(background, "repeat", repeat);
            var sprite = SceneKit.Add<SpriteRenderer>("sprite", background.transform);
            sprite.sprite = SceneKit.Blank;
            // Scaling by size / 0.64 turns a sprite 0.64 units across into one size units across:
            // the sky's 40 by 20 becomes a scale of 62.5 by 31.25.
            sprite.transform.localScale = size / 0.64f;
        }

        static T Screen<T>(ScreenCollection screens) where T : UIScreen
        {
            // Each screen is a 1280 by 720 rect named after its type.
            return SceneKit.Rect(typeof(T).Name, screens.transform, 1280, 720, typeof(T)).GetComponent<T>();
        }

        /// <summary>
        /// A panel hanging from the top of the screen (shown at anchored position zero).
        /// </summary>
        static T Top<T>(Transform parent, string name) where T : Component
        {
            RectTransform rect = SceneKit.Rect(name, parent, 400, 120, typeof(T));
            // With anchors and pivot both at the top centre, anchored position zero puts the
            // panel's top edge on its parent's top edge, centred.
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 1);
            return rect.GetComponent<T>();
        }

        static PowerButton PowerButton(Transform panel, string id, int index)
        {
            RectTransform rect = SceneKit.Rect(id, panel, 100, 100, typeof(Image), typeof(PowerButton));
            // Index 0, 1 and 2 give x -120, 0 and 120; y -60 is half of the panel's 120 height
            // below its top, its middle row.
            rect.anchoredPosition = new Vector2(-120 + 120 * index, -60);
            var button = rect.GetComponent<PowerButton>();
            button.powerItem = Resources.Load<IAPPowerup>("Free Items/" + id);
            // The value text sits inside a cost container inside the button.
            button.value = SceneKit.Rect("value", SceneKit.Rect("cost", rect, 100, 30), 100, 30, typeof(Text)).GetComponent<Text>();
            SceneKit.Fill(button);
            return button;
        }

        static Image Inactive(Image image)
        {
            image.gameObject.SetActive(false);
            return image;
        }

        static RectTransform rectTransform(this Component component)
        {
            // The cast throws for an object with a plain Transform; it is used here only on
            // objects made with SceneKit.Rect.
            return (RectTransform)component.transform;
        }
    }
}
