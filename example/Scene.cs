/*
 * Builds the whole main scene from code between Host.BeginScene and Host.LoadScene: audio
 * categories, camera, game and drawing managers, then a canvas of UI screens. One Prefabs instance
 * is made first and shared, because season definitions, the player, pencils, lines, balls and
 * several screens take their prefabs from it. Each screen builder returns the behaviour stored in
 * PanelManager.panels at its PanelID index. Back-button wiring runs only after every slot is
 * filled, since BackTo finds screens by that index. Buttons and back events are bound to a target
 * object and a method name given as a string, sometimes with one argument.
 */
using DWTD4;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    /// <summary>Builds the main scene in code, as the scene file would hold it, and loads it.</summary>
    public static class Scene
    {
        public static void Load()
        {
            Host.BeginScene();
            // Fills AudioController.Categories before any scene object is created.
            SetAudioCategories();
            var prefabs = new Prefabs();
            // Levels builds the season definitions from the same prefab set the game and screens
            // use below.
            var seasons = new Levels(prefabs).Seasons();

            var camera = Go("Main Camera", null, 0, 0).Add<Camera>();
            camera.backgroundColor = new Color(0.2f, 0.2f, 0.3f);
            // At z -10 the camera sits in front of the z 0 plane that DrawingManager flattens
            // every pointer point onto.
            camera.transform.position = new Vector3(0, 0, -10);
            camera.MakeMain();
            // DrawingManager.Update turns the mouse position into a world point through
            // MainCam.Inst.cam, so this link must be set before drawing is enabled.
            camera.gameObject.Add<MainCam>().cam = camera;

            var game = Go("Game").Add<Game>();
            game.seasonDefinitions = seasons.ToArray();
            // Set assigns a member by its name as a string, unlike the fields assigned directly
            // around it.
            game.Set("pencils", prefabs.Pencils);
            // Four colours, as many as Rarity has values: white, blue, magenta, yellow, in that
            // order.
            game.rarityColors = new[] { Color.white, Color.blue, Color.magenta, Color.yellow };
            game.playerPrefab = prefabs.Player;
            game.levelTransitionTime = 0.5f;
            game.countdownTime = 3;
            // Arts fills the array that is indexed by Environment (Park, Train, Space).
            game.characterArtAssignments = prefabs.Arts;
            game.spriteStencilMaterial = new Material { name = "SpriteStencil" };
            game.defaultRopeMaterial = new Material { name = "Rope" };
            game.cannonPfx = prefabs.Pfx;

            var drawing = Go("DrawingManager").Add<DrawingManager>();
            drawing.defaultLinePrefab = prefabs.Line;
            drawing.ballPrefab = prefabs.Ball;
            drawing.material = new PhysicsMaterial2D { name = "Line" };
            // DrawingManager.Awake calls SetActive(false) on this object, so it must be created
            // and assigned here, or that call throws.
            drawing.ftueEraserInstance = Go("FtueEraser", drawing.transform);
            // Unity calls Update only on an enabled behaviour, so no pointer input becomes lines
            // or balls until something enables the manager.
            drawing.enabled = false;

            Go("RemoteSync").Add<RemoteSync>();
            Go("ValvalioHub").Add<ValvalioHub>();

            var canvas = Ui("Canvas", null).Add<Canvas>();
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920, 1080);
            canvas.gameObject.Add<ScreenOrientationChecker>();
            var c = canvas.transform;
            var panels = Ui("Panels", c).Add<PanelManager>();

            // Twelve slots, one per PanelID value. Each is filled exactly once below, and the cast
            // enum value is the index PanelManager.panels is read by.
            var screens = new Behaviour[12];
            screens[(int)PanelID.MainMenu] = MainMenu(c);
            screens[(int)PanelID.HUD] = Hud(c, prefabs);
            screens[(int)PanelID.EOR] = Eor(c);
            // Settings gets a back button only; its back behaviour is wired after the array is
            // complete.
            screens[(int)PanelID.Settings] = Nav(Ui("Settings", c, false), back: true);
            screens[(int)PanelID.LevelSelect] = LevelSelect(c, prefabs);
            screens[(int)PanelID.SeasonSelect] = SeasonSelect(c);
            screens[(int)PanelID.SketchbookSelect] = SketchbookSelect(c);
            screens[(int)PanelID.PencilSelect] = PencilSelect(c);
            screens[(int)PanelID.Jackpot] = Jackpot(c);
            screens[(int)PanelID.Scratchie] = Scratchie(c, prefabs);
            screens[(int)PanelID.Nav] = NavBar(c);
            screens[(int)PanelID.Currency] = Currency(c);
            panels.panels = screens;
            // Back chain: level select goes back to sketchbook select, that to season select, that
            // to the main menu. Each of these screens got a NavMenuPanel from Nav, which BackTo
            // needs.
            BackTo(screens, panels, PanelID.LevelSelect, PanelID.SketchbookSelect);
            BackTo(screens, panels, PanelID.SketchbookSelect, PanelID.SeasonSelect);
            BackTo(screens, panels, PanelID.SeasonSelect, PanelID.MainMenu);
            // Settings open over season select: back closes them and sets its animations going again.
            var settings = (NavMenuPanel)screens[(int)PanelID.Settings];
            // Both flags are set in one chained assignment; usePrevNavPanelOnBack is set for this
            // panel alone, none of the BackTo screens gets it.
            settings.overrideBackButton = settings.usePrevNavPanelOnBack = true;
            // Unlike BackTo, no EnableScreen listener follows: only Settings is disabled, and the
            // screen beneath is not switched.
            settings.backButtonEvent.AddPersistentListener(panels, "DisableScreen", PanelID.Settings);
            settings.backButtonEvent.AddPersistentListener(screens[(int)PanelID.SeasonSelect], "ToggleAnims", true);
            // The popup container is held by PanelManager, outside the panels array.
            panels.popupController = Popups(c);

            var fader = Ui("Fader", c).Add<Fader>();
            fader.image = fader.gameObject.Add<Image>();
            var bars = Ui("ViewportBars", c).Add<ViewportBars>();
            // Two images, left then right, both children of the bars object.
            bars.bars = new[] { Ui("LeftBar", bars.transform).Add<Image>(), Ui("RightBar", bars.transform).Add<Image>() };

            var promo = Ui("CrossPromo", c);
            promo.transform.position = new Vector3(960, 540);
            promo.Add<Image>();
            var crossPromo = promo.Add<NativeCrossPromo>();
            var test = Ui("AdsTest", c).Add<ValvalioAdsTest>();
            // The test panel gets its cross-promo and two buttons by member name; the buttons are
            // made with no target or method, so nothing is bound to them here.
            test.Set("crossPromo", crossPromo);
            test.Set("buttonShowNative", Btn(test.transform, "ShowNative", null, null));
            test.Set("buttonHideNative", Btn(test.transform, "HideNative", null, null));

            // Only objects without a parent are passed to Validate, after every field above is
            // set; loading comes last.
            foreach (var g in Host.SceneObjects) if (g.transform.parent == null) g.Validate();
            Host.LoadScene();
        }

        /// <summary>
        /// Maps audio ids to categories: the four looping effects share Looped_SFX, the boulder
        /// roll has its own, and both music loops go to Music.
        /// </summary>
        static void SetAudioCategories()
        {
            foreach (var id in new[] { "Obstacle_Bee_Moving_Lp", "Space_Whoosh_Lp", "Line_Draw_Lp", "Player_Footstep" })
                AudioController.Categories[id] = "Looped_SFX";
            AudioController.Categories["Obstacle_Boulder_Roll_Lp"] = "SFX_BoulderAudio";
            AudioController.Categories["Music_Menu_Lp"] = "Music";
            AudioController.Categories["Music_Level_Lp"] = "Music";
        }

        /// <summary>
        /// Adds a NavMenuPanel to the screen with the chosen buttons; every flag defaults to false,
        /// so MainMenu shows pencils only and Settings shows back only.
        /// </summary>
        static NavMenuPanel Nav(GameObject screen, bool pencils = false, bool settings = false, bool back = false)
        {
            var nav = screen.Add<NavMenuPanel>();
            nav.showPencilsButton = pencils;
            nav.showSettingsButton = settings;
            nav.showBackButton = back;
            // Each panel gets its own UnityEvent, to which BackTo and the settings wiring add
            // listeners; without it those calls would meet a null event.
            nav.backButtonEvent = new UnityEvent();
            return nav;
        }

        /// <summary>The screen's back button leaves it for the screen above it.</summary>
        static void BackTo(Behaviour[] screens, PanelManager panels, PanelID from, PanelID to)
        {
            // GetComponent finds the NavMenuPanel that Nav added to the same object as the
            // returned screen behaviour. A screen built without Nav gives null here, and the next
            // line throws.
            var nav = screens[(int)from].GetComponent<NavMenuPanel>();
            nav.overrideBackButton = true;
            // Listeners are added in this order: first hide the current screen, then show the
            // target one.
            nav.backButtonEvent.AddPersistentListener(panels, "DisableScreen", from);
            nav.backButtonEvent.AddPersistentListener(panels, "EnableScreen", to);
        }

        static Behaviour MainMenu(Transform c)
        {
            var screen = Ui("MainMenu", c);
            var menu = screen.Add<PNL_MainMenu>();
            // Pencils button only, with no back button, since the main menu ends the back chain.
            Nav(screen, pencils: true);
            Label(screen.transform, "Title", "Draw the way");
            // The TapToPlay button is bound to BtnTapToPlay on the menu behaviour.
            Btn(screen.transform, "TapToPlay", menu, "BtnTapToPlay");
            return menu;
        }

        static Behaviour Hud(Transform c, Prefabs prefabs)
        {
            var screen = Ui("HUD", c, false);
            var t = screen.transform;
            var hud = screen.Add<PNL_HUD>();
            hud.countdownText = Label(t, "Countdown");
            var levelLabel = Label(t, "LevelLabel");
            // The level text is a UILocLabelText on the label's own object, so its string comes
            // from a LocIDs line through SetCSVLineNo rather than being set directly.
            hud.levelText = levelLabel.gameObject.Add<UILocLabelText>();
            hud.leadSlider = Ui("Lead", t).Add<Slider>();
            // The slider's RectTransform is kept alongside it and sized 400 by 40.
            hud.leadSliderRt = (RectTransform)hud.leadSlider.transform;
            hud.leadSliderRt.sizeDelta = new Vector2(400, 40);
            hud.starMarkerAnim3 = Anim(t, "Star3Marker");
            // Each star marker keeps both its animator and its RectTransform, taken from the same
            // object.
            hud.starMarkerRt3 = (RectTransform)hud.starMarkerAnim3.transform;
            hud.starMarkerAnim2 = Anim(t, "Star2Marker");
            hud.starMarkerRt2 = (RectTransform)hud.starMarkerAnim2.transform;
            // Draw calls BtnSetLocked with false; Erase and Hint call their methods with no
            // argument. Each button's object also gets an Animator, which the HUD holds.
            hud.drawingBtnAnim = Btn(t, "Draw", hud, "BtnSetLocked", false).gameObject.Add<Animator>();
            hud.erasingBtnAnim = Btn(t, "Erase", hud, "BtnSetErasing").gameObject.Add<Animator>();
            hud.hintButtonAnim = Btn(t, "Hint", hud, "BtnHint").gameObject.Add<Animator>();
            // The hint count sits under the hint button and shows HintsAvailable through IntField.
            Label(hud.hintButtonAnim.transform, "Hints").gameObject.Add<IntField>().field = IntField.DataField.HintsAvailable;
            hud.hintPfx = Ui("HintSparkle", t, false);
            hud.eraserPulseScale = 0.2f;
            hud.eraserPulseSpeed = 5;
            hud.eraserSpeed = 2;
            hud.scratchieDisplay = Ui("ScratchTicketShown", t, false);
            hud.scratchieFlyoutPrefab = prefabs.FlyoutPrefab;
            // Restart and Retry call two different methods, Restart and ResetLevel.
            Btn(t, "Restart", hud, "Restart");
            Btn(t, "Retry", hud, "ResetLevel");
            return hud;
        }

        static Behaviour Eor(Transform c)
        {
            var screen = Ui("EOR", c, false);
            var t = screen.transform;
            var eor = screen.Add<PNL_EOR>();
            eor.background = screen.Add<Image>();
            eor.titleText = Label(t, "Title", "Level complete");
            eor.characterImage = Ui("Character", t).Add<Image>();
            // Three star labels in order, star one first, held as GameObjects.
            eor.stars = new[] { Label(t, "Star1", "*").gameObject, Label(t, "Star2", "*").gameObject, Label(t, "Star3", "*").gameObject };
            eor.coinsText = Label(t, "Coins");
            eor.jackpotButton = Btn(t, "Jackpot", eor, "BtnJackpot").gameObject;
            // The jackpot button's object also gets an Image, kept in its own field.
            eor.jackpotButtonImage = eor.jackpotButton.Add<Image>();
            eor.winAnimParent = t;
            eor.anims = new[] { Anim(t, "CharacterAnim") };
            Btn(t, "Continue", eor, "BtnContinue");
            return eor;
        }

        static Behaviour LevelSelect(Transform c, Prefabs prefabs)
        {
            var screen = Ui("LevelSelect", c, false);
            var t = screen.transform;
            var select = screen.Add<PNL_LevelSelect>();
            Nav(screen, pencils: true, back: true);
            select.levelButtonPrefab = prefabs.LevelButton;
            select.levelButtonHolder = Ui("Levels", t).transform;
            // PageLeft calls PageDown and PageRight calls PageUp.
            select.leftButton = Btn(t, "PageLeft", select, "PageDown").gameObject;
            select.rightButton = Btn(t, "PageRight", select, "PageUp").gameObject;
            select.unlockButton = Btn(t, "UnlockSketchbook", select, "BtnManuallyUnlock").gameObject;
            select.totalStarsText = Label(t, "TotalStars");
            return select;
        }

        /// <summary>A scrolling list of two choices, each slot its stars holding its button and lock.</summary>
        static (UI_Scroll, Text[], GameObject[]) Choices(Transform t, MonoBehaviour select, string kind)
        {
            var scroll = Ui("Scroll", t).Add<UI_Scroll>();
            // The scroll's own Image is kept as buttonScroll.
            scroll.buttonScroll = scroll.gameObject.Add<Image>();
            var stars = new Text[2];
            var locks = new GameObject[2];
            // Worked for kind Season: slot 0 makes label Season1Stars, a button named Season
            // calling BtnSeason with 0, and lock Season1Lock; slot 1 does the same with 2 in the
            // names and 1 as the argument.
            for (int i = 0; i < 2; i++)
            {
                stars[i] = Label(scroll.transform, kind + (i + 1) + "Stars");
                // Both buttons share one name and one method; only the index argument tells them
                // apart.
                var button = Btn(stars[i].transform, kind, select, "Btn" + kind, i);
                locks[i] = Label(button.transform, kind + (i + 1) + "Lock", "locked").gameObject;
            }
            return (scroll, stars, locks);
        }

        static Behaviour SeasonSelect(Transform c)
        {
            var screen = Ui("SeasonSelect", c, false);
            var t = screen.transform;
            var select = screen.Add<PNL_SeasonSelect>();
            // Only this screen shows the settings button, which matches Settings opening over it.
            Nav(screen, pencils: true, settings: true, back: true);
            (select.scroll, select.seasonStarTexts, select.seasonLocks) = Choices(t, select, "Season");
            // These are the anims of the panel whose ToggleAnims the settings back event calls.
            select.anims = new[] { Anim(t, "SeasonAnim") };
            return select;
        }

        static Behaviour SketchbookSelect(Transform c)
        {
            var screen = Ui("SketchbookSelect", c, false);
            var t = screen.transform;
            var select = screen.Add<PNL_SketchbookSelect>();
            Nav(screen, pencils: true, back: true);
            (select.scroll, select.sketchbookStarTexts, select.sketchbookLocks) = Choices(t, select, "Sketchbook");
            select.unlockAnnouncement = Label(t, "SketchbookUnlocked", "New sketchbook unlocked!").gameObject;
            return select;
        }

        static Behaviour PencilSelect(Transform c)
        {
            var screen = Ui("PencilSelect", c, false);
            var t = screen.transform;
            var select = screen.Add<PNL_PencilSelect>();
            // Back button only. This screen is not in the BackTo chain, so Load adds no listeners
            // to its back event.
            Nav(screen, back: true);
            select.nameText = Label(t, "PencilName").gameObject.Add<UILocLabelText>();
            select.stateText = Label(t, "PencilState");
            select.pencilImage = Ui("PencilImage", t).Add<Image>();
            select.buyButton = Btn(t, "Buy", select, "BtnBuy").gameObject;
            select.adButton = Btn(t, "WatchAd", select, "BtnWatchAd").gameObject;
            select.chooseButton = Btn(t, "Choose", select, "BtnChoose").gameObject;
            Btn(t, "Next", select, "BtnNext");
            Btn(t, "Previous", select, "BtnPrevious");
            return select;
        }

        static Behaviour Jackpot(Transform c)
        {
            var screen = Ui("Jackpot", c, false);
            var t = screen.transform;
            var jackpot = screen.Add<PNL_Jackpot>();
            // Probabilities 0.5, 0.3 and 0.2 add up to 1. Times 2 has two wheel rotations, 0 and
            // 180, and the others have one each.
            jackpot.multipliers = new[]
            {
                new PNL_Jackpot.MultiplierSpec { multiplier = 2, probability = 0.5f, wheelRotations = new[] { 0f, 180f } },
                new PNL_Jackpot.MultiplierSpec { multiplier = 3, probability = 0.3f, wheelRotations = new[] { 90f } },
                new PNL_Jackpot.MultiplierSpec { multiplier = 5, probability = 0.2f, wheelRotations = new[] { 270f } },
            };
            jackpot.anim = screen.Add<Animator>();
            // The Spin trigger maps to state Spin with a clip length of 2, and ShowSpin is
            // registered on that state at 2, the same value as the clip length.
            jackpot.anim.triggerStates["Spin"] = "Spin";
            jackpot.anim.clipLengths["Spin"] = 2;
            jackpot.anim.events.Add(("Spin", 2, "ShowSpin"));
            jackpot.spinTransform = Ui("Wheel", t).transform;
            jackpot.coinsCollectedText = Label(t, "CoinsCollected");
            jackpot.coinsWonText = Label(t, "CoinsWon");
            jackpot.characterAnim = Anim(t, "JackpotCharacter");
            Btn(t, "Spin", jackpot, "BtnSpin");
            // Respin calls the same BtnSpin as Spin, but passes true.
            Btn(t, "Respin", jackpot, "BtnSpin", true);
            Btn(t, "Close", jackpot, "BtnClose");
            return jackpot;
        }

        static Behaviour Scratchie(Transform c, Prefabs prefabs)
        {
            var screen = Ui("Scratchie", c, false);
            var scratchie = screen.Add<PNL_Scratchie>();
            scratchie.cardPrefab = prefabs.Card;
            scratchie.cardParent = screen.transform;
            // Three rewards in order: 100 coins, 1 hint, 50 coins.
            scratchie.rewards = new System.Collections.Generic.List<PNL_Scratchie.RewardDefinition>
            {
                new PNL_Scratchie.RewardDefinition { type = PNL_Scratchie.RewardType.Coins, amount = 100 },
                new PNL_Scratchie.RewardDefinition { type = PNL_Scratchie.RewardType.Hints, amount = 1 },
                new PNL_Scratchie.RewardDefinition { type = PNL_Scratchie.RewardType.Coins, amount = 50 },
            };
            return scratchie;
        }

        static Behaviour NavBar(Transform c)
        {
            var screen = Ui("Nav", c, false);
            var t = screen.transform;
            var nav = screen.Add<PNL_Nav>();
            nav.pencilsButton = Btn(t, "Pencils", nav, "BtnPencils").gameObject;
            nav.pencilsButton.Add<Animator>();
            // The new-pencils marker is a child of the pencils button.
            nav.pencilsNotificationObjects = new[] { Ui("PencilsNew", nav.pencilsButton.transform) };
            nav.settingsButton = Btn(t, "SettingsButton", nav, "BtnSettings").gameObject;
            // CoinBoost calls BtnStore.
            nav.coinBoostButton = Btn(t, "CoinBoost", nav, "BtnStore").gameObject;
            nav.backButton = Btn(t, "Back", nav, "BtnBack").gameObject;
            return nav;
        }

        static Behaviour Currency(Transform c)
        {
            var screen = Ui("Currency", c, false);
            var t = screen.transform;
            var currency = screen.Add<PNL_Currency>();
            // Coins and hints are IntFields; the star count is a TextField under the Stars object,
            // which the panel keeps as starDisplay.
            Label(t, "CoinCount").gameObject.Add<IntField>().field = IntField.DataField.TotalCoins;
            Label(t, "HintCount").gameObject.Add<IntField>().field = IntField.DataField.HintsAvailable;
            currency.starDisplay = Ui("Stars", t);
            Label(currency.starDisplay.transform, "StarCount").gameObject.Add<TextField>().field = TextField.DataField.TotalStars;
            return currency;
        }

        static PopupWindowContainer Popups(Transform c)
        {
            // Three popups, each with a confirm button bound to its own method and a cancel button
            // bound to PopupCancelled on the container.
            var container = Ui("Popups", c, false).Add<PopupWindowContainer>();
            var t = container.transform;
            var quit = Ui("QuitPopup", t, false);
            Label(quit.transform, "Question", "Quit the game?");
            Btn(quit.transform, "Yes", container, "BtnQuit");
            Btn(quit.transform, "No", container, "PopupCancelled");
            var hints = Ui("FreeHintsPopup", t, false);
            Label(hints.transform, "Offer", "Watch a video for free hints?");
            Btn(hints.transform, "WatchVideo", container, "BtnFreeHints");
            Btn(hints.transform, "NoThanks", container, "PopupCancelled");
            var season = Ui("SeasonUnlockPopup", t, false);
            Label(season.transform, "Offer", "Unlock this season?");
            Btn(season.transform, "BuySeason", container, "BtnUnlockSeason");
            Btn(season.transform, "NotNow", container, "PopupCancelled");
            // popups holds them in the order quit, free hints, season unlock.
            container.popups = new[] { quit, hints, season };
            return container;
        }
    }
}
