// The Barbershop scene. Objects a player presses (click NAME):
//   BarbershopScreen: World1..World5 (world list), UnlockAll, StoreButton, SettingsButton, LeaderboardButton,
//                     ShareFacebook, ShareNative
//   StoreScreen: StoreClose, one row per item named after its id (golden_mo, coin_doubler, unlock_all_mos, remove_ads,
//                shield, coin_magnet, triple_jump)
//   SettingsScreen: SettingsClose, MusicButton, SoundButton, PrivacyButton, CreditsButton, AboutButton, RateButton,
//                   FacebookLogout (when logged in), RestorePurchases (hidden on Android)
//   CreditsScreen (a press anywhere closes it); AboutScreen: AboutClose, LearnMore
//   LeaderboardScreen: LeaderboardClose, AllTime, Friends, LeaderboardShareFacebook, LeaderboardShareNative
//   PreLoaderScreen: BuyCoinDoubler; AlertPopup: AlertOk
using System;
using System.Linq;
using Malee.Hive.UI;
using Malee.Pooling;
using UnityEngine;
using UnityEngine.UI;

namespace RunMoRun
{
    /// <summary>
    /// Builds what the Barbershop scene file held: camera, canvas, the ScreenCollection and its screens, the world list
    /// with its barber chairs, and the SpawnManager's pooled UI prefabs.
    /// </summary>
    public static class BarbershopScene
    {
        /// <summary>
        /// Makes every screen a sibling under one Screens object and fills each screen's fields
        /// with freshly made children. It then builds the barbershop itself and hands the
        /// ScreenCollection every child's UIScreen; the last steps must keep their order.
        /// </summary>
        public static void Build()
        {
            // Tagging it MainCamera lets Camera.main find it.
            SceneKit.Add<Camera>("Main Camera", null).tag = "MainCamera";
            RectTransform canvas = SceneKit.Rect("Canvas", null, 1280, 720, typeof(Canvas));
            // Stretched over the whole canvas; every screen made below is a direct child of this
            // object, which the screens list built at the end depends on.
            RectTransform screens = Full("Screens", canvas);
            var collection = screens.gameObject.AddComponent<ScreenCollection>();

            // Only a bare rect for now: BuildBarbershop puts the BarbershopScreen component on it
            // at the end, yet as the first child it still comes first in the collection's list.
            RectTransform shop = Full("BarbershopScreen", screens);
            StoreScreen store = Screen<StoreScreen>(screens);
            store.title = Label("StoreTitle", store.transform);
            store.coins = Label("BankedCoins", store.transform);
            // The template label sits inside Items, whose VerticalLayoutGroup arranges that
            // object's children in a column.
            store.itemTemplate = Label("ItemTemplate", R("Items", store.transform, typeof(VerticalLayoutGroup)));
            store.closeButton = Btn("StoreClose", store.transform);

            SettingsScreen settings = Screen<SettingsScreen>(screens);
            settings.closeButton = Btn("SettingsClose", settings.transform);
            settings.privacyButton = Btn("PrivacyButton", settings.transform);
            settings.creditsButton = Btn("CreditsButton", settings.transform);
            settings.facebookButton = Btn("FacebookLogout", R("FacebookGroup", settings.transform));
            settings.rateButton = Btn("RateButton", settings.transform);
            settings.restorePurchasesButton = Btn("RestorePurchases", settings.transform);
            // The about button is stored in torravioButton and also gets a TorravioButton
            // component on the same object.
            settings.torravioButton = Btn("AboutButton", settings.transform);
            SceneKit.Fill(settings.torravioButton.gameObject.AddComponent<TorravioButton>());
            // Both audio toggles are built the same way and differ only in isMusic, which is true
            // for MusicButton alone; neither gets a Button component here.
            foreach (string audio in new[] { "MusicButton", "SoundButton" })
            {
                var button = R(audio, settings.transform).gameObject.AddComponent<AudioButton>();
                button.isMusic = audio == "MusicButton";
                SceneKit.Fill(button);
            }

            // The credits screen is kept by no field: its only content is this fixed label.
            Label("Credits", Screen<CreditsScreen>(screens).transform, "RUN MO RUN! A Torravio Foundation Game");
            AboutScreen about = Screen<AboutScreen>(screens);
            about.closeButton = Btn("AboutClose", about.transform);
            about.learnMoreButton = Btn("LearnMore", about.transform);

            LeaderboardScreen leaderboard = Screen<LeaderboardScreen>(screens);
            leaderboard.closeButton = Btn("LeaderboardClose", leaderboard.transform);
            // The score list is the scroll rect's content, so rows under ScoreList scroll.
            // Horizontal scrolling is off, and the ContentSizeFitter makes the list as tall as its
            // rows prefer, which gives the scroll view its range.
            leaderboard.scrollRect = R("ScoreScroll", leaderboard.transform, typeof(ScrollRect)).GetComponent<ScrollRect>();
            leaderboard.list = R("ScoreList", leaderboard.scrollRect.transform, typeof(VerticalLayoutGroup), typeof(ContentSizeFitter)).GetComponent<VerticalLayoutGroup>();
            leaderboard.scrollRect.content = (RectTransform)leaderboard.list.transform;
            leaderboard.scrollRect.horizontal = false;
            leaderboard.list.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            leaderboard.shareGroup = R("ShareGroup", leaderboard.transform).gameObject;
            Share("LeaderboardShareFacebook", leaderboard.shareGroup.transform, SocialNetwork.Facebook);
            Share("LeaderboardShareNative", leaderboard.shareGroup.transform, SocialNetwork.Native);
            leaderboard.message = Label("LeaderboardMessage", leaderboard.transform);
            // Friends and AllTime get a GenericButton on a plain rect with no Selectable, so
            // Commands.Click presses them without an interactable check.
            leaderboard.friendsButton = R("Friends", leaderboard.transform).gameObject.AddComponent<GenericButton>();
            leaderboard.allTimeButton = R("AllTime", leaderboard.transform).gameObject.AddComponent<GenericButton>();
            leaderboard.loader = R("Loader", leaderboard.transform).gameObject.AddComponent<PollingLoader>();
            // Four loader frames, named loader_0 to loader_3, each one a 64 by 64 sprite cut from
            // the blank texture.
            leaderboard.loader.frames = Enumerable.Range(0, 4).Select(i => Frame("loader_" + i)).ToArray();

            PreLoaderScreen preloader = Screen<PreLoaderScreen>(screens);
            Label("PreloadOffer", preloader.transform, "DOUBLE YOUR COINS!");
            preloader.timerImage = Img("PreloadTimer", preloader.transform);
            preloader.timerText = Label("PreloadCountdown", preloader.transform);
            preloader.button = Btn("BuyCoinDoubler", preloader.transform);
            // These preloader fields are set by field name through SceneKit.Set; the five
            // backgrounds are PreloadBackground1 to PreloadBackground5.
            SceneKit.Set(preloader, "buyButtonText", Label("BuyText", preloader.button.transform));
            SceneKit.Set(preloader, "coinBoostIAP", Resources.Load<IAPItem>("IAP Items/coin_doubler"));
            SceneKit.Set(preloader, "backgrounds", Enumerable.Range(1, 5).Select(i => R("PreloadBackground" + i, preloader.transform).gameObject).ToArray());

            AlertPopup alert = Screen<AlertPopup>(screens);
            alert.text = Label("AlertText", alert.transform);
            alert.loader = R("AlertLoader", alert.transform).gameObject;
            alert.okButton = Btn("AlertOk", alert.transform);

            // Must run before the screens list is read: BuildBarbershop adds the BarbershopScreen
            // component to the shop rect, and until then that child has no UIScreen and would
            // enter the list as null.
            collection.defaultScreen = BuildBarbershop(shop);
            // Holds one entry per direct child of Screens, in child order: barbershop, store,
            // settings, credits, about, leaderboard, preloader and alert.
            SceneKit.Set(collection, "screens", screens.Cast<Transform>().Select(t => t.GetComponent<UIScreen>()).ToArray());

            // The pool is built last, under its own root object apart from the canvas.
            BuildPool();
        }

        /// <summary>
        /// The BarbershopScreen, its component added last so that WorldSelect's Start (list at the top) runs before
        /// its own (scrolled to the last played world).
        /// </summary>
        private static BarbershopScreen BuildBarbershop(Transform root)
        {
            // The store button shows one featured item. Its name, cost, icon and coin icon sit in
            // StoreItem, while the coin count and SALE ribbon hang off the button itself; the
            // items come from the Barber Store IAP group.
            BarberStoreButton store = R("StoreButton", root).gameObject.AddComponent<BarberStoreButton>();
            store.goldenMos = Label("StoreButtonCoins", store.transform);
            store.itemContainer = R("StoreItem", store.transform);
            store.itemName = Label("StoreItemName", store.itemContainer);
            store.itemCost = Label("StoreItemCost", store.itemContainer);
            store.itemIcon = Img("StoreItemIcon", store.itemContainer);
            store.coinIcon = Img("StoreCoinIcon", store.itemContainer);
            store.saleRibbon = Label("SaleRibbon", store.transform, "SALE").gameObject;
            SceneKit.Set(store, "iapItems", Resources.Load<IAPGroup>("IAP Groups/Barber Store"));
            // Both buttons get no handler here; they are only handed to the BarbershopScreen at
            // the end.
            Button settings = Btn("SettingsButton", root), leaderboard = Btn("LeaderboardButton", root);
            Share("ShareFacebook", root, SocialNetwork.Facebook);
            Share("ShareNative", root, SocialNetwork.Native);

            // The barber's speech: the text goes inside Bubble, which is inside Message.
            BarbershopMessage message = R("Message", root).gameObject.AddComponent<BarbershopMessage>();
            message.bubble = R("Bubble", message.transform);
            message.text = Label("BarberSays", message.bubble);

            // the gym light's animator picks a random animation each time its state starts
            Animator light = R("GymLight", root).gameObject.AddComponent<Animator>();
            light.AddBehaviour("Idle", ScriptableObject.CreateInstance<GymLightState>());
            light.Play("Idle");

            WorldSelect select = R("WorldSelect", root).gameObject.AddComponent<WorldSelect>();
            // Five chairs, Chair1 to Chair5, are made whatever the number of worlds; each chair's
            // animator gets an Out event at 0.4 that calls OnTransitionOut.
            select.chairs = Enumerable.Range(1, 5).Select(n =>
            {
                BarbershopChair chair = R("Chair" + n, select.transform).gameObject.AddComponent<BarbershopChair>();
                chair.GetComponent<Animator>().AddEvent("Out", 0.4f, "OnTransitionOut");
                Label("Chair", chair.transform, "Barber chair " + n);
                return chair;
            }).ToArray();

            // the list is one item high: scrolled to item i, its normalized position is 1 - i / 4
            RectTransform view = SceneKit.Rect("WorldList", select.transform, 1000, 300, typeof(ScrollList));
            var list = view.GetComponent<ScrollList>();
            list.horizontal = false;
            SceneKit.Set(list, "startIndex", -1);   // no snap on the first layout: the screen scrolls to the last played world
            RectTransform content = R("Content", view, typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            // Anchored to the top edge and stretched across with zero size delta, so the content
            // is exactly as wide as the view and grows downward from the top as the
            // ContentSizeFitter sets its height.
            content.anchorMin = new Vector2(0, 1);
            content.anchorMax = Vector2.one;
            content.pivot = new Vector2(0.5f, 1);
            content.sizeDelta = Vector2.zero;
            // Rows keep their own preferred height instead of being stretched to fill the content.
            content.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
            content.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            list.content = content;
            select.scrollRect = list;

            // Sorting by index creates World1, World2 and so on in world order, which is also the
            // order of select.items, whatever order LoadAll returns.
            select.items = Resources.LoadAll<WorldDefinition>("World Definitions").OrderBy(w => w.index).Select(world =>
            {
                // Prefix for the item's object names, such as "W1 " for index 0, giving names like
                // "W1 name" and "W1 play" that click and show use.
                string w = "W" + (world.index + 1) + " ";
                WorldSelectItem item = R("World" + (world.index + 1), content).gameObject.AddComponent<WorldSelectItem>();
                // 300 is the view's height, so exactly one row fills the list, as the normalized
                // position formula above needs: with five worlds, row 0 is at 1, row 2 at 0.5 and
                // row 4 at 0.
                item.GetComponent<LayoutElement>().minHeight = 300;
                item.definition = world;
                item.worldSprite = SceneKit.Blank;
                item.background = Img("Background", R("Scenery", item.transform));
                item.locked = R("Locked", item.transform);
                item.lockedNameText = Label(w + "locked", item.locked);
                item.lockedTagline = Label(w + "locked tagline", item.locked);
                item.unlocked = R("Unlocked", item.transform);
                item.unlockedNameText = Label(w + "name", item.unlocked);
                item.unlockedTagline = Label(w + "tagline", item.unlocked);
                item.playContainer = Label(w + "play", item.unlocked, "PLAY").gameObject;
                item.progressBar = Bar(w + "progress", item.unlocked);
                // The stamp's animator raises OnStampHit three times during its Stamp clip, at
                // 0.25, 0.5 and 0.75; StampRelay on the same object forwards each one to the
                // WorldSelectItem above it.
                item.stamp = R(w + "stamp", item.unlocked).gameObject.AddComponent<Animator>();
                item.stamp.gameObject.AddComponent<StampRelay>();
                for (int hit = 1; hit <= 3; hit++) { item.stamp.AddEvent("Stamp", 0.25f * hit, "OnStampHit"); }
                item.stampTitle = Label(w + "difficulty", item.stamp.transform);
                item.stampValue = Label(w + "coins x", item.stamp.transform);
                item.stampBackground = Img("StampBackground", item.stamp.transform);
                return item;
            }).ToArray();

            // The unlock-all row is a label plus the unlock_all_mos item it sells, set by field
            // name.
            UnlockAllItem unlockAll = R("UnlockAll", root).gameObject.AddComponent<UnlockAllItem>();
            Label("UnlockAllText", unlockAll.transform, "UNLOCK ALL WORLDS");
            SceneKit.Set(unlockAll, "instantIAPItem", Resources.Load<IAPItem>("IAP Items/unlock_all_mos"));

            BarbershopScreen barbershop = root.gameObject.AddComponent<BarbershopScreen>();
            // The screen is wired only to the parts it reaches directly; world items and chairs
            // are reached through worldSelect.
            barbershop.barberStoreButton = store;
            barbershop.settingsButton = settings;
            barbershop.leaderboardButton = leaderboard;
            barbershop.message = message;
            barbershop.worldSelect = select;
            return barbershop;
        }

        /// <summary>
        /// The SpawnManager with the pooled UI prefabs (inactive, as prefabs are).
        /// </summary>
        private static void BuildPool()
        {
            var pool = SceneKit.Add<SpawnManager>("SpawnManager", null);

            // The high score row template; its trophy sprites go in gold, silver, bronze order.
            HighScoreItem score = R("HighScoreItem", pool.transform).gameObject.AddComponent<HighScoreItem>();
            SceneKit.Fill(score);
            score.trophySprites = new[] { Frame("trophy_gold"), Frame("trophy_silver"), Frame("trophy_bronze") };
            // Commands.Show finds the player's own leaderboard row by comparing a row's background
            // colour with this exact value.
            score.userColor = new Color(1f, 0.85f, 0.3f);

            MessagePopup popup = R("MessagePopup", pool.transform).gameObject.AddComponent<MessagePopup>();
            SceneKit.Fill(popup);
            // The Shadow goes on the object holding the popup's text, not on the popup root.
            popup.shadow = popup.text.gameObject.AddComponent<Shadow>();
            popup.textColor = Color.white;

            // Each template is deactivated, as a prefab would be, and registered under its object
            // name, so the pool keys are HighScoreItem and MessagePopup.
            pool.prefabs = new[] { score.gameObject, popup.gameObject }.Select(prefab =>
            {
                prefab.SetActive(false);
                return new Pooling<SpawnManager>.Prefab { name = prefab.name, prefab = prefab };
            }).ToArray();
        }

        /// <summary>
        /// A screen fills its parent, and its object is named after its type, such as StoreScreen,
        /// which is the name Commands.Show prints.
        /// </summary>
        private static T Screen<T>(RectTransform screens) where T : UIScreen
        {
            return Full(typeof(T).Name, screens).gameObject.AddComponent<T>();
        }

        /// <summary>
        /// The bar's background is 600 by 40; it gets one icon per name in ProgressBar.IconType,
        /// named after that name, and every icon starts hidden.
        /// </summary>
        private static ProgressBar Bar(string name, Transform parent)
        {
            ProgressBar bar = R(name, parent).gameObject.AddComponent<ProgressBar>();
            bar.background = Img("Background", bar.transform);
            bar.background.rectTransform.sizeDelta = new Vector2(600, 40);
            bar.fill = Img("Fill", bar.transform);
            bar.bestFill = Img("BestFill", bar.transform);
            bar.icons = Enum.GetNames(typeof(ProgressBar.IconType)).Select(icon => Img(icon, bar.transform)).ToArray();
            foreach (Image icon in bar.icons) { icon.gameObject.SetActive(false); }
            return bar;
        }

        /// <summary>
        /// The button's network is set by field name; Facebook and Native are the two used here.
        /// </summary>
        private static void Share(string name, Transform parent, SocialNetwork network)
        {
            SceneKit.Set(R(name, parent).gameObject.AddComponent<ShareButton>(), "socialNetwork", network);
        }

        /// <summary>
        /// Every object built here starts as a 100 by 100 rect unless a caller resizes or stretches
        /// it.
        /// </summary>
        private static RectTransform R(string name, Transform parent, params Type[] types)
        {
            return SceneKit.Rect(name, parent, 100, 100, types);
        }

        /// <summary>
        /// Anchors at both corners of the parent with zero size delta make the rect cover its
        /// parent exactly, at any parent size.
        /// </summary>
        private static RectTransform Full(string name, Transform parent)
        {
            RectTransform rect = R(name, parent);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            return rect;
        }

        /// <summary>
        /// The text defaults to empty; Commands.Show skips empty texts, so a label only shows up
        /// there once it is given text.
        /// </summary>
        private static Text Label(string name, Transform parent, string text = "")
        {
            var label = R(name, parent, typeof(Text)).GetComponent<Text>();
            label.text = text;
            return label;
        }

        /// <summary>
        /// Every image starts with the shared blank sprite.
        /// </summary>
        private static Image Img(string name, Transform parent)
        {
            var image = R(name, parent, typeof(Image)).GetComponent<Image>();
            image.sprite = SceneKit.Blank;
            return image;
        }

        /// <summary>
        /// Only a Button component is added: no image and no click handler.
        /// </summary>
        private static Button Btn(string name, Transform parent)
        {
            return R(name, parent, typeof(Button)).GetComponent<Button>();
        }

        /// <summary>
        /// A named 64 by 64 sprite cut from the lower-left corner of the blank texture, with a
        /// centred pivot.
        /// </summary>
        private static Sprite Frame(string name)
        {
            Sprite sprite = Sprite.Create(SceneKit.Blank.texture, new UnityEngine.Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        /// <summary>
        /// The stamp clip's events called the item's OnStampHit; the stand-in animator sends them to the stamp's own
        /// object, so the stamp passes them on to its item.
        /// </summary>
        private sealed class StampRelay : MonoBehaviour
        {
            private void OnStampHit()
            {
                // GetComponentInParent checks the stamp's own object first and then its parents,
                // reaching the item two levels up; DontRequireReceiver keeps the call quiet if
                // nothing there handles OnStampHit.
                GetComponentInParent<WorldSelectItem>().SendMessage("OnStampHit", SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
