using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the scene the game's scripts expect: one object per controller, the screens, menus and
/// pops they reference, prefab templates for the rows, board fields and hand tiles, and the lists
/// the code indexes filled to the counts it indexes. What the code assigns itself while it runs
/// (PopupCtrl.whatPop, MenuCtrl.currMenu, ...) stays unset.
/// </summary>
public static class SceneBuilder
{
    /// <summary>Where Init's connection check asks; the host sets a file:// address on this machine.</summary>
    public static string ConnCheckUrl = "file:///dev/null";

    /// <summary>Simulated seconds the start-up gets before the first typed command.</summary>
    public const float StartupSeconds = 8f;

    // Fields the code sets itself while running.
    static readonly HashSet<string> CodeSets = new HashSet<string> {
        "PopupCtrl.whatPop", "MenuCtrl.currMenu", "GameCtrl2.pickedField", "TrippleAdCtrl.currTextObj",
        "GameIntroCtrl.currTile", "CtrlField.childTile", "SpinnerCtrl.spinner",
    };

    // Filled references that start inactive: parts the code switches on.
    static readonly HashSet<string> Hidden = new HashSet<string> {
        "CtrlTile.countDown", "CtrlTile.arrow", "CtrlField.oStar", "CtrlField.oBrick", "CtrlField.oLocked",
        "GameItemCtrl.chatIcon", "GameItemCtrl.endStatus", "GameItemCtrl.statsObj",
        "UsernamePopCtrl.errorObject", "PopBadgeInfoCtrl.onlyMultiplayer", "SpinnerCtrl.dimmer",
        "CtrlSearchFriend.imageHolder", "GameItemCtrl.PlayerImageMask", "CtlrLeadEntry.playerImageMask", "PictureCtrl.profileImageObj",
        "GameCtrl2.infoBarHolder", "GameCtrl2.bonusObj", "GameCtrl2.disbaledPointTxt",
    };

    // Labels and images that sit inside the part the code shows and hides (label -> part, same class).
    static readonly Dictionary<string, string> Inside = new Dictionary<string, string> {
        ["GameItemCtrl.timerTXT"] = "timeObj", ["GameItemCtrl.endStatusTxt"] = "endStatus", ["GameItemCtrl.deleteTxt"] = "deleteBtn",
        ["GameItemCtrl.PlayerImage"] = "PlayerImageMask",
        // The A row holds two buttons: the coloured one (btnAObj1) carries btnAText2, the only label
        // of a one-button pop; btnAObj2 carries btnAText1.
        ["PopBasicCtrl.btnAObj1"] = "btnAObj", ["PopBasicCtrl.btnAObj2"] = "btnAObj",
        ["PopBasicCtrl.btnAText2"] = "btnAObj1", ["PopBasicCtrl.btnAText1"] = "btnAObj2",
        ["PopBasicCtrl.btnBText1"] = "btnBObj", ["PopBasicCtrl.btnBText2"] = "btnBObj", ["PopBasicCtrl.btnBText3"] = "btnBObj", ["PopBasicCtrl.btnBText4"] = "btnBObj",
        ["PopFriendOptions.btn2"] = "obj2", ["UsernamePopCtrl.error"] = "errorObject",
        ["PopBadgeInfoCtrl.onlyMultiText"] = "onlyMultiplayer", ["PopBadgeInfoCtrl.profileImage"] = "profileImageHolder",
        ["GameCtrl2.bonusTxt"] = "bonusObj", ["GameCtrl2.runningPoints"] = "pointsHolder", ["GameCtrl2.lockedPoints"] = "pointsHolder",
        ["CtrlSearchFriend.friendImage"] = "imageHolder", ["CtlrLeadEntry.profileImg"] = "playerImageMask", ["PictureCtrl.profileImage"] = "profileImageObj",
    };

    static readonly List<Component> made = new List<Component>();
    static readonly Dictionary<Component, GameObject> home = new Dictionary<Component, GameObject>();
    static readonly List<GameObject> templates = new List<GameObject>();
    static bool hooked;

    /// <summary>Builds the scene and lets the start-up run.</summary>
    public static void Start()
    {
        Build();
        Commands.Wait(StartupSeconds);
    }

    public static void Build()
    {
        if (!hooked)
        {
            hooked = true;
            // Application.LoadLevel (APICtrl.RestartQuency): the scene is built again.
            Engine.LoadLevelRequested += () => { Engine.Log("(scene loads again)"); Build(); };
        }
        Engine.LoadScene(Create);
    }

    // ---- lookups used by the commands

    public static List<GameObject> AllObjects() => Engine.SceneObjects;

    public static Component[] Components(GameObject go) => go.GetComponents<Component>();

    /// <summary>The component of that type on the object, without adding one.</summary>
    public static Component ComponentOn(GameObject go, Type type) => Components(go).FirstOrDefault(type.IsInstanceOfType);

    /// <summary>The scene's component of that class: on an active object if there is one.</summary>
    public static Component FindComponent(Type type)
    {
        var all = AllObjects().Select(o => ComponentOn(o, type)).Where(c => c != null).ToList();
        return all.FirstOrDefault(c => c.gameObject.activeInHierarchy) ?? all.FirstOrDefault();
    }

    // ---- building helpers

    static GameObject Obj(string name, GameObject parent, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>A game class on the object; its unset references are filled at the end.</summary>
    static T Add<T>(GameObject go) where T : Component
    {
        T c = go.AddComponent<T>();
        made.Add(c);
        return c;
    }

    static T Ctrl<T>() where T : Component => Add<T>(Obj(typeof(T).Name, null));

    static Text Label(string name, GameObject parent) => Obj(name, parent).AddComponent<Text>();

    static List<GameObject> Many(string name, int count, GameObject parent, bool active = true)
    {
        var list = new List<GameObject>();
        for (int i = 0; i < count; i++) list.Add(Obj(name + i, parent, active));
        return list;
    }

    static void Size(GameObject go, float w, float h) => ((RectTransform)go.transform).sizeDelta = new Vector2(w, h);

    static void Click(GameObject go, Action a) => go.GetComponent<Button>().onClick.AddListener(() => a());

    static AnimationCurve ZeroToOne() => new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

    static GameObject Template(string name)
    {
        var go = Obj(name, null);
        templates.Add(go);
        return go;
    }

    // ---- the scene

    static void Create()
    {
        made.Clear(); home.Clear(); templates.Clear();

        // Controllers, each on its own object, woken in this order.
        Ctrl<DoOnMainThread>();
        Ctrl<ColorCtrl>();
        Ctrl<TweenCtrl>();
        Ctrl<AudioCtrl>();
        var dbObj = Obj("DBData", null);
        var gsm = Add<GSManager>(dbObj);
        var db = Add<DBData>(dbObj);
        db.dataManager = gsm;
        var api = Ctrl<APICtrl>();
        var init = Ctrl<Init>();
        var lang = Ctrl<LangCtrl>();
        var popup = Ctrl<PopupCtrl>();
        var menuScreen = Ctrl<MenuScreenCtrl>();
        var menu = Ctrl<MenuCtrl>();
        var welcome = Ctrl<WelcomeCtrl>();
        var game = Ctrl<GameCtrl2>();
        var board = Ctrl<BoardCtrl>();
        Ctrl<GameValidation>();
        Ctrl<AI>();
        var ads = Ctrl<AdsCtrl>();
        Ctrl<AFCtrl>();
        Ctrl<AFBtnCtrl>();
        var spinner = Ctrl<SpinnerCtrl>();
        var friends = Ctrl<FriendsCtrl>();
        var leaders = Ctrl<LeaderboardCtrl>();
        Ctrl<CreateGameCtrl>();
        var intro = Ctrl<GameIntroCtrl>();
        var menuIntro = Ctrl<GameMenuIntroCtrl>();
        var listIntro = Ctrl<ListMenuIntroCtrl>();
        Ctrl<FBC>();
        var invites = Ctrl<InvitesCtrl>();
        var pictures = Ctrl<PictureCtrl>();
        var chat = Ctrl<ChatCtrl>();
        Ctrl<PushCtrl>();
        // GSStart waits inactive until Init's connection check switches it on.
        var gsStart = Obj("GSStart", null, false);
        Add<GSStart>(gsStart);

        // The screens.
        var canvas = Obj("Canvas", null);
        Size(canvas, 640, 960);
        var adsArea = Obj("Screen", canvas);
        Size(adsArea, 640, 960);
        var welcomeScreen = Obj("WelcomeScreen", adsArea);
        var menuScreenObj = Obj("MenuScreen", adsArea);
        var menuFader = Obj("MenuFader", menuScreenObj);
        var menus = Obj("Menus", menuScreenObj);
        var gameScreen = Obj("GameScreen", adsArea);
        var gameFader = Obj("GameFader", gameScreen, false);
        var tour = Obj("Tour", canvas);
        var pops = Obj("Pops", canvas);
        var spinners = Obj("Spinners", canvas);

        // APICtrl: the screens, the game list and its grid with the learn-game and bonus rows.
        api.version = "1.0.0";
        api.mainCanvas = canvas;
        api.adsController = adsArea;
        api.welcomeScreen = welcomeScreen;
        api.menuScreen = menuScreenObj;
        api.menuFader = menuFader;
        api.gameScreen = gameScreen;
        api.gameFader = gameFader;
        // The main screen's parts grow in once signed in.
        var header = Obj("Header", menuFader);
        api.gameList = Obj("GameList", menuFader);
        var footer = Obj("Footer", menuFader);
        api.mainScreenObjects = new List<GameObject> { header, api.gameList, footer };
        Size(api.gameList, 640, 600);
        api.gameListGrid = Obj("GameGrid", api.gameList);
        api.listObjectHeight = 100;
        api.newGameHolder = Obj("NewGameHolder", menuFader, false);
        api.newGameObj = Obj("NewGame", api.newGameHolder, false);
        api.adDummy = Obj("AdDummy", canvas, false);
        api.gameMenu = Obj("GameMenu", gameFader);
        api.gameSpacer = Obj("GameSpacer", gameFader, false);
        home[api] = api.gameObject;
        ads.adDummy = api.adDummy;

        var learnGame = Obj("LearnGame", api.gameListGrid, false);
        Add<LearnGameCtrl>(learnGame);
        var tripple = Obj("Tripple", api.gameListGrid, false);
        var trippleCtrl = Add<TrippleAdCtrl>(tripple);
        trippleCtrl.textAreaObjects = Many("TrippleText", 2, tripple, false);
        api.trippleObj = tripple;

        // Init: the splash and the connection check.
        init.welcomeBackground = Obj("WelcomeBackground", welcomeScreen);
        init.splashScreen = Obj("SplashScreen", welcomeScreen, false);
        init.GSStart = gsStart;
        init.connCheckUrl = ConnCheckUrl;

        // The main screen: names, points, invites and the game list.
        home[menuScreen] = header;
        home[lang] = header;
        menuScreen.gridGame = api.gameListGrid;
        menuScreen.learnGame = learnGame;
        menuScreen.tripplePoints = tripple;
        menuScreen.footerBtns = new List<GameObject> { Obj("GamesBtn", footer), Obj("FriendsBtn", footer), Obj("RankingBtn", footer), Obj("ProfileBtn", footer), Obj("ShopBtn", footer) };
        menuScreen.textSnippets = new List<string> { "my_games", "invites", "skip", "next", "done" };
        menuScreen.textFields = menuScreen.textSnippets.Select(s => Label(s, header)).ToList();

        // The game screen.
        home[game] = gameFader;
        home[board] = gameFader;
        home[chat] = gameFader;
        game.menuBtn = Obj("MenuBtn", gameFader);
        game.shopBtn = Obj("ShopBtn", gameFader);
        game.menuObjects = new List<GameObject> { game.menuBtn, Obj("FriendBtn", gameFader), Obj("InfoBtn", gameFader), Obj("ChatBtn", gameFader), Obj("RulesBtn", gameFader), game.shopBtn };
        game.footer = Obj("Footer", gameFader);
        game.refreshBtn = Obj("RefreshBtn", game.footer);
        game.shakeBtn = Obj("ShakeBtn", game.footer);
        game.footerBtns = new List<GameObject> { Obj("HomeBtn", game.footer), game.refreshBtn, game.shakeBtn, Obj("AddFriendBtn", game.footer), Obj("SettingsBtn", game.footer) };
        Click(game.refreshBtn, () => GameCtrl2.Get.RefreshBoard());
        Click(game.shakeBtn, () => GameCtrl2.Get.ShakeBoard());
        Click(game.footerBtns[0], () => APICtrl.Get.CloseGame(false));
        // Add friend opens a small menu that confirms it (FriendsCtrl.AddFriend closes the open menu).
        var addFriendMenu = Menu("addFriendMenu", gameFader);
        Item(addFriendMenu, "ConfirmAddFriendBtn", () => FriendsCtrl.Get.AddFriend());
        Click(game.footerBtns[3], () => MenuCtrl.Get.OpenMenu(addFriendMenu));
        spinner.homeBtn = game.footerBtns[0];
        board.boardContainer = Obj("BoardContainer", gameFader);
        Size(board.boardContainer, 600, 600);
        board.boardGridHolder = Obj("Board", board.boardContainer);
        board.inventoryContainer = Obj("HandContainer", gameFader);
        Size(board.inventoryContainer, 600, 100);
        board.inventoryGridHolder = Obj("Hand", board.inventoryContainer);
        board.textSnippets = new List<string> { "gamepoints", "locked_points", "skip", "next", "done" };
        board.textFields = board.textSnippets.Select(s => Label(s, gameFader)).ToList();

        // The board field and the hand tile.
        var field = Template("Field");
        Add<CtrlField>(field);
        board.fieldPrefab = field;
        var tile = Template("Tile");
        Add<CtrlTile>(tile);
        Add<DragHandler>(tile);
        board.tilePrefab = tile;

        // The game row of the list.
        var row = Template("game");
        var item = Add<GameItemCtrl>(row);
        item.deleteBtn = Obj("deleteBtn", row, false);
        Add<BtnDelete>(item.deleteBtn);
        menuScreen.prefabGame = row;

        // Pops: one object per kind, with the class the code looks up on it.
        home[popup] = pops;
        popup.popupDim = Obj("PopupDim", pops, false);
        popup.basicMenu = Pop<PopBasicCtrl>("basicMenu", pops);
        // The basic pop's B row shows only for three buttons.
        popup.basicMenu.GetComponent<PopBasicCtrl>().btnBObj = Obj("btnBObj", popup.basicMenu, false);
        popup.bonusPop = Pop<PopBasicCtrl>("bonusPop", pops);
        popup.gameIntro = Pop<PopBasicCtrl>("gameIntro", pops);
        popup.badgeInfo = Pop<PopBadgeInfoCtrl>("badgeInfo", pops);
        popup.turntakenMessage = Pop<PopBadgeInfoCtrl>("turntakenMessage", pops);
        popup.wonPop = Pop<PopBadgeInfoCtrl>("wonPop", pops);
        popup.lostPop = Pop<PopBadgeInfoCtrl>("lostPop", pops);
        popup.badgeWonPop = Pop<PopBadgeWonCtrl>("badgeWonPop", pops);
        popup.newTilePop = Pop<PopBadgeWonCtrl>("newTilePop", pops);
        popup.popupCDIntro = Pop<PopBadgeWonCtrl>("popupCDIntro", pops);
        popup.popupCDIntroEnd = Pop<PopBadgeWonCtrl>("popupCDIntroEnd", pops);
        popup.friendsOptionPop = Pop<PopFriendOptions>("friendsOptionPop", pops);
        popup.InGamePops = Pop<PopInGameCtrl>("InGamePops", pops);
        popup.reminderPop = Pop<PopBonusReminder>("reminderPop", pops);
        foreach (string n in new[] { "usernamePop", "usernamePop2", "loginObj", "req1", "req2", "fullReg", "fbVIPDone", "userTakenPop" })
            typeof(PopupCtrl).GetField(n).SetValue(popup, Pop<UsernamePopCtrl>(n, pops));
        foreach (string n in new[] { "supportPop", "pleaseReview", "fbVIP", "picturePop" })
            typeof(PopupCtrl).GetField(n).SetValue(popup, Obj(n, pops, false));
        // The intro pop is the first slide of the sign-in pops.
        popup.slides = new List<GameObject> { popup.gameIntro };

        // The spinners: four boxes each that fade on their curve.
        home[spinner] = spinners;
        spinner.mainSpinner = Obj("mainSpinner", spinners, false);
        spinner.introSpinner = Obj("introSpinner", spinners, false);
        spinner.gameSpinner = Obj("gameSpinner", spinners, false);
        spinner.mainboxes = Boxes(spinner.mainSpinner);
        spinner.introboxes = Boxes(spinner.introSpinner);
        spinner.gameboxes = Boxes(spinner.gameSpinner);

        // Leaderboard, friend and search rows.
        var lead = Template("lead");
        Add<CtlrLeadEntry>(lead);
        leaders.leadObject = lead;
        var friendRow = Template("friend");
        Add<CtrlSearchFriend>(friendRow);
        friends.friendsPrefab = friendRow;

        // The tours.
        home[intro] = tour;
        intro.slides = Many("IntroSlide", 16, tour, false);
        intro.btnHolder = intro.buttonHolder = Obj("btnHolder", tour, false);
        intro.btn1 = Obj("btn1", intro.btnHolder);
        intro.btn2 = Obj("btn2", intro.btnHolder);
        intro.btn1Txt = Label("btn1Txt", intro.btn1);
        intro.btn2Txt = Label("btn2Txt", intro.btn2);
        // The menu tour's backdrop (slide 0) holds its buttons and texts.
        menuIntro.slides = Many("MenuTourSlide", 7, tour, false);
        home[menuIntro] = menuIntro.slides[0];
        menuIntro.buttonHolder = Obj("buttonHolder", menuIntro.slides[0]);
        menuIntro.skipBtn = Obj("skipBtn", menuIntro.buttonHolder);
        menuIntro.nextBtn = Obj("nextBtn", menuIntro.buttonHolder);
        menuIntro.nextText = Obj("nextText", menuIntro.nextBtn);
        menuIntro.doneText = Obj("doneText", menuIntro.nextBtn);
        menuIntro.doneText.GetComponent<CanvasGroup>().alpha = 0;
        // The game screen's skip, next and done labels.
        board.textFields[2].transform.SetParent(menuIntro.skipBtn.transform, false);
        board.textFields[3].transform.SetParent(menuIntro.nextText.transform, false);
        board.textFields[4].transform.SetParent(menuIntro.doneText.transform, false);
        // The tour steps over the game footer's buttons after Home.
        menuIntro.buttons = game.footerBtns.Skip(1).ToList();
        menuIntro.board = board.boardContainer;
        menuIntro.inventory = board.inventoryContainer;

        home[welcome] = welcomeScreen;
        home[pictures] = menuFader;
        home[invites] = menuFader;

        SceneSpecifics(api, init, menu, welcome, chat, friends, leaders, listIntro, menuScreen, menus, friendRow);

        // Every reference still unset gets a blank object named after its field.
        for (int i = 0; i < made.Count; i++) Fill(made[i]);
        SceneTexts(popup);
        WireButtons(popup, intro, menuIntro);

        foreach (GameObject t in templates) Engine.MakePrefab(t);
    }

    static GameObject Pop<T>(string name, GameObject parent) where T : Component
    {
        var go = Obj(name, parent, false);
        Add<T>(go);
        return go;
    }

    static List<GameObject> Boxes(GameObject parent)
    {
        var boxes = Many("box", 4, parent);
        foreach (GameObject b in boxes)
        {
            var a = Add<SpinnerAlphaCtrl>(b);
            a.curve = ZeroToOne();
            a.menu = b.GetComponent<CanvasGroup>();
            a.speed = 3;
        }
        return boxes;
    }

    static AudioClip Clip(string name)
    {
        var clip = new AudioClip();
        clip.name = name;
        return clip;
    }

    static GameObject Menu(string name, GameObject parent)
    {
        var go = Obj(name, parent, false);
        var anim = Add<CtrlMenuAnimation>(go);
        anim.closeBtn = Obj("CloseBtn", go);
        anim.menuObjects.Add(anim.closeBtn);
        Click(anim.closeBtn, () => anim.AnimateCloseMenu());
        return go;
    }

    static GameObject Item(GameObject menu, string name, Action click = null)
    {
        var go = Obj(name, menu);
        menu.GetComponent<CtrlMenuAnimation>().menuObjects.Add(go);
        if (click != null) Click(go, click);
        return go;
    }

    /// <summary>
    /// The welcome screen, the menus, the chat and the list tour.
    /// </summary>
    static void SceneSpecifics(APICtrl api, Init init, MenuCtrl menu, WelcomeCtrl welcome, ChatCtrl chat, FriendsCtrl friends,
        LeaderboardCtrl leaders, ListMenuIntroCtrl listIntro, MenuScreenCtrl menuScreen, GameObject menus, GameObject friendRow)
    {
        // Welcome: the splash (switched on by Init) with its fader, the fader over the screen, and
        // the welcome items.
        welcome.splashCanvas = init.splashScreen;
        welcome.splashFader = Obj("SplashFader", init.splashScreen);
        welcome.fader = Obj("Fader", api.welcomeScreen);
        welcome.mainStart = Menu("MainStart", api.welcomeScreen);
        welcome.mainStart.SetActive(true);
        Item(welcome.mainStart, "Logo");
        Item(welcome.mainStart, "StartBtn");

        // The menus over the main screen.
        home[menu] = menus;
        menu.singlePlayerMenu = Menu("singlePlayerMenu", menus);
        Item(menu.singlePlayerMenu, "EasyBtn", () => AI.Get.CreateAIGame(5));
        Item(menu.singlePlayerMenu, "MediumBtn", () => AI.Get.CreateAIGame(7));
        Item(menu.singlePlayerMenu, "HardBtn", () => AI.Get.CreateAIGame(9));
        menu.continueBtn = Item(menu.singlePlayerMenu, "ContinueBtn", () => AI.Get.GoToGame());
        Item(menu.singlePlayerMenu, "RandomBtn", () => CreateGameCtrl.Get.FindRandomGames());
        menu.shopMenu = Menu("shopMenu", menus);

        menu.searchMenu = Menu("searchMenu", menus);
        var search = Add<SearchCtrl>(menu.searchMenu);
        search.q = Item(menu.searchMenu, "q").AddComponent<InputField>();
        Item(menu.searchMenu, "SearchBtn", () => SearchCtrl.Get.LetsSearch());
        menu.searchMenu.GetComponent<CtrlMenuAnimation>().grid = Obj("grid", menu.searchMenu);
        search.searchPrefab = friendRow;

        // Profile and settings: the labels, the three toggles and the languages.
        menu.profileMenu = Menu("profileMenu", menus);
        Add<ProfileCtrl>(menu.profileMenu);
        var translate = Add<TranslateCtrl>(menu.profileMenu);
        translate.snippets = new List<string> { "settings", "sound", "auto_delete", "lead_notifications", "language" };
        translate.txtObjects = translate.snippets.Select(n => Label(n, menu.profileMenu)).ToList();
        foreach (string t in new[] { "audio", "auto", "lead" })
        {
            var toggle = Item(menu.profileMenu, t + "Toggle");
            var listener = Add<ToggleListener>(toggle);
            listener.whatToggle = t;
            listener.thisToggle = toggle.AddComponent<Toggle>();
            listener.thisToggle.isOn = t == "audio";
        }
        foreach (string code in new[] { "en", "da", "nl" })
            Item(menu.profileMenu, "Lang_" + code, () => LangCtrl.Get.UserChangeLang(code));

        // Friends and the leaderboard are menus too.
        friends.friendsObject = Menu("friendsObject", menus);
        friends.friendsGrid = Obj("friendsGrid", friends.friendsObject);
        leaders.leadItem = Menu("leadItem", menus);
        home[leaders] = leaders.leadItem;
        leaders.leadGrid = Obj("leadGrid", leaders.leadItem);
        leaders.menu = new List<GameObject>();
        foreach (string period in new[] { "day", "week", "month", "year" })
        {
            var b = Obj("Period_" + period, leaders.leadItem, false);
            Click(b, () => LeaderboardCtrl.Get.LetsGetleaderboard(period));
            leaders.menu.Add(b);
        }
        leaders.leadDim = Obj("leadDim", leaders.leadItem, false);
        Item(leaders.leadItem, "PeriodsBtn", () => LeaderboardCtrl.Get.OpenMenu());

        // The main screen's footer and the new-game entry.
        Click(menuScreen.footerBtns[1], () => FriendsCtrl.Get.GetFriends());
        Click(menuScreen.footerBtns[2], () => LeaderboardCtrl.Get.GetLeaderboard());
        Click(menuScreen.footerBtns[3], () => MenuCtrl.Get.OpenMenu(MenuCtrl.Get.profileMenu));
        Click(menuScreen.footerBtns[4], () => MenuCtrl.Get.OpenMenu(MenuCtrl.Get.shopMenu));
        Click(api.newGameObj, () => AI.Get.OpenAIGame());

        // The chat over the board, with its two message rows.
        chat.chatObj = Obj("chatObj", api.gameFader, false);
        chat.chatGrid = Obj("chatGrid", chat.chatObj);
        Click(Obj("closeChat", chat.chatObj), () => ChatCtrl.Get.CloseChat());
        chat.myMessage = Template("myMessage");
        chat.myMessage.AddComponent<Text>();
        chat.oppMessage = Template("oppMessage");
        chat.oppMessage.AddComponent<Text>();

        // The game list tour, with its next and skip buttons.
        listIntro.introHolder = Obj("ListTour", api.menuFader, false);
        listIntro.slides = Many("ListTourSlide", 3, listIntro.introHolder, false);
        var next = Obj("ListTourNext", listIntro.introHolder);
        Click(next, () => ListMenuIntroCtrl.Get.NextSlide());
        Click(Obj("ListTourSkip", listIntro.introHolder), () => ListMenuIntroCtrl.Get.SkipIntro());
        listIntro.nextText = Obj("nextText", next);
        listIntro.doneText = Obj("doneText", next, false);
        Label("next", listIntro.nextText).text = "NEXT";
        Label("done", listIntro.doneText).text = "DONE";
    }

    /// <summary>
    /// Scene labels that carry their own text (TranslateCtrl): the error of the sign-in slides whose
    /// code sets none, and the taken-name pop's title and description.
    /// </summary>
    static void SceneTexts(PopupCtrl popup)
    {
        foreach (GameObject pop in new[] { popup.loginObj, popup.req1, popup.req2 })
        {
            var form = pop.GetComponent<UsernamePopCtrl>();
            Translate(form.errorObject, ("login_error", form.error));
        }
        var taken = popup.userTakenPop.GetComponent<UsernamePopCtrl>();
        Translate(popup.userTakenPop, ("username_taken", taken.title), ("username_taken_info", taken.description));
    }

    static void Translate(GameObject go, params (string key, Text label)[] texts)
    {
        var translate = go.AddComponent<TranslateCtrl>();
        foreach (var (key, label) in texts)
        {
            translate.snippets.Add(key);
            translate.txtObjects.Add(label);
        }
    }

    /// <summary>
    /// The pops' button labels take taps: most hand their label to PopupCtrl.PopAction, as the
    /// scene's buttons do; the intro pop's four open their parts.
    /// </summary>
    static void WireButtons(PopupCtrl popup, GameIntroCtrl intro, GameMenuIntroCtrl menuIntro)
    {
        foreach (GameObject pop in new[] { popup.basicMenu, popup.bonusPop, popup.newTilePop, popup.badgeWonPop, popup.popupCDIntro,
            popup.popupCDIntroEnd, popup.friendsOptionPop, popup.usernamePop, popup.userTakenPop, popup.fbVIPDone })
        {
            foreach (Component c in Components(pop).Where(c => c is MonoBehaviour))
                foreach (FieldInfo f in c.GetType().GetFields().Where(f => f.FieldType == typeof(Text)))
                {
                    if (!(f.Name.StartsWith("btn") || f.Name == "share")) continue;
                    Text label = (Text)f.GetValue(c);
                    Click(label.gameObject, () => PopupCtrl.Get.PopAction(label.text));
                }
        }
        var introPop = popup.gameIntro.GetComponent<PopBasicCtrl>();
        Click(introPop.btnBText1.gameObject, () => PopupCtrl.Get.PopSlideCtrl(PopupCtrl.Get.usernamePop));
        Click(introPop.btnBText2.gameObject, () => PopupCtrl.Get.PopSlideCtrl(PopupCtrl.Get.loginObj));
        Click(introPop.btnBText4.gameObject, () => APICtrl.Get.HowToPlay());
        Click(popup.InGamePops.GetComponent<PopInGameCtrl>().btnTxt.gameObject, () => PopupCtrl.Get.CloseInGamePop());
        foreach (GameObject end in new[] { popup.wonPop, popup.lostPop })
        {
            Click(end.GetComponent<PopBadgeInfoCtrl>().rematchBtn.gameObject, () => GameCtrl2.Get.ReMatchBtn());
            Click(end.GetComponent<PopBadgeInfoCtrl>().content.gameObject, () => PopupCtrl.Get.ClosePop());
        }
        Click(intro.btn1, () => GameIntroCtrl.Get.Skip());
        Click(intro.btn2, () => GameIntroCtrl.Get.SlideCtrl(false));
        Click(menuIntro.skipBtn, () => GameMenuIntroCtrl.Get.SkipIntro());
        Click(menuIntro.nextBtn, () => GameMenuIntroCtrl.Get.SlideCtrl(false));
    }

    /// <summary>
    /// Gives each unset reference field of the component a blank child object named after the
    /// field (with the part the field's type asks for), and a 0-to-1 curve to an empty curve. A
    /// field named in Inside goes inside its part.
    /// </summary>
    static void Fill(Component c)
    {
        GameObject parent = home.TryGetValue(c, out GameObject h) ? h : c.gameObject;
        for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) FillField(c, t, f, parent);
    }

    static void FillField(Component c, Type t, FieldInfo f, GameObject parent)
    {
        string key = t.Name + "." + f.Name;
        if (CodeSets.Contains(key)) return;
        Type ft = f.FieldType;
        if (ft == typeof(AnimationCurve))
        {
            var curve = (AnimationCurve)f.GetValue(c);
            if (curve == null || curve.keys.Length == 0) f.SetValue(c, ZeroToOne());
            return;
        }
        if (!typeof(UnityEngine.Object).IsAssignableFrom(ft)) return;
        if ((UnityEngine.Object)f.GetValue(c) != null) return;
        if (ft == typeof(AudioClip)) { f.SetValue(c, Clip(f.Name)); return; }
        bool part = ft == typeof(GameObject) || ft == typeof(Transform) || ft == typeof(RectTransform)
            || (typeof(Component).IsAssignableFrom(ft) && ft.Assembly == typeof(GameObject).Assembly);
        if (!part) return;
        if (Inside.TryGetValue(key, out string holderName))
        {
            FieldInfo holder = t.GetField(holderName);
            FillField(c, t, holder, parent);
            object value = holder.GetValue(c);
            parent = value as GameObject ?? ((Component)value).gameObject;
        }
        GameObject child = Obj(f.Name, parent);
        object filled = child;
        if (ft == typeof(Transform) || ft == typeof(RectTransform)) filled = child.transform;
        else if (ft != typeof(GameObject)) filled = child.AddComponent(ft);
        f.SetValue(c, filled);
        if (Hidden.Contains(key)) child.SetActive(false);
    }
}
