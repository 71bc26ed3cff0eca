// Unity の役: Parade の二つのシーン（0: 読み込み画面、1: ゲーム）を作る。
// ゲーム自身の部品の参照、プレハブ、データだけを入れ、エンジンの参照はエンジンの代用品が白紙で埋める。
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parade.Example
{
    /// <summary>
    /// Builds both scenes in code. Register gives the Engine one builder per scene index, and each
    /// builder creates GameObjects, adds the game's components and fills their public fields. The
    /// game scene first puts managers on the main camera and builds the 3D world, then creates UI
    /// panels, wires references between them and adds BattleManager last. The string tables supply
    /// ids, and names, localization keys, sprites, clips and prefabs are derived from them in the
    /// same order, so one index means the same item in every array. Small helpers at the end build
    /// panels, texts, models and prefabs.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Ten enemy ids per stage, used as animal prefab keys and, interleaved, as the thirty
        /// members. All thirty must be distinct, or ToDictionary in GameScene throws.
        /// </summary>
        static readonly string[] idEnemysCity = { "Penguin", "Dog", "Cat", "Cow", "Zombie", "Gorilla", "Zebra", "Hippopotamus", "Horse", "Trex" };
        static readonly string[] idEnemysKitchen = { "Frog", "Chicken", "RubberDuck", "Sheep", "Ninja", "Flamingo", "Peacock", "Reindeer", "Panda", "Elephant" };
        static readonly string[] idEnemysPark = { "Turtle", "Rabbit", "Parrot", "Koala", "Robot", "Kangaroo", "Lion", "PolarBear", "Crocodile", "Giraffe" };
        /// <summary>
        /// Eight buildings per stage, indexed [stage][building]. The outer order must follow
        /// stages, and each inner length matches the eight buildingCosts.
        /// </summary>
        static readonly string[][] idBuildings = {
            new[] { "House", "Office", "Hall", "Skyscraper", "RedAndBlue", "GuitarAmp", "Bike", "StatueOfLiberty" },
            new[] { "Pans", "LadleAndSpatula", "Dripper", "EamesChair", "Refrigerator", "Fruits", "KetchapAndMustard", "Toaster" },
            new[] { "Playground", "Skatepark", "Fountain", "Hammock", "Buggy", "Conga", "Wheel", "Windmill" } };
        /// <summary>
        /// Eight instruments per stage in the same [stage][item] layout; each id later yields two
        /// clips.
        /// </summary>
        static readonly string[][] idInstruments = {
            new[] { "EGuitar1", "APiano1", "Clavinet", "Horn", "FX", "Flute1", "Scratch", "Rap" },
            new[] { "AGuitar", "EGuitar2", "EchoDrum", "EPiano", "Clap", "Drop", "Shaker", "Wave" },
            new[] { "APiano2", "Steelpan", "Conga", "Vibraslap", "Flute2", "Maraca", "KidsVoice", "Whistle" } };
        /// <summary>
        /// Roads, loop properties, loop names, resource arrays, base clips and skybox materials are
        /// all built from this array in this order.
        /// </summary>
        static readonly string[] stages = { "CITY", "KITCHEN", "PARK" };
        /// <summary>
        /// Free players come before purchased ones in every derived array (prefabs, name keys,
        /// sprites), so a player index means the same player in each.
        /// </summary>
        public static readonly string[] IdPlayersFree = { "boy", "girl", "man", "woman" };
        public static readonly string[] IdPlayersPurchased = { "king", "astronaut" };
        /// <summary>
        /// Each code becomes both a field name and a file name: Ja sets filenameJa to
        /// localizeJa.json.
        /// </summary>
        static readonly string[] languages = { "En", "Ja", "Gr", "Fr", "Sp", "It", "Pr", "Ru", "Vi", "Th", "ChKan", "ChHan", "Kr" };

        public static void Register()
        {
            // Program.Start loads scene 0; the scene 1 builder runs only when index 1 is loaded.
            Engine.RegisterScene(0, LoadingScene);
            Engine.RegisterScene(1, GameScene);
        }

        // ---------------- scene 0 ----------------
        static void LoadingScene()
        {
            // Tagged MainCamera so Camera.main finds it. Host.Describe finds no GameManager on it
            // and reports loading.
            new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            // Created with its Canvas enabled, unlike the default hidden panel.
            var loading = Panel("LoadingScreen", null, true);
            loading.AddComponent<LoadingController>().heart = Ui<Image>("heart", loading.transform);

            var localization = new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
            // Reflection sets one public field per language code. A code with no matching field
            // makes GetField return null and SetValue throw.
            foreach (var lang in languages)
                Set(localization, "filename" + lang, "localize" + lang + ".json");

            new GameObject("NotificationManager").AddComponent<NotificationManager>();
        }

        // ---------------- scene 1 ----------------
        static void GameScene()
        {
            // Main Camera: Camera.main.GetComponent<...>() で届く部品
            var cam = new GameObject("Main Camera", typeof(Camera), typeof(PhysicsRaycaster), typeof(UnityEngine.PostProcessing.PostProcessingBehaviour), typeof(Skybox)) { tag = "MainCamera" };
            var resourceManager = cam.AddComponent<ResourceManager>();
            var timeManager = cam.AddComponent<TimeManager>();
            var pointManager = cam.AddComponent<PointManager>();
            var audioManager = cam.AddComponent<AudioManager>();
            var adManager = cam.AddComponent<AdManager>();
            var touchManager = cam.AddComponent<TouchManager>();
            var recordManager = cam.AddComponent<RecordManager>();
            var trickController = cam.AddComponent<TrickController>();
            var beatChecker = cam.AddComponent<BeatChecker>();
            var challengeManager = cam.AddComponent<ChallengeManager>();
            var tutorialManager = cam.AddComponent<TutorialManager>();
            // Host.Describe reaches GameManager and PointManager through Camera.main, so both must
            // stay on this object.
            var gameManager = cam.AddComponent<GameManager>();
            var cameraController = cam.AddComponent<CameraController>();
            var cameraModeController = cam.AddComponent<CameraModeController>();
            // One mixer shared by AdManager, GameManager and SettingController.
            var mixer = new AudioMixer { name = "AudioMixer" };

            // 3D の世界
            var animalPrefabs = idEnemysCity.Concat(idEnemysKitchen).Concat(idEnemysPark).ToDictionary(id => id, id => Prefab(Animal(id)));
            // Six people prefabs, free then purchased. Together with the animal prefabs they make
            // up the characters array, people first at indices 0 to 5.
            var peoplePrefabs = IdPlayersFree.Concat(IdPlayersPurchased).Select(id => Prefab(Person(id))).ToArray();

            var playersManager = new GameObject("Players").AddComponent<PlayersManager>();
            // A live boy instance under Players, separate from its prefab; Host.Describe builds
            // its player line from Players' children.
            Person("boy").transform.SetParent(playersManager.transform, false);
            playersManager.characters = peoplePrefabs.Concat(animalPrefabs.Values).ToArray();
            playersManager.successFX = Prefab(Model("SuccessFX", new Vector3(1, 0.1f, 1)));

            var memberController = new GameObject("Members").AddComponent<MemberController>();
            memberController.playersManager = playersManager;
            memberController.appearLineFX = Prefab(new GameObject("AppearLineFX"));
            memberController.disappearLineFX = Prefab(new GameObject("DisappearLineFX"));
            memberController.enemyDisappearFX = Prefab(new GameObject("EnemyDisappearFX"));
            memberController.paperShowerOwnedAnimal = Prefab(new GameObject("PaperShower"));
            // Players and members reference each other, so this back link is set once both exist.
            playersManager.memberController = memberController;

            var landscapeController = new GameObject("Landscape").AddComponent<LandscapeController>();
            // One road per stage, named RoadCITY, RoadKITCHEN and RoadPARK, all under Landscape.
            landscapeController.roads = stages.Select(s => Road("Road" + s, landscapeController.transform)).ToArray();
            landscapeController.roadCover = new GameObject("RoadCover", typeof(SpriteRenderer));
            landscapeController.playersManager = playersManager;

            var buildingController = new GameObject("Buildings").AddComponent<BuildingController>();
            buildingController.playersManager = playersManager;
            // The building controller gets the first road, the City one.
            buildingController.roads = landscapeController.roads[0];
            // A live House instance sits under Buildings from the start, besides the prefab lists
            // built next.
            Building(idBuildings[0][0]).transform.SetParent(buildingController.transform, false);
            var buildingPrefabs = idBuildings.Select(ids => ids.Select(id => Prefab(Building(id))).ToArray()).ToArray();

            var loopAnimationController = new GameObject("LoopAnimations").AddComponent<LoopAnimationController>();
            loopAnimationController.playersManager = playersManager;
            // One loop property per stage, each with two items of five animations, matching the
            // five loop names per stage below.
            loopAnimationController.propertys = stages.Select(s => LoopProperty(s, loopAnimationController.transform)).ToArray();
            loopAnimationController.animationNameCity = LoopNames(0);
            loopAnimationController.animationNameKitchen = LoopNames(1);
            loopAnimationController.animationNamePark = LoopNames(2);

            var markerController = new GameObject("Markers").AddComponent<MarkerController>();
            // Each move fills a field named marker plus the move, such as markerDown. Every move
            // but Coin also fills a tulip field, so no tulipCoin field is set.
            foreach (var move in new[] { "Down", "Up", "Turn", "Coin", "Tap" })
            {
                Set(markerController, "marker" + move, Prefab(Mole("Marker" + move)));
                if (move != "Coin") Set(markerController, "tulip" + move, Prefab(new GameObject("Tulip" + move, typeof(Animator))));
            }

            var obstacleController = new GameObject("Obstacles").AddComponent<ObstacleController>();
            obstacleController.ufo = new GameObject("UFO", typeof(UFOController));
            obstacleController.playersManager = playersManager;
            // The drone is a root object, not under Obstacles; BattleManager takes it from this
            // field later.
            obstacleController.droneController = new GameObject("Drone").AddComponent<DroneController>();

            // UI
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
            // メニュー（Member: box, level, rhythm / Land: landscape）。ScreenController の Start が closeMenuSteram を購読するので先に
            var memberMenu = Menu("MemberMenu", canvas.transform, 3);
            var memberBox = Panel<MemberBoxController>("MemberBox", memberMenu.transform);
            var memberLevel = Panel<MemberLevelController>("MemberLevel", memberMenu.transform);
            var memberRhythm = Panel<MemberRhythmController>("MemberRhythm", memberMenu.transform);
            // Three tabs for three scroll views, in the same order: box, level, rhythm.
            memberMenu.scrollViews = new[] { memberBox.gameObject, memberLevel.gameObject, memberRhythm.gameObject };
            // LandMenu has one tab for its single scroll view.
            var landMenu = Menu("LandMenu", canvas.transform, 1);
            var landscapeBox = Panel<LandscapeBoxController>("LandscapeBox", landMenu.transform);
            landMenu.scrollViews = new[] { landscapeBox.gameObject };
            foreach (var menu in new[] { memberMenu, landMenu }) menu.pointManager = pointManager;

            // Screen and HUD are plain UI objects, each with an always-enabled Canvas;
            // Host.Describe leaves both out of its shown list by name.
            var screen = Ui<ScreenController>("Screen", canvas.transform);
            screen.gameObject.AddComponent<Canvas>();
            var hud = Ui<HUDController>("HUD", canvas.transform);
            hud.gameObject.AddComponent<Canvas>();
            var popup = Ui<PopupController>("Popups", canvas.transform);
            var takePicture = Panel<TakePictureController>("TakePicture", canvas.transform);
            var result = Panel<ResultController>("Result", canvas.transform);
            var setting = Panel<SettingController>("Setting", canvas.transform);
            var forceLogin = Panel<ForceLoginPopup>("ForceLoginPopup", canvas.transform);
            var profile = Panel<ProfileController>("Profile", canvas.transform);
            var characterSelect = Panel<CharacterSelectController>("CharacterSelect", canvas.transform);
            var coinShop = Panel<CoinShopController>("CoinShop", canvas.transform);
            // StageSelect hangs under Screen rather than Canvas, so its path and its OnScreen
            // ancestor walk go through Screen.
            var stageSelect = Panel<StageSelectController>("StageSelect", screen.transform);
            var stageInfo = Ui<StageInfoController>("StageInfo", canvas.transform);
            var challenge = Panel<ChallengeController>("Challenge", canvas.transform);
            var tutorial = Ui<TutorialController>("Tutorial", canvas.transform);
            // The tutorial object starts inactive, unlike the panels, which stay active with a
            // disabled Canvas.
            tutorial.gameObject.SetActive(false);
            var loginPopups = Panel("LoginPopups", canvas.transform);
            var appInfo = Panel("AppInfo", canvas.transform);
            var photoShot = Panel("PhotoShot", canvas.transform);
            var photoScreenshot = Panel("PhotoScreenshot", canvas.transform);

            // ---- 参照をつなぐ ----
            resourceManager.idMembers = Enumerable.Range(0, 30).Select(i => new[] { idEnemysCity, idEnemysKitchen, idEnemysPark }[i % 3][i / 3]).ToArray();
            // Localization keys are M_ plus the upper-cased id, so RubberDuck gives M_RUBBERDUCK.
            resourceManager.nameMembers = resourceManager.idMembers.Select(id => "M_" + id.ToUpper()).ToArray();
            // Reuses, by id, the same animal prefabs that went into the characters array.
            resourceManager.prefabMembers = resourceManager.idMembers.Select(id => animalPrefabs[id]).ToArray();
            resourceManager.spriteMembers = resourceManager.idMembers.Select(Art).ToArray();
            // ステージごとの建物と楽器（City, Kitchen, Park）
            for (int i = 0; i < 3; i++)
            {
                // These words differ in case from the stages array; they build field names such as
                // idBuildingsCity and prefabBuildingsPark.
                string stage = new[] { "City", "Kitchen", "Park" }[i];
                Set(resourceManager, "idBuildings" + stage, idBuildings[i]);
                Set(resourceManager, "nameBuildings" + stage, Keys("B_", idBuildings[i]));
                Set(resourceManager, "prefabBuildings" + stage, buildingPrefabs[i]);
                Set(resourceManager, "spriteBuildings" + stage, idBuildings[i].Select(Art).ToArray());
                Set(resourceManager, "idInstruments" + stage, idInstruments[i]);
                Set(resourceManager, "nameInstruments" + stage, Keys("I_", idInstruments[i]));
                // Two clips per instrument, named id plus 1 and id plus 2 (EGuitar11, EGuitar12).
                // Instrument k owns clips 2k and 2k+1, which gives 16 per stage.
                Set(resourceManager, "clipInstruments" + stage, idInstruments[i].SelectMany(id => new[] { Clip(id + "1"), Clip(id + "2") }).ToArray());
            }
            resourceManager.nameStage = stages.Select(s => "STAGE_" + s).ToArray();
            resourceManager.descriptionStage = stages.Select(s => "STAGE_" + s + "_DESCRIPTION").ToArray();
            resourceManager.spriteStages = stages.Select(Art).ToArray();
            resourceManager.idPlayersFree = IdPlayersFree;
            resourceManager.idPlayersPurchased = IdPlayersPurchased;
            resourceManager.namePlayers = Keys("P_", IdPlayersFree.Concat(IdPlayersPurchased).ToArray());
            resourceManager.spritePlayers = IdPlayersFree.Concat(IdPlayersPurchased).Select(Art).ToArray();
            // One cost per building slot: eight entries, like the eight buildings of each stage.
            resourceManager.buildingCosts = new[] { 0, 300, 600, 1000, 1500, 2000, 3000, 5000 };
            // Equals the number of entries in stages.
            resourceManager.stageNum = 3;

            pointManager.timeManager = timeManager;
            audioManager.buildingCtlr = buildingController;
            audioManager.claps = new[] { Clip("clap1"), Clip("clap2"), Clip("clap3") };
            // Two base clips per stage in stage order: baseCITY1, baseCITY2, baseKITCHEN1 and so
            // on, six in all.
            audioManager.baseClips = stages.SelectMany(s => new[] { Clip("base" + s + "1"), Clip("base" + s + "2") }).ToArray();
            adManager.audioMixer = mixer;
            touchManager.recordManager = recordManager;
            touchManager.gameManager = gameManager;
            touchManager.screenController = screen;
            touchManager.cameraController = cameraController;
            touchManager.tutorialController = tutorial;
            recordManager.memberThythmController = memberRhythm;
            recordManager.members = memberController.gameObject;
            beatChecker.playersManager = playersManager;
            challengeManager.screenController = screen;
            challengeManager.loopAnimationController = loopAnimationController;
            challengeManager.trickController = trickController;
            // Every public string field whose name starts with "string" gets CL_ plus the rest of
            // its name upper-cased, so a field stringFoo would hold CL_FOO. Fields of other types
            // or names keep their values.
            foreach (var f in typeof(ChallengeManager).GetFields().Where(f => f.FieldType == typeof(string) && f.Name.StartsWith("string")))
                f.SetValue(challengeManager, "CL_" + f.Name.Substring("string".Length).ToUpper());
            tutorialManager.screenController = screen;
            tutorialManager.tutorialController = tutorial;
            gameManager.screenController = screen;
            gameManager.landscapeController = landscapeController;
            gameManager.buildingController = buildingController;
            gameManager.landscapeBoxController = landscapeBox;
            gameManager.memberController = memberController;
            gameManager.loopAnimationController = loopAnimationController;
            gameManager.popupController = popup;
            gameManager.coinShopController = coinShop;
            gameManager.audioManager = audioManager;
            gameManager.audioMixer = mixer;
            // One skybox material per stage: SkyCITY, SkyKITCHEN, SkyPARK.
            gameManager.skyboxMaterial = stages.Select(s => new Material { name = "Sky" + s }).ToArray();
            cameraController.playersManager = playersManager;
            cameraController.uiController = screen;
            cameraController.canvasRect = canvas.GetComponent<RectTransform>();
            cameraModeController.photoShot = photoShot;
            cameraModeController.backButton = Ui<Button>("backButton", photoShot.transform);
            cameraModeController.shotButton = Ui<Button>("shotButton", photoShot.transform);
            cameraModeController.photoScreenshot = photoScreenshot;
            // The photo image sits one level deeper, inside photoFrame under photoScreenshot.
            cameraModeController.photo = Ui<Image>("photo", Ui("photoFrame", photoScreenshot.transform).transform);
            cameraModeController.closeButton = Ui<Button>("closeButton", photoScreenshot.transform);
            cameraModeController.shareButton = Ui<Button>("shareButton", photoScreenshot.transform);
            cameraModeController.screenController = screen;
            cameraModeController.popupController = popup;
            cameraModeController.hudController = hud;

            tutorial.textPanel = Panel("textPanel", tutorial.transform);
            Place(tutorial, tutorial.textPanel, "tutorialText");

            memberController.hudController = hud;
            memberController.memberBoxController = memberBox;
            playersManager.profileController = profile;

            screen.playersManager = playersManager;
            screen.challengeController = challenge;
            screen.stageSelectController = stageSelect;
            screen.settingController = setting;
            screen.menuViewControllerLand = landMenu;
            screen.menuViewControllerMember = memberMenu;
            screen.hudController = hud;
            screen.profileController = profile;
            screen.characterSelectController = characterSelect;
            screen.popupController = popup;
            screen.resultPopup = result.gameObject;
            screen.coinShop = coinShop.gameObject;
            screen.stageInfo = stageInfo.gameObject;
            screen.loginPopup = loginPopups;
            screen.appInfo = appInfo;
            screen.photoShot = photoShot;
            screen.point = Panel("point", screen.transform).AddComponent<Text>();
            screen.fps = Panel("debug", screen.transform).AddComponent<Text>();
            screen.homeUI = Panel("homeUI", screen.transform);
            // Each name is both the ScreenController field to fill and the name passed for the
            // object under homeUI, so each must be a public field of ScreenController.
            Place(screen, screen.homeUI, "startButton", "memberButton", "landscapeButton", "buttonSetting", "profileButton", "cameraButton", "difficultyButton", "difficultyText", "topPoint");
            // 時間ボーナス: 画面の右端につく (pivot.x = 1)。ゲームが x = 52 へ滑らせて出し、幅 + 52 へ戻して隠す。はじめは隠れた位置
            screen.timeBonus = Panel("timeBonus", screen.transform, true);
            var bonusRect = screen.timeBonus.GetComponent<RectTransform>();
            bonusRect.sizeDelta = new Vector2(160, 60);
            bonusRect.pivot = new Vector2(1, 0.5f);
            // The start x is 160 + 52 = 212, which is at least the width, so Host's OnScreen
            // treats the panel and earnByAdButton inside it as off screen.
            bonusRect.anchoredPosition = new Vector2(bonusRect.sizeDelta.x + 52, 0);
            Place(screen, screen.timeBonus, "earnByAdButton");
            // ゲームが Canvas で出し入れするボタン
            screen.pauseButton = Panel<Button>("pauseButton", screen.transform);
            screen.playTutorialButton = Panel<Button>("playTutorialButton", screen.transform);
            // Reads the cameraButton that Place created under homeUI above, so this line must stay
            // after that Place call.
            cameraController.cameraButton = screen.cameraButton;
            screen.pause = Panel("pause", screen.transform);
            Place(screen, screen.pause, "continueButton", "retryButton", "homeButton");
            screen.gameOver = Panel("gameOver", screen.transform);
            Place(screen, screen.gameOver, "gameoverEndButton", "gameoverContinueButton", "gameoverSecond");
            screen.difficulty = Panel("difficulty", screen.transform);
            Place(screen, screen.difficulty, "easyButton", "normalButton", "hardButton", "extremeButton");

            hud.playersManager = playersManager;
            hud.profileController = profile;
            hud.members = memberController.gameObject;
            // Prefab UI objects are made without a parent, and their component is added after
            // MakePrefab returns.
            hud.preRateText = Prefab(Ui("RateText", null));
            hud.preRateText.AddComponent<Text>();

            popup.screenController = screen;
            popup.memberLevelController = memberLevel;
            popup.coinShopController = coinShop;
            popup.profileController = profile;
            popup.photoModeController = cameraModeController;
            popup.takePicturePopup = takePicture.gameObject;
            // TakePicture gets the root Canvas component of the whole UI, not a panel's own
            // Canvas.
            takePicture.rootCanvas = canvas.GetComponent<Canvas>();
            popup.loginPopups = loginPopups;
            popup.appInfo = appInfo;
            popup.loginBonus = Panel("loginBonus", loginPopups.transform);
            popup.ernedCoin = AdjustedText("ernedCoin", popup.loginBonus.transform);
            Place(popup, popup.loginBonus, "getCoinButton", "getCoinTwiceButton", "getCoinCloseButton", "ernedCoinDescription", "coinLimit");
            Place(popup, appInfo, "closeAppInfoButton");
            popup.successMessage = Panel("successMessage", popup.transform);
            Place(popup, popup.successMessage, "successAnimalName");
            popup.successPopup = Panel("successPopup", popup.transform);
            Place(popup, popup.successPopup, "continueButtonSuccess", "shareButton");
            popup.photoSuccess = Ui<PhotoController>("photoSuccess", popup.transform);
            popup.photoFailedRight = Ui<PhotoController>("photoFailedRight", popup.transform);
            popup.photoFailedLeft = Ui<PhotoController>("photoFailedLeft", popup.transform);
            popup.retryButton = Panel<Button>("retryButton", popup.transform);

            result.popupController = popup;
            result.screenController = screen;
            result.coinShopController = coinShop;
            // Each name is both a ResultController field and a text object name; Set throws if a
            // name has no public field.
            foreach (var name in new[] { "membersNum", "coinsNum", "coinGotCoinNum", "trickCoinNum", "ownedCoinBottomBar" })
                Set(result, name, AdjustedText(name, result.transform));
            result.eachPoints = new GameObject[3];
            result.eachMemberNum = new Text[3];
            // Only the per-slot coin texts are created, named eachCoinNum0 to eachCoinNum2.
            result.eachCoinNum = Enumerable.Range(0, 3).Select(i => AdjustedText("eachCoinNum" + i, result.transform)).ToArray();
            // The result buttons hang under Canvas, not Result, so their paths start at Canvas.
            result.resultButtons = Panel("resultButtons", canvas.transform);
            Place(result, result.resultButtons, "homeButton", "retryButton", "coinsButton", "rankingButton", "foldButton");
            result.buttonCoinShop = ShopButton("buttonCoinShop", result.resultButtons.transform);

            setting.screenController = screen;
            setting.popupController = popup;
            setting.cameraController = cameraController;
            setting.forceLoginPopup = forceLogin;
            setting.audioMixer = mixer;
            setting.bottomBarController = BottomBar(setting.transform);
            setting.buttonGPS = ShopButton("buttonGPS", setting.transform);
            // ReviewManager is added to the Setting object with no fields set.
            setting.gameObject.AddComponent<ReviewManager>();
            forceLogin.settingController = setting;

            profile.coinShopController = coinShop;
            profile.characterSelectController = characterSelect;
            profile.bottomBarController = BottomBar(profile.transform);
            // Three task labels, named taskLabel0 to taskLabel2.
            profile.taskLabels = Enumerable.Range(0, 3).Select(i => AdjustedText("taskLabel" + i, profile.transform)).ToArray();
            profile.preClearedLine = Prefab(Ui("ClearedLine", null));
            profile.preClearedLine.AddComponent<Image>();

            characterSelect.preCharacterItem = Prefab(Ui("CharacterItem", null));
            characterSelect.preCharacterItem.AddComponent<CharacterSelectorItem>();
            characterSelect.subTitle = Prefab(Ui("SubTitle", null));
            characterSelect.subTitle.AddComponent<Text>();

            stageSelect.bottomBarController = BottomBar(stageSelect.transform);
            stageSelect.stageSelectItem = Prefab(Ui("StageSelectItem", null));
            // The cost text is a child of the prefab object itself.
            stageSelect.stageSelectItem.AddComponent<StageSelectItemController>().cost = AdjustedText("cost", stageSelect.stageSelectItem.transform);
            stageSelect.pagingMarker = Prefab(Ui("PagingMarker", null));
            stageSelect.pagingMarker.AddComponent<Image>();

            memberMenu.bottomBarController = BottomBar(memberMenu.transform);
            landMenu.bottomBarController = BottomBar(landMenu.transform);
            memberBox.memberCtlr = memberController;
            // List item prefabs are root objects built by ListItem; the level and landscape ones
            // also get a cost text child.
            memberBox.preListItem = ListItem<ListItemMemberBoxController>("MemberBoxItem");
            memberLevel.preListItem = ListItem<ListItemMemberLevelController>("MemberLevelItem");
            memberLevel.preListItem.GetComponent<ListItemMemberLevelController>().cost = AdjustedText("cost", memberLevel.preListItem.transform);
            memberRhythm.preListItem = ListItem<ListItemMemberRhythmController>("MemberRhythmItem");
            memberRhythm.preNote = Prefab(Ui("Note", null));
            memberRhythm.preNote.AddComponent<Image>();
            memberRhythm.recordManager = recordManager;
            landscapeBox.buildingCtlr = buildingController;
            landscapeBox.stageSelectController = stageSelect;
            landscapeBox.preListItem = ListItem<ListItemLandscapeBoxController>("LandscapeBoxItem");
            // Of the list item prefabs, only the landscape one gets a Button.
            landscapeBox.preListItem.AddComponent<Button>();
            landscapeBox.preListItem.GetComponent<ListItemLandscapeBoxController>().cost = AdjustedText("cost", landscapeBox.preListItem.transform);

            // バトル（ポップアップと障害物の Start の後に始まるよう最後に）
            var battleManager = cam.AddComponent<BattleManager>();
            // TouchManager's link can only be set here, because the BattleManager is created this
            // late.
            touchManager.battleManager = battleManager;
            battleManager.playersManager = playersManager;
            battleManager.hudController = hud;
            battleManager.popupController = popup;
            battleManager.screenController = screen;
            battleManager.markerController = markerController;
            battleManager.pointManager = pointManager;
            battleManager.memberControler = memberController;
            battleManager.resultController = result;
            battleManager.obstacleController = obstacleController;
            battleManager.loopAnimationController = loopAnimationController;
            battleManager.trickController = trickController;
            battleManager.buildingController = buildingController;
            battleManager.landscapeController = landscapeController;
            // Taken from the obstacle controller, so both share one DroneController.
            battleManager.droneController = obstacleController.droneController;
        }

        // ---------------- parts ----------------
        static GameObject Prefab(GameObject go) => Engine.MakePrefab(go);
        /// <summary>
        /// Sprites and clips carry nothing but a name derived from an id.
        /// </summary>
        static Sprite Art(string name) => new Sprite { name = name };
        static AudioClip Clip(string name) => new AudioClip { name = name };
        /// <summary>
        /// Keys("B_", {House}) gives {B_HOUSE}; order and length follow ids.
        /// </summary>
        static string[] Keys(string prefix, string[] ids) => ids.Select(id => prefix + id.ToUpper()).ToArray();
        /// <summary>
        /// Five names per stage, such as LOOP_PARK_0 to LOOP_PARK_4.
        /// </summary>
        static string[] LoopNames(int stage) => Enumerable.Range(0, 5).Select(i => "LOOP_" + stages[stage] + "_" + i).ToArray();
        /// <summary>
        /// Sets a public instance field by name through reflection. An unknown name makes GetField
        /// return null and SetValue throw NullReferenceException, and a value of the wrong type
        /// makes SetValue throw ArgumentException.
        /// </summary>
        static void Set(Component owner, string field, object value) => owner.GetType().GetField(field).SetValue(owner, value);

        static GameObject Ui(string name, Transform parent) => Engine.UIObject(name, parent);
        static T Ui<T>(string name, Transform parent) where T : Component => Ui(name, parent).AddComponent<T>();
        /// 隠れた状態で始まるパネル
        static GameObject Panel(string name, Transform parent, bool shown = false)
        {
            var go = Ui(name, parent);
            // Hidden means the Canvas is disabled while the object stays active; Host counts a
            // panel as shown only when its Canvas is enabled.
            go.AddComponent<Canvas>().enabled = shown;
            go.AddComponent<CanvasGroup>();
            return go;
        }
        /// <summary>
        /// This overload always starts hidden and returns the added component, not the object.
        /// </summary>
        static T Panel<T>(string name, Transform parent) where T : Component => Panel(name, parent).AddComponent<T>();
        static Text AdjustedText(string name, Transform parent)
        {
            var text = Ui<Text>(name, parent);
            text.gameObject.AddComponent<AdjustRectWithText>();
            return text;
        }
        static Button ShopButton(string name, Transform parent)
        {
            var button = Ui<Button>(name, parent);
            // The button's label is an adjusted text named text, and its object is handed to
            // AdjustRectOfShopButton.
            button.gameObject.AddComponent<AdjustRectOfShopButton>().textObject = AdjustedText("text", button.transform).gameObject;
            return button;
        }
        /// パネルの中のプレースホルダー（名前はフィールドの名前）
        static void Place(Component owner, GameObject panel, params string[] fields)
        {
            foreach (var name in fields)
            {
                var field = owner.GetType().GetField(name);
                // Passes the field's declared type and name to Engine.Placeholder with the panel,
                // then stores the result in that field; a result of the wrong type makes SetValue
                // throw.
                field.SetValue(owner, Engine.Placeholder(field.FieldType, name, panel));
            }
        }
        /// <summary>
        /// Every bottom bar is named BottomBar, so only the parent tells them apart.
        /// </summary>
        static BottomBarController BottomBar(Transform parent) => Ui<BottomBarController>("BottomBar", parent);
        static GameObject ListItem<T>(string name) where T : Component
        {
            // List item prefabs have no parent, unlike the objects placed inside panels.
            var go = Prefab(Ui(name, null));
            go.AddComponent<T>();
            return go;
        }
        static MenuViewController Menu(string name, Transform parent, int tabs)
        {
            var menu = Panel<MenuViewController>(name, parent);
            // One Button per tab, named tab0, tab1 and so on, each with a child Text named label.
            menu.buttons = Enumerable.Range(0, tabs).Select(i =>
            {
                var tab = Ui<Button>("tab" + i, menu.transform);
                Ui<Text>("label", tab.transform);
                return tab;
            }).ToArray();
            return menu;
        }

        static GameObject Model(string name, Vector3 size)
        {
            var go = new GameObject(name, typeof(MeshRenderer));
            // The bounds are centered at half the height, so the box rests on the object's origin:
            // size (4, 6, 4) spans y 0 to 6.
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, bounds = new Bounds(Vector3.up * size.y / 2, size) };
            return go;
        }
        /// 動物: AnimalController、音、タップで写真モード（EventTrigger → Touched）
        static GameObject Animal(string id)
        {
            var go = new GameObject(id, typeof(Animator)) { layer = 10 };
            Model("Body", Vector3.one).transform.SetParent(go.transform, false);
            go.AddComponent<AnimalController>().id = id;
            Sounds(go.AddComponent<AudioPlayer>(), id);
            var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
            // A pointer click on the animal calls AnimalController.Touched through a listener
            // stored on the trigger entry.
            entry.callback.AddPersistentListener(go.GetComponent<AnimalController>(), nameof(AnimalController.Touched));
            go.AddComponent<EventTrigger>().triggers.Add(entry);
            return go;
        }
        /// 人: PlayerController
        static GameObject Person(string id)
        {
            var go = new GameObject(id, typeof(Animator)) { layer = 9 };
            var body = new GameObject("Body");
            // The body bounds are centered one unit up with height 2, so the person spans y 0 to
            // 2.
            body.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { name = id, bounds = new Bounds(Vector3.up, new Vector3(1, 2, 1)) };
            body.transform.SetParent(go.transform, false);
            go.AddComponent<PlayerController>().id = id;
            Sounds(go.AddComponent<AudioPlayer>(), id);
            return go;
        }
        static void Sounds(AudioPlayer player, string id)
        {
            // Clip names are the id plus a sound word, such as "boy kick"; the coin clip name is
            // the same for everyone.
            player.kick = Clip(id + " kick");
            player.snare = Clip(id + " snare");
            player.hihat = Clip(id + " hihat");
            player.appear = Clip(id + " appear");
            player.coin = Clip("coin");
            player.wo = Clip(id + " wo");
        }
        static GameObject Building(string id)
        {
            var go = new GameObject(id, typeof(Animator));
            go.AddComponent<BuildingData>().id = id;
            // Each building is a 4 by 6 by 4 box model under an object that holds its id in
            // BuildingData.
            Model("Model", new Vector3(4, 6, 4)).transform.SetParent(go.transform, false);
            return go;
        }
        static GameObject Road(string name, Transform parent)
        {
            var road = new GameObject(name);
            road.transform.SetParent(parent, false);
            // Ten tiles, 8 deep, with centers at z 0, 8, ..., 72, so they touch edge to edge from
            // z -4 to 76.
            for (int i = 0; i < 10; i++)
            {
                var tile = Model("Tile", new Vector3(8, 0.1f, 8));
                tile.transform.SetParent(road.transform, false);
                tile.transform.localPosition = Vector3.forward * 8 * i;
            }
            return road;
        }
        static GameObject LoopProperty(string stage, Transform parent)
        {
            var property = new GameObject("Loop" + stage);
            property.transform.SetParent(parent, false);
            // Two loop items, each with five Animation objects whose Model child carries
            // LoopAnimationItem index 0 to 4.
            for (int t = 0; t < 2; t++)
            {
                var tile = new GameObject("LoopItem" + t).AddComponent<LoopItemController>();
                tile.transform.SetParent(property.transform, false);
                tile.animationItems = Enumerable.Range(0, 5).Select(i =>
                {
                    var item = new GameObject("Animation" + i, typeof(Animator));
                    item.transform.SetParent(tile.transform, false);
                    var shown = Model("Model", Vector3.one);
                    shown.AddComponent<LoopAnimationItem>().index = i;
                    shown.transform.SetParent(item.transform, false);
                    return item;
                }).ToArray();
            }
            return property;
        }
        static GameObject Mole(string name)
        {
            // Markers are just an Animator and a MoleController; Host.Describe finds those under
            // Markers by that component.
            var go = new GameObject(name, typeof(Animator));
            go.AddComponent<MoleController>();
            return go;
        }
    }
}
