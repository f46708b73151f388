using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static HostKit;

/// <summary>
/// Builds each scene the scripts load, wiring fields and buttons as the inspector would.
/// </summary>
public static class SceneBuilders
{
    public static void RegisterAll()
    {
        Register("LobbyScene", LobbyScene);
        Register("Stage", Stage);
        Register("MainGame", MainGame);
        Register("Success", Success);
        Register("Fail", Fail);
        Register("Dialogue", Dialogue);
        Register("TutorialKey", TutorialKey);
        Register("TutorialComponents", TutorialComponents);
        Register("HeartTuto", () => BackToTitle("HeartTuto"));
        Register("Credit", () => BackToTitle("Credit"));
    }

    private static void Register(string name, Action build) =>
        Engine.RegisterScene(name, () => { Managers(); build(); AutoWire(); });

    /// <summary>DataManager, AchievementManager and the sound manager, created once and kept.</summary>
    private static void Managers()
    {
        if (DataManager.Instance != null) return;
        Obj("DataManager").AddComponent<DataManager>();
        Obj("AchievementManager").AddComponent<AchievementManager>();
        _ = SteamAchievementManager.Instance;
        var sound = Obj("SettingManager").AddComponent<SettingManager>();
        sound.musicSource = Add<AudioSource>("Music", sound.transform);
        sound.sfxSource = Add<AudioSource>("SFX", sound.transform);
        sound.musicSounds = Sounds("GameBGM", "CelBGM", "1", "2", "3", "4", "5", "6");
        sound.sfxSounds = Sounds("Stage", "Sphere", "Slider", "Sky", "Scope", "Record", "Perfect", "Mark", "Clear", "Button",
            "Teleport", "Warning1", "Warning2", "Correct", "Incorrect", "Resonance", "Connect", "Connect_Fail", "Fail");
        sound.settingScreen = Obj("SettingScreen", sound.transform);
        sound.settingScreen.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(sound.gameObject);
    }

    private static SettingManager Sound => UnityEngine.Object.FindAnyObjectByType<SettingManager>();

    private static Transform Canvas(string name = "Canvas") => Obj(name).AddComponent<Canvas>().transform;

    /// <summary>The option panel: volume sliders, resolution and language dropdowns, quit and reset.</summary>
    private static void Settings(Transform canvas)
    {
        var panel = Obj("SettingPanel", canvas);
        var controller = Obj("UIController", canvas).AddComponent<UIController>();
        controller._musicSlider = Add<Slider>("MusicSlider", panel.transform);
        controller._sfxSlider = Add<Slider>("SfxSlider", panel.transform);
        controller._musicSlider.onValueChanged.AddListener(v => controller.MusicVolume());
        controller._sfxSlider.onValueChanged.AddListener(v => controller.SFXVolume());
        controller.resolutionDropdown = Add<TMP_Dropdown>("ResolutionDropdown", panel.transform);
        controller.languageDropdown = Add<TMP_Dropdown>("LanguageDropdown", panel.transform);

        var tips = panel.AddComponent<TipImageChanger>();
        tips.changeLanguage = panel.AddComponent<ChangeLanguage>();
        tips.languageDropdown = controller.languageDropdown;
        var tipImages = new List<Image>();
        for (int i = 0; i < 3; i++) tipImages.Add(Add<Image>("TipImage" + i, panel.transform));
        Set(tips, "targetImages", tipImages);
        Set(tips, "languageDataSheets", new List<TipImageChanger.LanguageImageSet>
        {
            new TipImageChanger.LanguageImageSet { languageName = "한국어", sprites = new List<Sprite> { Sprite.Blank("Tip_KR_1"), Sprite.Blank("Tip_KR_2"), Sprite.Blank("Tip_KR_3") } },
            new TipImageChanger.LanguageImageSet { languageName = "English", sprites = new List<Sprite> { Sprite.Blank("Tip_EN_1"), Sprite.Blank("Tip_EN_2"), Sprite.Blank("Tip_EN_3") } }
        });

        var mainCamera = Obj("ResolutionCamera", panel.transform).AddComponent<Camera>().gameObject.AddComponent<MainCamera>();
        var options = panel.AddComponent<ResolutionOptionsUI_Instant>();
        options.mainCameraCtrl = mainCamera;
        options.resolutionDropdown = Add<TMP_Dropdown>("ResolutionOptionsDropdown", panel.transform);
        Obj("SettingCanvas", panel.transform).AddComponent<CanvasScaler>();

        var setting = Sound;
        setting.settingScreen = panel;
        var option = Button("OptionButton", canvas, setting.OpenSetting);
        var disable = option.gameObject.AddComponent<ButtonDisable>();
        disable.optionButton = option;
        disable.backButton = Button("BackButton", panel.transform, setting.CloseSetting);
        var hover = option.gameObject.AddComponent<ButtonHoverIcon>();
        hover.hoverIcon = Obj("OptionHoverIcon", option.transform);
        hover.optionPanel = panel;
        Button("QuitButton", panel.transform, setting.QuitGame);
        Button("InitializeButton", panel.transform, setting.InitializeAllData);
        panel.SetActive(false);
    }

    private static void LobbyScene()
    {
        var canvas = Canvas();
        var initializer = Obj("SceneInitializer").AddComponent<SceneInitializer>();
        initializer.musicManagerPrefab = HostKit.Prefab("MusicManager", typeof(AudioSource), typeof(LobbySoundManager));
        var lobbyMusic = initializer.musicManagerPrefab.GetComponent<AudioSource>();
        lobbyMusic.clip = AudioClip.Blank("LobbyBGM");
        initializer.musicManagerPrefab.GetComponent<LobbySoundManager>().musicSource = lobbyMusic;

        var camera = Obj("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0f, 0f, -10f);
        var mover = camera.AddComponent<CameraHeightMover>();
        mover.fader = Obj("Fader", canvas).AddComponent<UIFader>();
        mover.fader.canvasGroup = mover.fader.gameObject.AddComponent<CanvasGroup>();
        mover.fader.canvasGroup.alpha = 0f;
        mover.skyObject = Obj("Sky");
        mover.skyObject.transform.position = new Vector3(0f, 20f, 0f);

        var mode = Obj("SelectMode").AddComponent<SelectMode>();
        mover.singlePlayButton = Button("SinglePlayButton", canvas, mode.SingleMode);
        mover.multiPlayButton = Button("MultiPlayButton", canvas, mode.MultiMode);

        var celIcon = Obj("CelestialIcon", canvas);
        celIcon.AddComponent<Animator>();
        celIcon.AddComponent<BoxCollider2D>();
        celIcon.AddComponent<CelAniTrigger>();

        Settings(canvas);
        Lobby(canvas);
    }

    /// <summary>The two-player lobby panel and the network objects beside it.</summary>
    private static void Lobby(Transform canvas)
    {
        var panel = Obj("LobbyPanel", canvas);
        var manager = panel.AddComponent<LobbyManager>();
        var startButton = Button("LobbyStartButton", panel.transform, manager.StartGame);
        Set(manager, "_startButton", startButton.gameObject);
        Set(manager, "_inviteButton", Button("InviteButton", panel.transform, manager.ShowInviteOverlay).gameObject);
        Button("CreateLobbyButton", panel.transform, manager.CreateLobby);
        var lobbyId = Add<InputField>("LobbyIdInput", panel.transform);
        Button("JoinLobbyButton", panel.transform, () => manager.JoinLobby(lobbyId.text));
        Button("LeaveLobbyButton", panel.transform, manager.LeaveOrDestroyLobby);

        var characters = panel.AddComponent<ChangeCharactor>();
        characters._SunButton = Button("SunButton", panel.transform);
        characters._MoonButton = Button("MoonButton", panel.transform);
        panel.AddComponent<AchievementUI>();

        var ui = Obj("MultiplayerLobbyUI", canvas).AddComponent<MultiplayerLobbyUI>();
        ui.inviteCodeInputField = Add<InputField>("InviteCodeInput", ui.transform);
        ui.generateCodeButton = Button("GenerateCodeButton", ui.transform);
        ui.joinWithCodeButton = Button("JoinWithCodeButton", ui.transform);
        ui.startGameButton = Button("StartGameButton", ui.transform);
        ui.readyButton = Button("ReadyButton", ui.transform);
        ui.switchCharacterButton = Button("SwitchCharacterButton", ui.transform);
        ui.kickGuestButton = Button("KickGuestButton", ui.transform);
        ui.hostCharacterImage = Add<Image>("HostCharacterImage", ui.transform);
        ui.guestCharacterImage = Add<Image>("GuestCharacterImage", ui.transform);
        ui.character1Sprite = Sprite.Blank("Sun");
        ui.character2Sprite = Sprite.Blank("Moon");

        Obj("GameStateManager").AddComponent<GameStateManager>();
        Obj("GameDataSyncExample").AddComponent<GameDataSyncExample>();
        // 손님이 들어왔다는 알림: 장면에서 OnGuestJoined를 부르는 이벤트 자리
        Button("GuestJoinedButton", ui.transform, ui.OnGuestJoined);
    }

    private static void Stage()
    {
        var canvas = Canvas();
        var lines = Obj("Lines", canvas).AddComponent<FilledLine>();
        lines.targetImage = new Image[18];
        for (int i = 0; i < lines.targetImage.Length; i++) lines.targetImage[i] = Add<Image>("Line" + i, lines.transform);

        var fader = Obj("MapUIFader", canvas).AddComponent<MapUIFader>();
        var pages = new GameObject[3];
        for (int p = 0; p < 3; p++)
        {
            pages[p] = Obj("Page" + (p + 1), canvas);
            pages[p].AddComponent<CanvasGroup>();
        }
        fader.panel1 = pages[0]; fader.panel2 = pages[1]; fader.panel3 = pages[2];
        fader.canvasGroup1 = pages[0].GetComponent<CanvasGroup>();
        fader.canvasGroup2 = pages[1].GetComponent<CanvasGroup>();
        fader.canvasGroup3 = pages[2].GetComponent<CanvasGroup>();
        fader.firstScreenRightArrow = Button("FirstRightArrow", pages[0].transform);
        fader.secondScreenLeftArrow = Button("SecondLeftArrow", pages[1].transform);
        fader.secondScreenRightArrow = Button("SecondRightArrow", pages[1].transform);
        fader.thirdScreenLeftArrow = Button("ThirdLeftArrow", pages[2].transform);

        var changer = Obj("SceneChanger", canvas).AddComponent<SceneChanger>();
        // 스테이지 버튼: 1~5, 6~11, 12~21 페이지, 히든 0은 마지막 페이지
        for (int stage = 0; stage <= 21; stage++)
        {
            int s = stage;
            var page = stage == 0 || stage >= 12 ? pages[2] : stage >= 6 ? pages[1] : pages[0];
            Button("Stage" + s, page.transform, () => changer.LoadStage(s));
        }

        var background = Obj("Background", canvas).AddComponent<ChangeBackgroundScreen>();
        background.backgroundImage = background.gameObject.AddComponent<Image>();
        background.main1 = Sprite.Blank("Main1");
        background.main2 = Sprite.Blank("Main2");
        background.main3 = Sprite.Blank("Main3");

        var prologue = Obj("PrologueSceneChanger", canvas).AddComponent<PrologueSceneChanger>();
        prologue.firstTutorialButton = Button("FirstTutorialButton", prologue.transform);
        prologue.prologueButton = Button("PrologueButton", prologue.transform);
        prologue.secondTutorialButton = Button("SecondTutorialButton", prologue.transform);

        Settings(canvas);
    }

    private static void MainGame()
    {
        var canvas = Canvas("MainCanvas");
        var miniMapCanvas = Obj("MiniMapCanvas").AddComponent<Canvas>();
        var celestialCanvas = Obj("CelestialCanvas").AddComponent<Canvas>();
        var tipCanvas = Obj("TipCanvas").AddComponent<Canvas>();
        var inputUI = Obj("InputUI", canvas);
        inputUI.SetActive(false);

        var toggles = Obj("CanvasToggles");
        var cKeyToggle = toggles.AddComponent<CelestialCanvasToggle>();
        cKeyToggle.canvases = new[] { canvas.GetComponent<Canvas>(), miniMapCanvas, celestialCanvas };
        cKeyToggle.initiallyDisabledIndex = 2;
        var tips = toggles.AddComponent<TipCanvasToggle>();
        tips.imageCanvas = tipCanvas;
        Button("TipButton", canvas, tips.ShowTips);
        Button("CloseTipButton", tipCanvas.transform, tips.HideTips);

        Obj("StageContextManager").AddComponent<StageContextManager>();
        Obj("GameManager").AddComponent<GameManager>();

        var tiles = Prefabs("Tile", 5, TilePrefab);
        var cover = HostKit.Prefab("Cover", typeof(SpriteRenderer));
        var sunMark = HostKit.Prefab("SunMark", typeof(SpriteRenderer));
        var moonMark = HostKit.Prefab("MoonMark", typeof(SpriteRenderer));
        var discoverEffect = HostKit.Prefab("DiscoverEffect", typeof(SpriteRenderer), typeof(Animator));

        var mapObject = Obj("Map");
        var parser = mapObject.AddComponent<MapParsing>();
        var map = mapObject.AddComponent<Map>();
        map.tilePrefabs = tiles;
        map.discoveredTilePrefab = cover;
        map.carvedTilePrefab1 = sunMark;
        map.carvedTilePrefab2 = moonMark;
        map.animatedTilePrefab = discoverEffect;
        map.cKeyToggle = cKeyToggle;
        map.imageSequencer = tips;

        var partner = Obj("ToPartner").AddComponent<ToPartner>();
        partner.tilePrefabs = Prefabs("MiniTile", 5);
        partner.answerTilePrefabHelian = HostKit.Prefab("MiniAnswerSun", typeof(SpriteRenderer));
        partner.answerTilePrefabInotera = HostKit.Prefab("MiniAnswerMoon", typeof(SpriteRenderer));
        partner.miniMapCanvas = miniMapCanvas.gameObject;
        partner.miniMapSprite = Obj("MiniMapSprite");

        var viewObject = Obj("MapView");
        var view = viewObject.AddComponent<MapView>();
        Set(view, "tilePrefabs", tiles);
        Set(view, "discoveredTilePrefab", cover);
        Set(view, "carvedTilePrefab1", sunMark);
        Set(view, "carvedTilePrefab2", moonMark);
        Set(view, "animatedTilePrefab", discoverEffect);
        var controller = viewObject.AddComponent<MapController>();
        Set(controller, "mapView", view);
        Set(controller, "cKeyToggle", cKeyToggle);
        Set(controller, "imageSequencer", tips);

        var player = Obj("Player").AddComponent<Player>();
        player.inputUI = inputUI;
        player.helianPrefab = ModelPrefab("Helian");
        player.inoteraPrefab = ModelPrefab("Inotera");
        player.PlayerE_Helian_Prefab = HostKit.Prefab("PlayerE_Helian", typeof(SpriteRenderer), typeof(Animator));
        player.PlayerE_Inotera_Prefab = HostKit.Prefab("PlayerE_Inotera", typeof(SpriteRenderer), typeof(Animator));
        player.PlayerR_Helian_Prefab = HostKit.Prefab("PlayerR_Helian", typeof(SpriteRenderer), typeof(Animator));
        player.PlayerR_Inotera_Prefab = HostKit.Prefab("PlayerR_Inotera", typeof(SpriteRenderer), typeof(Animator));
        player.PlayerKeyE_Prefab = HostKit.Prefab("PlayerKeyE", typeof(SpriteRenderer), typeof(Animator), typeof(KeyAni));
        player.PlayerKeyR_Prefab = HostKit.Prefab("PlayerKeyR", typeof(SpriteRenderer), typeof(Animator), typeof(KeyAni));

        var celestial = Obj("Celestial").AddComponent<Celestial>();
        celestial.imageSequencer = tips;
        celestial.inputUI = inputUI;
        celestial.celCoordinatePrefabs = Prefabs("CelTile", 5, CelTilePrefab);
        celestial.celDiscoveredPrefab = CelTilePrefab("CelCover");
        celestial.playerPositionPrefab = HostKit.Prefab("CelPlayer", typeof(SpriteRenderer));
        celestial.celToCoordinatePrefabs = Prefabs("CelPartner", 5);
        celestial.sparklePrefabs = Prefabs("Sparkle", 5);

        var mainCamera = Obj("Main Camera");
        mainCamera.tag = "MainCamera";
        mainCamera.AddComponent<Camera>();
        mainCamera.transform.position = new Vector3(0f, 0f, -10f);

        var frame = Obj("MainFrameRawImage", canvas, typeof(RectTransform));
        var rect = (RectTransform)frame.transform;
        rect.sizeDelta = new Vector2(1280f, 720f);
        rect.position = new Vector3(960f, 540f, 0f);
        frame.AddComponent<RawImage>();
        var frameClick = frame.AddComponent<MainFrameRawImage>();
        var frameCamera = Obj("MainFrameCamera").AddComponent<MainFrameCam>();
        frameCamera.transform.position = new Vector3(0f, 0f, -10f);
        frameCamera.targetRawImage = frame.GetComponent<RawImage>();
        frameClick.mapCamera = frameCamera.GetComponent<Camera>();

        var zoomBar = Obj("ZoomBar", canvas, typeof(RectTransform));
        zoomBar.transform.position = new Vector3(100f, 540f, 0f);
        frameCamera.helianIndicator = ZoomIndicator("HelianIndicator", zoomBar.transform, frameCamera);
        frameCamera.inoteraIndicator = ZoomIndicator("InoteraIndicator", zoomBar.transform, frameCamera);

        var celestialCamera = Obj("CelestialCamera");
        celestialCamera.AddComponent<Camera>();
        celestialCamera.AddComponent<CeleMapCam>().targetRawImage = Add<RawImage>("CelestialRawImage", celestialCanvas.transform);

        Obj("KeySoundManager").AddComponent<KeySoundManager>();
        Button("AnswerButton", canvas, partner.SubmitAnswer);
        var success = Button("SuccessButton", canvas);
        var toggle = success.gameObject.AddComponent<TMPToggle>();
        toggle.tmpObject = Text("SuccessText", success.transform).gameObject;
        success.onClick.AddListener(toggle.suc);

        var answerOnMap = Obj("AnswerOnMap", canvas).AddComponent<AnswerOnMap>();
        AnswerBoard(answerOnMap, parser, canvas);
        Button("AnswerMapButton", canvas, answerOnMap.GenerateCurrentMaps);

        Settings(canvas);
    }

    private static GameObject ModelPrefab(string name)
    {
        var model = HostKit.Prefab(name, typeof(SpriteRenderer));
        Obj(name + "Body", model.transform).AddComponent<Animator>();
        return model;
    }

    private static GameObject CelTilePrefab(string name)
    {
        var tile = HostKit.Prefab(name, typeof(SpriteRenderer), typeof(BoxCollider2D));
        tile.GetComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
        return tile;
    }

    private static GameObject ZoomIndicator(string name, Transform bar, MainFrameCam zoom)
    {
        var indicator = Obj(name, bar, typeof(RectTransform));
        indicator.AddComponent<BoxCollider2D>();
        indicator.AddComponent<ZoomIndicatorDrag>().zoomController = zoom;
        return indicator;
    }

    private static void AnswerBoard(MonoBehaviour board, MapParsing parser, Transform canvas)
    {
        Set(board, "mapParser", parser);
        Set(board, "prefabs", Prefabs("AnswerTile", 5));
        Set(board, "carvePrefab1", HostKit.Prefab("AnswerSunMark", typeof(SpriteRenderer)));
        Set(board, "carvePrefab2", HostKit.Prefab("AnswerMoonMark", typeof(SpriteRenderer)));
        Set(board, "canvasTransform", (RectTransform)canvas);
    }

    private static void Success()
    {
        var canvas = Canvas();
        var light = Obj("LightText", canvas).AddComponent<LightText>();
        light.stageNumText = Text("StageNumText", canvas);
        light.sunLightText = Text("SunLightText", canvas);
        light.moonLightText = Text("MoonLightText", canvas);
        var changer = Obj("DialogueSceneChanger", canvas).AddComponent<DialogueSceneChanger>();
        changer.storyButton = Button("StoryButton", canvas);
        changer.stageButton = Button("StageButton", canvas);
        Obj("CorrectSound").AddComponent<PlayCorrectSound>();
        var board = Obj("AnswerOfPuzzle", canvas);
        AnswerBoard(board.AddComponent<AnswerOfPuzzle>(), board.AddComponent<MapParsing>(), canvas);
    }

    private static void Fail()
    {
        var canvas = Canvas();
        var stage = Obj("StageScene", canvas).AddComponent<StageScene>();
        stage.stageButton = Button("StageButton", canvas);
        stage.retryButton = Button("RetryButton", canvas);
        Obj("FailSound").AddComponent<PlayUncorrectSound>();
    }

    private static void Dialogue()
    {
        var canvas = Canvas();
        var manager = Obj("DialogueManager", canvas);
        manager.AddComponent<DialogueParser>();
        var dialogue = manager.AddComponent<PrologueDialogue>();
        var characters = Obj("Characters", canvas).AddComponent<CharacterManager>();
        characters.characters = new GameObject[4];
        for (int i = 0; i < characters.characters.Length; i++) characters.characters[i] = Obj("Character" + i, characters.transform);
        dialogue.characterManager = characters;
        dialogue.dialogueText = Text("DialogueText", canvas);
        dialogue.charactorText = Text("CharactorText", canvas);
        dialogue.UIDIalogue = Obj("UIDialogue", canvas);
        dialogue.UIDialogueText = Text("UIDialogueText", dialogue.UIDIalogue.transform);
        dialogue.UICharactorText = Text("UICharactorText", dialogue.UIDIalogue.transform);
        dialogue.panelImage = Add<Image>("CutScenePanel", canvas);
        dialogue.backgroundPanel = Add<Image>("BackgroundPanel", canvas);
        dialogue.nextDialogueButton = Button("NextButton", canvas);
        dialogue.skipButton = Button("SkipButton", canvas);
        dialogue.scrollViewPanel = Obj("ScriptLog", canvas);
        dialogue.scrollViewPanel.AddComponent<ScrollRect>();
        dialogue.contentContainer = Obj("Content", dialogue.scrollViewPanel.transform).transform;
        dialogue.dialogueItemPrefab = HostKit.Prefab("DialogueItem", typeof(RectTransform));
        Obj("Name Text", dialogue.dialogueItemPrefab.transform).AddComponent<TextMeshProUGUI>();
        Obj("Dialogue Text", dialogue.dialogueItemPrefab.transform).AddComponent<TextMeshProUGUI>();

        var ui = Obj("UIOffScript", canvas).AddComponent<UIOffScript>();
        ui.UI = dialogue.UIDIalogue;
        ui.nextButton = dialogue.nextDialogueButton;
        ui.UIOffButton = Button("UIOffButton", canvas);
        ui.scriptLogButton = Button("ScriptLogButton", canvas, dialogue.OnShowDialoguesButton);
        ui.scriptBackButton = Button("ScriptBackButton", dialogue.scrollViewPanel.transform, dialogue.OnCloseButton);
    }

    private static void TutorialKey()
    {
        var canvas = Canvas();
        var tutorial = Obj("KeyTutorial", canvas).AddComponent<KeyTutorial>();
        tutorial.dialogueWindow = Button("DialogueWindow", canvas, tutorial.Scripting).gameObject;
        tutorial.dialogueText = Text("DialogueText", tutorial.dialogueWindow.transform);
        tutorial.nextTile = Button("NextTile", canvas, tutorial.Move).gameObject;
        tutorial.nextTileUp = Button("NextTileUp", canvas, tutorial.Move).gameObject;
        tutorial.Answer = Button("LinkButton", canvas, tutorial.Link).gameObject;
        tutorial.cover = Obj("Cover", canvas);
        tutorial.R = Obj("RKey", canvas);
        tutorial.E = Obj("EKey", canvas);
        tutorial.tabBox = Obj("TabBox", canvas);
        // 각 장면이 켤 때까지 숨겨 둔다
        foreach (var hidden in new[] { tutorial.nextTile, tutorial.nextTileUp, tutorial.Answer, tutorial.cover, tutorial.R, tutorial.E, tutorial.tabBox })
            hidden.SetActive(false);
        tutorial.imageTexture = Add<RawImage>("MainFrame", canvas);
    }

    private static void TutorialComponents()
    {
        var canvas = Canvas();
        var tutorial = Obj("ComponentTutorial", canvas).AddComponent<ComponentTutorial>();
        tutorial.dialogueWindow = Obj("DialogueWindow", canvas);
        tutorial.dialogueText = Text("DialogueText", tutorial.dialogueWindow.transform);
        tutorial.ClickDialogue = Button("ClickDialogue", canvas, tutorial.Scripting).gameObject;
        tutorial.Answer = Button("LinkButton", canvas, tutorial.Link).gameObject;
        tutorial.optionWindow = Obj("OptionWindow", canvas);
        Button("SettingOffButton", tutorial.optionWindow.transform, tutorial.SettingOff);
    }

    private static void BackToTitle(string name)
    {
        var canvas = Canvas();
        var changer = Obj(name, canvas).AddComponent<SceneChanger>();
        Button("BackButton", canvas, changer.LoadLobbyScene);
    }
}
