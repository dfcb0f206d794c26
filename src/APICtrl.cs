/*
 * Central UI controller for the menu and game screens, reached through the static Get reference
 * assigned in Awake. It sizes the screens and the ad container, animates the main menu and game
 * list into view with staggered LeanTween scale-ups, and moves between menu and game by fading
 * menuFader and gameFader in coroutines. Opening a game hands the Game to GameCtrl2. Closing one
 * runs BasicClose to clear board and game state, then rebuilds the menu or returns to the welcome
 * flow, depending on login and connectivity. InitialScreenSetup must run before the game list
 * animates, since only it fills shortVersion for the version check.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class APICtrl : MonoBehaviour{
	
	// STATIC
	public static APICtrl Get;
	
	// STRING
	public string version;

	// INT
	public int shortVersion;
	/// <summary>
	/// Counts game-list rebuild attempts in doAnimateOpenMainScreenGames and is reset to 0 by
	/// TryGame; the first two mismatches rebuild the list, the third shows an error popup instead.
	/// </summary>
	public int retryCount;

	// BOOL
	public bool isOffline;
	public bool singlePlayer;
	public bool adminLogout;
	public bool firstTime;
	public bool isBeta;
	/// <summary>
	/// When true, BasicClose skips the review and Facebook VIP prompts after a game closes.
	/// </summary>
	public bool inistitialReady;

	// DEVICE STATS
	public string os;
	
	// SCREEN
	public float screenWidth;
	/// <summary>
	/// Filled with screenWidth from the main canvas rect in InitialScreenSetup and used to size the
	/// full-screen panels.
	/// </summary>
	public float screenHeight;
	
	// ICONS
	public GameObject testIcon;
	
	// BUTTONS
	public GameObject testButton;
	public GameObject testButton2;
	
	
	// MENU OBJECTS 
	public GameObject mainCanvas;
	public GameObject menuScreen;
	public GameObject gameScreen;
	/// <summary>
	/// Faded out before entering a game or the how-to-play slides, and set back to full alpha when
	/// a game closes to the menu.
	/// </summary>
	public GameObject menuFader;
	public GameObject welcomeScreen;
	/// <summary>
	/// Put at full alpha while a game is open; BasicClose fades it out and deactivates it.
	/// </summary>
	public GameObject gameFader;
	public GameObject gameList;
	public GameObject gameListGrid;
	/// <summary>
	/// Its RectTransform's vertical offsets are what SetUIOffset and InitialScreenSetup move.
	/// </summary>
	public GameObject adsController;
	public GameObject GameIntroObj;
	public GameObject adDummy;

	/// <summary>
	/// Hidden by InitialScreenSetup and scaled back in one after another by AnimateOpenMainScreen.
	/// </summary>
	public List<GameObject> mainScreenObjects = new List<GameObject>();
	public List<GameObject> gamesObjects = new List<GameObject>();
	
	// INVITES
	public GameObject list;
	public GameObject grid;
	public GameObject closeBtn;
	public GameObject newGameObj;
	/// <summary>
	/// Hidden by AnimateOpenMainScreen and shown again only when the game list grid has fewer than
	/// four children.
	/// </summary>
	public GameObject newGameHolder;
	public GameObject tripplePrefab;
	public GameObject trippleObj;
	

	// GAME OBJECTS
	public GameObject gameMenu;
	public GameObject gameSpacer;
	public GameObject meassureCanvas;

	public float gridHeight;
	/// <summary>
	/// Margin added beyond both ends of the list when topMax and bottomMax are computed.
	/// </summary>
	public float listObjectHeight;
	public float gridPos;
	/// <summary>
	/// Computed only while still 0, so after the first list animation they keep their values until
	/// reset to 0.
	/// </summary>
	public float topMax;
	public float bottomMax;
	public bool insideGame;
	/// <summary>
	/// Until true, returning from the background does not refetch the games.
	/// </summary>
	public bool gotInitGames;
	
	//OFFSETS
	public float topOffset;
	/// <summary>
	/// Applied unchanged as the ad container's bottom offset in both SetUIOffset branches.
	/// </summary>
	public float bottomOffset;
	/// <summary>
	/// Set to 100 in OnEnable; subtracted from the top offset when a banner is shown.
	/// </summary>
	public float adOffset;
	

	
	void Awake () {
		Get = this;
	}

	/// <summary>
	/// Escape, which is also the Android back button, closes the open game first, otherwise the
	/// current menu, and only with neither does it quit the app.
	/// </summary>
	void Update () {
		if(Input.GetKeyDown(KeyCode.Escape)){
			if(insideGame){
				// Passing false still gives an intro close when there is no user id and the app is
				// connected, because CloseGame overrides it.
				CloseGame(false);
			}else if(MenuCtrl.Get.currMenu != null){
				MenuCtrl.Get.currMenu.GetComponent<CtrlMenuAnimation>().AnimateCloseMenu(0f);
			}else{
				// QUIT ON BACK BUTTON  
				Application.Quit();
			}
		} 
	}
	
	
	void OnEnable () {
		//Resolution
		string aspect = Camera.main.aspect.ToString("0000.00");
		float aspectRatio = float.Parse(aspect);
		Debug.Log("ASPECT RATIO: "+aspectRatio);
		float width1 = Screen.width / 2; 
		float height1 = Screen.height / 2;
		float width2 = 640;
		float height2 = 960;
	
		// Ad offset
		adOffset = 100;

		// set UI offset when we know the banner size
		SetUIOffset( false );
		
	}

	/// <summary>
	/// The bottom edge always goes to bottomOffset. The top edge goes to topOffset minus adOffset
	/// when a banner shows, otherwise to topOffset, plus 20 when Init.isX. With topOffset 0 and
	/// adOffset 100, offsetMax.y is -100, so the container's top sits 100 units below its anchor.
	/// </summary>
	public void SetUIOffset(bool isAd){
		Debug.Log("TopOffset: "+topOffset+" - BottomOffset: "+bottomOffset);
		if(isAd){
			adsController.GetComponent<RectTransform>().offsetMin = new Vector2(adsController.GetComponent<RectTransform>().offsetMin.x, bottomOffset);
			adsController.GetComponent<RectTransform>().offsetMax = new Vector2(adsController.GetComponent<RectTransform>().offsetMax.x, topOffset - adOffset);
		}else{
			adsController.GetComponent<RectTransform>().offsetMin = new Vector2(adsController.GetComponent<RectTransform>().offsetMin.x, bottomOffset);
			if(Init.isX){
				adsController.GetComponent<RectTransform>().offsetMax = new Vector2(adsController.GetComponent<RectTransform>().offsetMax.x, topOffset + 20); 
			}else{
				adsController.GetComponent<RectTransform>().offsetMax = new Vector2(adsController.GetComponent<RectTransform>().offsetMax.x, topOffset); 
			}
		}
	}
	
	/// <summary>
	/// Queues the username-taken popup to open one second later through PopupCtrl.DelayedPop.
	/// </summary>
	public void TestPop(){
		PopUp thisPop = new PopUp();
		thisPop.type = "usernameTakenPop";
		thisPop.id = "usernameTakenPop";
		thisPop.headline = LangCtrl.TEXT["username_taken"];
		thisPop.content = LangCtrl.TEXT["username_taken_info"];
		thisPop.badgeName = "NewUsername";
		thisPop.buttons = new string[]{LangCtrl.TEXT["try_again"]};
		PopupCtrl.Get.DelayedPop(thisPop, 1.0f);
	}

	/// <summary>
	/// Reads the canvas size first, because the panel sizes below depend on it.
	/// </summary>
	public void InitialScreenSetup(){
		// SCREEN INIT
		screenWidth = mainCanvas.GetComponent<RectTransform>().rect.width; 
		screenHeight = mainCanvas.GetComponent<RectTransform>().rect.height;
		adsController.GetComponent<RectTransform>().offsetMin = new Vector2(adsController.GetComponent<RectTransform>().offsetMin.x, 0);
		adsController.GetComponent<RectTransform>().offsetMax = new Vector2(adsController.GetComponent<RectTransform>().offsetMax.x, 0);
		
		//Size screens
		menuScreen.GetComponent<RectTransform>().sizeDelta = new Vector2(screenWidth, screenHeight);
		gameScreen.GetComponent<RectTransform>().sizeDelta = new Vector2(screenWidth, screenHeight);
		welcomeScreen.GetComponent<RectTransform>().sizeDelta = new Vector2(screenWidth, screenHeight);
		gameFader.GetComponent<RectTransform>().sizeDelta = new Vector2(screenWidth, 0);
		
		
		//Position Menu screens 
		menuScreen.GetComponent<RectTransform>().offsetMin = new Vector2(menuScreen.GetComponent<RectTransform>().offsetMin.x, 0);
		menuScreen.GetComponent<RectTransform>().offsetMax = new Vector2(menuScreen.GetComponent<RectTransform>().offsetMax.x, 0);
		gameScreen.GetComponent<RectTransform>().offsetMin = new Vector2(gameScreen.GetComponent<RectTransform>().offsetMin.x, 0);
		gameScreen.GetComponent<RectTransform>().offsetMax = new Vector2(gameScreen.GetComponent<RectTransform>().offsetMax.x, 0);
		welcomeScreen.GetComponent<RectTransform>().offsetMin = new Vector2(welcomeScreen.GetComponent<RectTransform>().offsetMin.x, 0);
		welcomeScreen.GetComponent<RectTransform>().offsetMax = new Vector2(welcomeScreen.GetComponent<RectTransform>().offsetMax.x, 0);
		
		
		// Strips the dots and parses the rest, so "1.4.2" becomes 142; any character other than
		// digits and dots makes int.Parse throw.
		shortVersion = int.Parse(version.Replace(".", string.Empty));
		
		// TURN OFF SCREEN OBJECTS
		foreach(GameObject thisObject in mainScreenObjects){
			thisObject.SetActive(false);
		}
	}
	
	
	
	/// <summary>
	/// Opens the same game-list error popup that doAnimateOpenMainScreenGames shows after repeated
	/// rebuild failures.
	/// </summary>
	public void TestFBInvite(){
		
		// NEW POP
		PopUp textpop = new PopUp();
		textpop.id = "publishError";
		textpop.type = "action";
		textpop.headline = LangCtrl.TEXT["gamelist_error"].ToUpper();
		textpop.content = LangCtrl.TEXT["gamelist_error_sub"].ToUpper();
		textpop.buttons = new string[]{LangCtrl.TEXT["ok"]};
		PopupCtrl.Get.OpenPop(textpop);
		
	}
	
	/// <summary>
	/// Starts the slides and closes any open popup before the menu fades, then logs af_how_to_play.
	/// </summary>
	public void HowToPlay(){
		GameIntroCtrl.Get.StartSlides();
		if(PopupCtrl.Get.whatPop != null){
			PopupCtrl.Get.ClosePop();
		}
		AdsCtrl.Get.HideBanner();
		StartCoroutine(doHowToPlay());
		Dictionary<string, string> eventValues = new Dictionary<string, string>();
		eventValues.Add("IsTrue", "true");
		AFCtrl.MultiEvent("af_how_to_play", eventValues);
	}
		
	/// <summary>
	/// Deactivates the menu fader 0.6 s after starting its alpha tween toward 0.
	/// </summary>
	IEnumerator doHowToPlay(){
		TweenCtrl.Get.AlphaTween(menuFader, 0, 0.5f, 0);
		yield return new WaitForSeconds (0.6f);
		menuFader.SetActive(false);	
	}
	
	/// <summary>
	/// Ads are activated only for players whose gameIntro flag is set; the welcome screen closes
	/// either way.
	/// </summary>
	public void LetsStart(){
		if( DBData.Get.player.gameIntro ){
			AdsCtrl.Get.AvctivateAds();
		}
		WelcomeCtrl.Get.CloseWelcome();
	}
	
	/// <summary>
	/// Each object is hidden, shrunk to zero and given a scale-up tween, with the delay growing by
	/// 0.1 s per object. A delay of 0 with three objects starts them at 0, 0.1 and 0.2 s.
	/// </summary>
	public void AnimateOpenMainScreen(float delay, bool first){
		newGameHolder.SetActive(false);
		newGameObj.SetActive(false);
		foreach(GameObject thisObject in mainScreenObjects){
			thisObject.SetActive(false);
			thisObject.GetComponent<RectTransform>().localScale = new Vector3(0,0,0);
			
			LeanTween.scale(thisObject, new Vector3(1,1,1), 0.3f).setDelay(delay).setEase(LeanTweenType.easeOutBack);
			thisObject.SetActive(true);
			delay = delay + 0.1f;
		}
	}
	
	public void AnimateOpenMainScreenGames(float delay){
		 StartCoroutine(doAnimateOpenMainScreenGames(delay));
	}
	
	IEnumerator doAnimateOpenMainScreenGames(float delay){
		
		//SCROLLER Positions
		
		yield return new WaitForSeconds (0);
		foreach( GameObject thisObj in MenuScreenCtrl.Get.footerBtns){
			thisObj.GetComponent<Button>().enabled = true;
		}
		
		gridHeight = gameList.GetComponent<RectTransform>().rect.height; 
		gridPos = gameListGrid.GetComponent<RectTransform>().localPosition.y;
		// The visible range starts from the grid's local y, less half the list height when that y
		// is above 0. With gridPos 0, gridHeight 800 and listObjectHeight 150, topMax is -150 and
		// bottomMax is 800 + 150 + 100 = 1050.
		if(gridPos > 0) {gridPos = gridPos-(gridHeight/2);}
		if(topMax == 0){topMax = (gridPos-listObjectHeight);}
		if(bottomMax == 0){bottomMax = ((gridPos+gridHeight) + listObjectHeight)+100;}
		
		int gridChildren = 0;
		foreach(Transform child in gameListGrid.transform) {
			if( child.gameObject.GetComponent<GameItemCtrl>() ){
				child.gameObject.GetComponent<RectTransform>().localScale = new Vector3(0,0,0);
				child.gameObject.GetComponent<GameItemCtrl>().GetItemPos();
				// Items whose objectPos lies between -bottomMax and -topMax (-1050 to 150 in the
				// example) get the staggered tween; the rest appear at full scale at once.
				if(child.gameObject.GetComponent<GameItemCtrl>().objectPos > -bottomMax && child.gameObject.GetComponent<GameItemCtrl>().objectPos < -topMax){
					LeanTween.scale(child.gameObject, new Vector3(1,1,1), 0.3f).setDelay(delay).setEase(LeanTweenType.easeOutBack);
					child.gameObject.SetActive(true);
					delay = delay+0.1f;
				}else{
					child.gameObject.SetActive(true);
					child.gameObject.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);
				} 
			} else if (MenuScreenCtrl.Get.allGames.Count < 1 && !DBData.Get.player.gameIntro){
				if(child.gameObject.name == "LearnGame"){
					child.gameObject.GetComponent<RectTransform>().localScale = new Vector3(0,0,0);
					LeanTween.scale(child.gameObject, new Vector3(1,1,1), 0.3f).setDelay(delay).setEase(LeanTweenType.easeOutBack);
					child.gameObject.SetActive(true);
					delay = delay+0.1f;
				}else{
					child.gameObject.SetActive(false);
				}
			} else if( child.gameObject.name == "Tripple" ){
				// The Tripple item shows only for non-VIP players whose dailyEnabled pref is not
				// above 0, which includes a missing pref.
				if( !DBData.Get.player.vip ){
					if( PlayerPrefs.GetInt("dailyEnabled") > 0 ){
						child.gameObject.SetActive(false);
					}else{
						child.gameObject.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);
						LeanTween.scale(child.gameObject, new Vector3(1, 1, 1), 0.3f).setDelay(delay).setEase(LeanTweenType.easeOutBack);
						child.gameObject.SetActive(true);
						delay = delay + 0.1f;
					}
				}else{
					child.gameObject.SetActive(false);
				} 
			}else{
				child.gameObject.SetActive(false);
			}
			// Counts every child, shown or hidden, so the under-four test below depends on the
			// grid's total child count.
			gridChildren++;
		}

		if( gridChildren < 4 ){
			newGameHolder.SetActive(true);
			newGameObj.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);
			LeanTween.scale(newGameObj, new Vector3(1, 1, 1), 0.3f).setDelay(delay+0.1f).setEase(LeanTweenType.easeOutBack);
			newGameObj.SetActive(true);
		}
		
		// VERSIONCHECK
		if( DBData.Get.gameSettings.appVersion > shortVersion ){
			// A server appVersion above shortVersion, such as 143 against 142, opens the upgrade
			// popup after the stagger delay plus 2 s.
			StartCoroutine( ShowUpgradePop(delay) );
		}
			
		// GAMELIST - REBUILD
		if( MenuScreenCtrl.Get.allGames.Count > MenuScreenCtrl.Get.allGameObjects.Count ){
			// Runs when MenuScreenCtrl holds more games than built list objects. The items are
			// destroyed and republished, which calls this check again through the list flow.
			print("ReBuilding GameList");
			retryCount++;
			if( retryCount < 3 ){
				foreach( GameObject thisObj in MenuScreenCtrl.Get.allGameObjects ){
					Destroy(thisObj);
				}
				MenuScreenCtrl.Get.allGameObjects.Clear();
				MenuScreenCtrl.Get.PublishGames(true);
			}else{
				PopUp textpop = new PopUp();
				textpop.id = "publishError";
				textpop.type = "action";
				textpop.headline = LangCtrl.TEXT["gamelist_error"].ToUpper();
				textpop.content = LangCtrl.TEXT["gamelist_error_sub"].ToUpper();
				textpop.buttons = new string[]{LangCtrl.TEXT["ok"]};
				PopupCtrl.Get.OpenPop(textpop);
			}
		} 
		
	}

	/// <summary>
	/// Reloads the currently loaded scene by index, so all of its scene state starts over.
	/// </summary>
	public void RestartQuency () {
		Application.LoadLevel(Application.loadedLevel);
	}
	
	/// <summary>
	/// Waits delay plus 2 s, opens the welcome popup with its four buttons, then logs
	/// af_app_opened.
	/// </summary>
	public IEnumerator ShowIntroPop(float delay){
		yield return new WaitForSeconds (delay+2f);
		PopUp textpop = new PopUp();
		textpop.type = "gameIntro";
		textpop.id = "introPop";
		textpop.headline = LangCtrl.TEXT["welcome"].ToUpper();
		textpop.content = LangCtrl.TEXT["welcome_sub"].ToUpper();
		textpop.buttons = new string[]{LangCtrl.TEXT["create"].ToUpper(), LangCtrl.TEXT["login"].ToUpper(), LangCtrl.TEXT["login_facebook"].ToUpper(), LangCtrl.TEXT["how_to_play"].ToUpper()};
		PopupCtrl.Get.OpenPop(textpop);
		Dictionary<string, string> eventValues = new Dictionary<string, string>();
		eventValues.Add("IsTrue", "true");
		AFCtrl.MultiEvent("af_app_opened", eventValues);
	}
	
	/// <summary>
	/// Waits delay plus 2 s before opening the upgrade popup.
	/// </summary>
	public IEnumerator ShowUpgradePop(float delay){
		yield return new WaitForSeconds (delay+2f);
		PopUp textpop = new PopUp();
		textpop.type = "action";
		textpop.id = "upgradePop";
		textpop.headline = LangCtrl.TEXT["new_version"].ToUpper();
		textpop.content = LangCtrl.TEXT["new_version_sub"];
		textpop.buttons = new string[]{LangCtrl.TEXT["upgrade"].ToUpper()};
		PopupCtrl.Get.OpenPop(textpop);
	}
	
	public void ActivateListScroller(ScrollRect thisScroll, bool activate, float delay) {
		StartCoroutine( doActivateListScroller(thisScroll, activate, delay) );
	}
	
	/// <summary>
	/// Sets vertical scrolling on or off once delay seconds have passed.
	/// </summary>
	public IEnumerator doActivateListScroller(ScrollRect thisScroll, bool activate, float delay) {
		yield return new WaitForSeconds (delay);
		thisScroll.vertical = activate;
	} 
	
	
	/// <summary>
	/// Starts the rebuild counter at zero, so the next list mismatch gets its two rebuild attempts
	/// again.
	/// </summary>
	public void TryGame(Game thisGame) {
		retryCount = 0;
		StartCoroutine( doTryGame(thisGame) );
	}
	
	/// <summary>
	/// Waits 0.6 s for the menu fade, then puts the game fader at full alpha at once. Demo games
	/// hide GameCtrl2's footer. Other games show the footer plus either the game menu when
	/// connected or the spacer when offline. thisGame is assigned before OpenGame is called.
	/// </summary>
	private IEnumerator doTryGame(Game thisGame) {
			TweenCtrl.Get.AlphaTween(menuFader, 0, 0.5f, 0);
			yield return new WaitForSeconds (0.6f);
			menuFader.SetActive(false);	
			TweenCtrl.Get.AlphaTween(gameFader, 1, 0, 0);
			gameFader.SetActive(true);	
			if( thisGame.isDemo ){
				GameCtrl2.Get.footer.SetActive(false);
			}else{
				if( Init.isConnected ){
					gameMenu.SetActive(true);
					gameSpacer.SetActive(false);
				}else{
					gameMenu.SetActive(false);
					gameSpacer.SetActive(true);
				}	
				GameCtrl2.Get.footer.SetActive(true);
			}
			GameCtrl2.Get.thisGame = thisGame;
			GameCtrl2.Get.OpenGame();
	}
	
	/// <summary>
	/// Without a user id, the intro argument is replaced: true when connected, false otherwise. The
	/// grid's local position is reset to the origin before the menu is rebuilt.
	/// </summary>
	public void CloseGame(bool intro){
		insideGame = false;
		if(DBData.Get.player.userId == string.Empty){
			if(Init.isConnected){
				intro = true;
			}else{
				intro = false;
			}
		}
		gameListGrid.GetComponent<RectTransform>().localPosition = new Vector3(0,0,0);
		doCloseGame(intro);
	}
	/// <summary>
	/// BasicClose starts first and runs alongside the rest. An intro close with a user id rebuilds
	/// the menu and plays either the list animation or the list-menu intro. An intro close without
	/// one queues StartWelcome on the main-thread queue. A non-intro close while connected rebuilds
	/// the menu and calls ShowInterstitial. Offline, it runs a connection check.
	/// </summary>
	private void doCloseGame(bool intro){
		StartCoroutine(BasicClose());
		
		
		if(intro){
			GameCtrl2.Get.footer.SetActive(true);
			if(DBData.Get.player.userId != string.Empty){
				WelcomeCtrl.Get.fader.SetActive(false);
				WelcomeCtrl.Get.splashFader.SetActive(false);
				WelcomeCtrl.Get.splashCanvas.SetActive(false);
				TweenCtrl.Get.AlphaTween(menuFader, 1, 0, 0);
				menuFader.SetActive(true);	
				MenuScreenCtrl.Get.PublishGames(true);
				AnimateOpenMainScreen(0.0f, false);
				if(DBData.Get.player.listMenuIntro){
					AnimateOpenMainScreenGames(0.6f);
				}else{
					ListMenuIntroCtrl.Get.StartListmenuIntro();
				}
			}else{
				DoOnMainThread.ExecuteOnMainThread.Enqueue(() => {
					StartCoroutine (StartWelcome(0.0f));
				 });
			}
		}else if(Init.isConnected){
			TweenCtrl.Get.AlphaTween(menuFader, 1, 0, 0);
			menuFader.SetActive(true);	
			MenuScreenCtrl.Get.PublishGames(true);
			AdsCtrl.Get.ShowInterstitial(1f);
			AnimateOpenMainScreen(0.0f, false);
			AnimateOpenMainScreenGames(0.6f);
			if( !DBData.Get.player.fullRegistered ){
				// CHECK IF IT's TIME TO DISPLAY THE FULL REGISTER POP
				if( DBData.Get.player.played == 1 && PlayerPrefs.GetInt("fullRegistered") < 1){
					PlayerPrefs.SetInt("fullRegistered", 1);
					StartCoroutine(ShowUpdatePop());
				}else if( DBData.Get.player.played == 5 && PlayerPrefs.GetInt("fullRegistered") < 5 ){
					PlayerPrefs.SetInt("fullRegistered", 5);
					StartCoroutine(ShowUpdatePop());
				}else if( DBData.Get.player.played == 10 && PlayerPrefs.GetInt("fullRegistered") < 10 ){
					PlayerPrefs.SetInt("fullRegistered", 10);
					StartCoroutine(ShowUpdatePop());
				}
			}
			
		}else{
			Init.Get.ConnCheck(false);
		}
		// Runs on every path, undoing the spacer swap that doTryGame makes for offline games.
		gameMenu.SetActive(true);
		gameSpacer.SetActive(false);
	}
	
	/// <summary>
	/// Only id and type are set on this popup, after a 2 s wait.
	/// </summary>
	public IEnumerator ShowUpdatePop(){
		yield return new WaitForSeconds (2.0f);
		PopUp textpop = new PopUp();
		textpop.id = "fullReg";
		textpop.type = "fullReg";
		print("OPEN POP");
		PopupCtrl.Get.OpenPop(textpop);
	}

	/// <summary>
	/// The first phase runs at once: cancel chat tweens, null GameCtrl2's game, clear its field
	/// objects, disable its buttons and start the fade. After 0.6 s, board and inventory tiles are
	/// destroyed, BoardCtrl and GameCtrl2 lists are cleared and list buttons are re-enabled. After
	/// 2 more seconds, prompts may follow.
	/// </summary>
	public IEnumerator BasicClose(){
		AudioCtrl.Get.BtnClick();
		foreach( var tweenId in GameCtrl2.Get.chatLeans ){
			LeanTween.cancel(tweenId);
		}
		GameCtrl2.Get.thisGame = null;
		GameCtrl2.Get.fieldObjects.Clear(); 
		GameCtrl2.Get.EnableBtns(0, false);
		TweenCtrl.Get.AlphaTween(gameFader, 0, 0.5f, 0);
		yield return new WaitForSeconds (0.6f);
		gameFader.SetActive(false);	
		foreach (Transform child in BoardCtrl.Get.boardGridHolder.transform) {
			Destroy(child.gameObject);
		}
		foreach (Transform child in BoardCtrl.Get.inventoryGridHolder.transform) {
			Destroy(child.gameObject);
		}
		BoardCtrl.Get.allFields.Clear();
		BoardCtrl.Get.boardFields.Clear();
		BoardCtrl.Get.inventoryFields.Clear();
		// thisGame ends as a new empty Game rather than null once the fade has finished.
		GameCtrl2.Get.thisGame = new Game(); 
		GameCtrl2.Get.fieldObjects.Clear();
		GameCtrl2.Get.invTiles.Clear();
		GameCtrl2.Get.playableFields.Clear();
		GameCtrl2.Get.bFields.Clear();
		GameCtrl2.Get.emptyFields.Clear();
		GameCtrl2.Get.emptyFieldsSpaces.Clear();
		GameCtrl2.Get.shakeableTiles.Clear();
		GameCtrl2.Get.fieldPlaces.Clear();
		foreach( GameObject gameItem in MenuScreenCtrl.Get.allGameObjects ){
			gameItem.GetComponent<Button>().enabled = true;
		}
		yield return new WaitForSeconds (2);
		if( !inistitialReady ){
			// The review prompt fires when the review flag is below 1 and winsAndReview exceeds 4.
			// The flag is set locally and an updateProfile request with action review is sent
			// before the popup opens.
			if( DBData.Get.player.review < 1 && PlayerPrefs.GetInt("winsAndReview") > 4 ){
				DBData.Get.player.review = 1;
				string reviewData = JsonUtility.ToJson(new profileUpdate(){action="review"});
				DBData.Get.DataRequest("updateProfile", reviewData);
				PopUp reviewPop = new PopUp();
				reviewPop.id = "reviewPop-"+PlayerPrefs.GetInt("winsAndReview");
				reviewPop.type = "reviewPop";
				PopupCtrl.Get.OpenPop(reviewPop);
				
			}
			
			// The Facebook VIP prompt fires for non-VIP players whose fbAndVIP pref exceeds 2, and
			// only while fbVIP is false, which is set here.
			if( !DBData.Get.player.fbVIP && PlayerPrefs.GetInt("fbAndVIP") > 2 && !DBData.Get.player.vip ){
				DBData.Get.player.fbVIP = true;
				string fbVipData = JsonUtility.ToJson(new profileUpdate(){action="fbvip"});
				DBData.Get.DataRequest("updateProfile", fbVipData);
				
				PopUp fbvipPop = new PopUp();
				fbvipPop.id = "facebookVIP-"+PlayerPrefs.GetInt("fbAndVIP");
				fbvipPop.type = "facebookVIP";
				PopupCtrl.Get.OpenPop(fbvipPop);
			}
		}
	}
	
	public void DisableObjects(float delay, List<GameObject> objects) {
		StartCoroutine( doDisableObjects(delay, objects) );
	}
	
	/// <summary>
	/// The list is read only after the wait, so objects added or removed in the meantime count.
	/// </summary>
	private IEnumerator doDisableObjects(float delay, List<GameObject> objects) {
		yield return new WaitForSeconds (delay);
		for( int i = 0; i < objects.Count; i++){
			objects[i].SetActive(false);
		}
	}
	
	public void DisableObject(float delay, GameObject thisObject) {
		StartCoroutine( doDisableObject(delay, thisObject) );
	}
	
	private IEnumerator doDisableObject(float delay, GameObject thisObject) {
		yield return new WaitForSeconds (delay);
		thisObject.SetActive(false);
	}
	
	/// <summary>
	/// Only sends the logout request with no payload; local state is reset in LogOutShowWelcome,
	/// not here.
	/// </summary>
	public void LogOut(){
		DBData.Get.DataRequest("logout", null);
 	}
	
	/// <summary>
	/// Deleting all PlayerPrefs also clears the milestone and daily flags this class reads. Labels
	/// and the profile picture are reset, game and invite items destroyed, the no-ad layout
	/// restored, and the intro popup shown 2 s later.
	/// </summary>
	public IEnumerator LogOutShowWelcome(){
		yield return new WaitForSeconds (0);
		AdsCtrl.Get.HideBanner();
		AI.Get.Delete();
		// Achievements may be null for a player who never loaded them, hence the check.
		if(DBData.Get.playerAchievements != null) DBData.Get.playerAchievements.Clear();
		DBData.Get.player = new Player();
		PlayerPrefs.DeleteAll();
		MenuScreenCtrl.Get.displayName.text = "USERNAME";
		MenuScreenCtrl.Get.dayPoints.text = "---";
		MenuScreenCtrl.Get.weekPoints.text = "---";
		MenuScreenCtrl.Get.monthPoints.text = "---";
		MenuScreenCtrl.Get.yearPoints.text = "---";
		PictureCtrl.Get.profileImageObj.SetActive(false);
		PictureCtrl.Get.profileImage.texture = null;
		MenuScreenCtrl.Get.allGames.Clear();
		MenuScreenCtrl.Get.invitesList.Clear();
		foreach( var gameItem in MenuScreenCtrl.Get.allGameObjects) {
			Destroy(gameItem);
		}
		MenuScreenCtrl.Get.allGameObjects.Clear();
		foreach( var inviteItem in MenuScreenCtrl.Get.allInvites) {
			Destroy(inviteItem);
		}
		MenuScreenCtrl.Get.allInvites.Clear();
		SetUIOffset(false);
		
		StartCoroutine(ShowIntroPop(0.0f));
	}
	
	/// <summary>
	/// Needs at least two menuObjects on the start menu. They are hidden and the fader set fully
	/// opaque before WelcomeCtrl.StartWelcome is called; the wait afterwards only delays the
	/// coroutine's end.
	/// </summary>
	public IEnumerator StartWelcome(float delay){
		WelcomeCtrl.Get.mainStart.GetComponent<CtrlMenuAnimation>().menuObjects[0].SetActive(false); 
		WelcomeCtrl.Get.mainStart.GetComponent<CtrlMenuAnimation>().menuObjects[1].SetActive(false);
		WelcomeCtrl.Get.fader.SetActive(true);
		WelcomeCtrl.Get.fader.GetComponent<CanvasGroup>().alpha = 1f;
		WelcomeCtrl.Get.StartWelcome(delay, false);
		yield return new WaitForSeconds (delay);	
		
	}
	
	/// <summary>
	/// Headline and content are fixed English text; only the button label comes from LangCtrl.
	/// </summary>
	public void BetaPop(){
		PopUp textpop = new PopUp();
		textpop.id = "betapop";
		textpop.type = "action";
		textpop.headline = "BETA VERSION";
		textpop.content = "THIS IS NOT AVAILABLE IN BETA VERSION";
		textpop.buttons = new string[]{LangCtrl.TEXT["ok"].ToUpper()};
		PopupCtrl.Get.OpenPop(textpop);
	}
	
	void OnApplicationPause(bool pauseStatus) {
        // Check the pauseStatus to see if we are in the foreground
        // or background
        if (!pauseStatus) {
			// Refetches games when the app returns to the foreground (pauseStatus false), but only
			// once gotInitGames is set.
			if( gotInitGames ){
				DBData.Get.dataManager.GetGames(true);
			}
        }
    }
	
}
