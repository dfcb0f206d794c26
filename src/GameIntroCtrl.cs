/*
 * Runs the first-play game tutorial as a chain of slide GameObjects stepped by whatSlide.
 * StartSlides shows slide 0 with staggered button animations and records that the intro was
 * started, both locally and through a profile update. Each later SlideCtrl(false) call fades out
 * the current slide and fades in the next. Some steps also drive the live game: step 4 builds a
 * scripted demo match for APICtrl.TryGame, step 5 prepares the inventory, and steps 8 and 9
 * release the inventory to the player. Skip and EndIntro leave from any step, routing by how far
 * the tutorial got and whether a user is signed in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameIntroCtrl : MonoBehaviour{

	/// <summary>
	/// Static handle assigned in Awake; the last instance to wake is the one it points to.
	/// </summary>
	public static GameIntroCtrl Get;
	/// <summary>
	/// invLocked starts true and is cleared only when the tutorial reaches step 8; isActive is set
	/// by StartSlides and cleared by Skip.
	/// </summary>
	public bool isActive, invLocked = true;
	public List<GameObject> slides = new List<GameObject>();
	public GameObject buttonHolder, btn1, btn2, currTile, btnHolder;
	public Text btn1Txt, btn2Txt;
	public Animator anim;
	public bool guideArrowsDone;
	/// <summary>
	/// Index of the slide currently shown, and also the step counter that SlideCtrl compares
	/// against the fixed values 4, 5, 8, 9 and 10 to trigger game actions.
	/// </summary>
	public int whatSlide;

	void Awake(){
		Get = this;
	}

	void OnEnable () {
	
	}

	/// <summary>
	/// Shows slide 0 and flags the intro as seen in three places: PlayerPrefs "introduction" set to
	/// 1, the player record in DBData, and an "updateProfile" request whose action is "gameIntro".
	/// </summary>
	public void StartSlides(){
		SlideCtrl(true);
		isActive = true;
		btnHolder.SetActive(true);
		btn1Txt.text = LangCtrl.TEXT["skip"].ToUpper();
		btn2Txt.text = LangCtrl.TEXT["next"].ToUpper();
		btnHolder.GetComponent<CanvasGroup>().alpha = 1;
		whatSlide = 0;
		DBData.Get.player.gameIntro = true;
		profileUpdate pro = new profileUpdate();
		PlayerPrefs.SetInt("introduction",1);
		pro.action = "gameIntro";
		string json = JsonUtility.ToJson(pro);
		DBData.Get.DataRequest("updateProfile",json);
	}

	public void SlideCtrl(bool startup){

		// The analytics event and the button lockout run on every call, before the range check, so
		// they still happen when no slide change follows.
		Dictionary<string, string> eventValues = new Dictionary<string, string>();
		eventValues.Add("IsTrue", "true");
		AFCtrl.MultiEvent("af_next_tutorial", eventValues);
		
		Init.Log("I am trying to open slide",false);
		// Only the Button components are disabled, so the buttons stay visible but ignore taps;
		// ActivateBtns turns them back on 2 seconds later.
		btn1.GetComponent<Button>().enabled = false;
		btn2.GetComponent<Button>().enabled = false;
		StartCoroutine(ActivateBtns());

		// Advancing stops at the last index. For example, with 8 slides a call at whatSlide 6
		// shows slide 7, and every later call changes nothing here.
		if(whatSlide < slides.Count-1){
			if(startup){
				// A slide is made active at alpha 0 before it is tweened to 1, so it fades in
				// instead of appearing at once; every slide shown below follows the same pattern.
				slides[0].GetComponent<CanvasGroup>().alpha = 0;
				slides[0].SetActive(true);
				LeanTween.alphaCanvas(slides[0].GetComponent<CanvasGroup>(),1f,1f).setDelay(1f);
				
				// The buttons are re-shown in a staggered order: slide 0 fades in at 1s, the
				// second button bounces in from zero scale at 2s, and the first button fades in at
				// 3s.
				btn1.SetActive(false);
				btn2.SetActive(false);
				
				btn1.GetComponent<CanvasGroup>().alpha = 0;
				btn1.SetActive(true);
				LeanTween.alphaCanvas(btn1.GetComponent<CanvasGroup>(),1f,1f).setDelay(3f);
				
				btn2.GetComponent<RectTransform>().localScale = new Vector3(0,0,0);
				LeanTween.scale(btn2,new Vector3(1,1,1),0.3f).setDelay(2f).setEase(LeanTweenType.easeOutBounce);
				btn2.SetActive(true);
				
			}
			else{
				// Step 10 changes no slide. It hides the current tile's value text and shows its
				// countdown, plays the Animator "CountDown" state on layer 0 starting from 40% of
				// its length, and sets that tile as the picked field's child tile.
				if(whatSlide == 10){
					// player dragging to allowed field
					currTile.GetComponent<CtrlTile>().thisValue.enabled = false;
					currTile.GetComponent<CtrlTile>().countDown.SetActive(true);
					anim.Play("CountDown",0,0.4f);
					GameCtrl2.Get.pickedField.GetComponent<CtrlField>().childTile = currTile;
					whatSlide++;
				}
				else{
					// The outgoing slide fades over 1 second, and DeActivateSlide disables it at
					// 1.1 seconds, once that fade has ended.
					LeanTween.alphaCanvas(slides[whatSlide].GetComponent<CanvasGroup>(),0f,1f);
					StartCoroutine(DeActivateSlide(slides[whatSlide]));
					
					whatSlide++;
					
					// Reaching step 4 starts the demo match: the new slide waits 3 seconds, the
					// welcome fader fades out and is disabled, and CreateDemoGame builds the game
					// after its own 1-second wait.
					if(whatSlide == 4){
						slides[whatSlide].GetComponent<CanvasGroup>().alpha = 0;
						slides[whatSlide].SetActive(true);
						LeanTween.alphaCanvas(slides[whatSlide].GetComponent<CanvasGroup>(),1f,1f).setDelay(3f);
						LeanTween.alphaCanvas(WelcomeCtrl.Get.fader.GetComponent<CanvasGroup>(),0,1f);
						StartCoroutine(DeActivateSlide(WelcomeCtrl.Get.fader));
						StartCoroutine(CreateDemoGame());
					}
					else if(whatSlide == 5){
						slides[whatSlide].GetComponent<CanvasGroup>().alpha = 0;
						slides[whatSlide].SetActive(true);
						LeanTween.alphaCanvas(slides[whatSlide].GetComponent<CanvasGroup>(),1f,1f).setDelay(3f);
						GameCtrl2.Get.PrepareInventory();
					}
					else{
						slides[whatSlide].GetComponent<CanvasGroup>().alpha = 0;
						slides[whatSlide].SetActive(true);
						LeanTween.alphaCanvas(slides[whatSlide].GetComponent<CanvasGroup>(),1f,1f).setDelay(1f);
					}
				}
			}
			
			// These checks read the already incremented index, so they act on the call that shows
			// slide 8 or slide 9.
			if(whatSlide == 8){
				invLocked = false;
			}
			
			// At step 9 every inventory tile becomes draggable and its guide arrow fades and is
			// disabled. The turn then passes to "pl", and the second button shrinks to zero scale.
			if(whatSlide == 9){
				for(int i=0; i<GameCtrl2.Get.invTiles.Count; i++){
					GameCtrl2.Get.inventoryReleased = true;
					GameCtrl2.Get.invTiles[i].GetComponent<DragHandler>().disableDrag = false;
					LeanTween.alphaCanvas(GameCtrl2.Get.invTiles[i].GetComponent<CtrlTile>().arrow.GetComponent<CanvasGroup>(),0f,1f);
					StartCoroutine(DeActivateSlide(GameCtrl2.Get.invTiles[i].GetComponent<CtrlTile>().arrow));
				}
				GameCtrl2.Get.thisGame.whosTurn = "pl";
				LeanTween.scale(btn2,new Vector3(0,0,0),0.3f).setDelay(1f).setEase(LeanTweenType.easeInBounce);
			}
		}
	}

	/// <summary>
	/// Uses WaitForSeconds, which counts scaled time. Each SlideCtrl call starts its own instance
	/// of this wait.
	/// </summary>
	public IEnumerator ActivateBtns() {

		yield return new WaitForSeconds(2f);
		
		btn1.GetComponent<Button>().enabled = true;
		btn2.GetComponent<Button>().enabled = true;
		
	}

	/// <summary>
	/// Callers pair this with a 1-second alpha tween, so the object is deactivated only after it
	/// has faded out.
	/// </summary>
	public IEnumerator DeActivateSlide(GameObject slide) {

		yield return new WaitForSeconds(1.1f);
		slide.SetActive(false);
		
	}

	/// <summary>
	/// Builds a fixed match against the AI and passes it to APICtrl.TryGame. In each data string,
	/// entries are split on '^' and fields on '-': field 0 is the id, field 1 the color and field 2
	/// the number. Board entries also carry an owner in field 3, plus a fifth field that is never
	/// read.
	/// </summary>
	private IEnumerator CreateDemoGame() {

		yield return new WaitForSeconds(1f);
		string bagData,specialData,extraData,playerData,aiData,boardData;
		bagData = "1-r-1^2-r-2^4-r-4^5-r-5^6-r-6^7-r-7^8-r-8^9-r-9" +
			"^10-r-10^11-r-11^12-r-12^13-y-1^14-y-2^15-y-3" +
			"^16-y-4^17-y-5^18-y-6^20-y-8^21-y-9^22-y-10" +
			"^24-y-12^25-b-1^26-b-2^27-b-3^28-b-4^29-b-5" +
			"^30-b-6^31-b-7^32-b-8^34-b-10^36-b-12^37-g-1^38-g-2" +
			"^39-g-3^40-g-4^42-g-6^46-g-10^48-g-12";
		specialData = "50-j-J^52-t-T";
		extraData = string.Empty;
		boardData = "55-y-4-0-0^43-g-10-0-0^53-y-3-0-0^28-g-2-0-0^48-g-12-0-0^29-g-3-0-0^74-b-1-0-0^40-g-8-0-0^67-y-10-0-0^81-b-5-0-0^87-b-8-0-0^9-r-5-0-0^" +
			"7-r-4-0-0^6-r-3-0-0^95-b-12-0-0^82-b-5-0-0^46-g-11-0-0^79-b-4-0-0^2-r-1-0-0^92-b-10-0-0^32-g-4-0-0^64-y-8-0-0^99-q-13-0-0^93-b-11-0-0^68-y-10-0-0^62-y-7-0-0^37-g-7-0-0^3-r-2-0-0^78-b-3-0-0^75-b-2-0-0^47-g-12-0-0^59-y-6-0-0^" +
			"51-y-2-0-0^80-b-4-0-0^50-y-1-0-0^20-r-10-0-0^39-g-8-0-0^94-b-11-0-0^56-y-4-0-0^27-g-2-0-0^52-y-2-0-0^11-r-6-0-0^63-y-8-0-0^71-y-12-0-0^83-b-6-0-0^38-g-7-0-0^96-b-12-0-0^45-g-11-0-0^8-r-4-0-0^22-r-11-0-0^21-r-11-0-0^" +
			"26-g-1-0-0^35-g-6-0-0^34-g-5-0-0^57-y-5-0-0^13-r-7-0-0^58-y-5-0-0^86-b-7-0-0^77-b-3-0-0^33-g-5-0-0^1-r-1-0-0^100-q-13-0-0^15-r-8-0-0^70-y-11-0-0^19-r-10-0-0^60-y-6-0-0^30-g-3-0-0^65-y-9-0-0^44-g-10-0-0^42-g-9-0-0^88-b-8-0-0" +
			"^31-g-4-0-0^5-r-3-0-0^25-g-1-0-0^61-y-7-0-0^18-r-9-0-0^23-r-12-0-0^89-b-9-0-0^98-q-13-0-0^84-b-6-0-0^66-y-9-0-0^24-r-12-0-0^14-r-7-0-0^10-r-5-0-0^76-b-2-0-0^72-y-12-0-0^4-r-2-0-0^73-b-1-0-0^85-b-7-0-0^12-r-6-0-0^16-r-8-0-0^41-g-9-0-0^36-g-6-0-0" +
			"^97-q-13-0-0^49-y-1-0-0^54-y-3-0-0^90-b-9-0-0^69-y-11-0-0^91-b-10-0-0^17-r-9-0-0";
		playerData = "35-b-11^44-g-8^3-r-3^23-y-11^43-g-7";
		aiData = "47-g-11^41-g-5^19-y-7^45-g-9^33-b-9";
		
		
		// Every list is created empty before the parsing loops add to it. The scalar fields get
		// fixed starting values: isDemo is set and the AI moves first.
		Game tempGame = new Game();
		tempGame.boardFields = new List<BoardField>();
		tempGame.bagTiles = new List<Tile>();
		tempGame.aiTiles = new List<Tile>();
		tempGame.playerTiles = new List<Tile>();
		tempGame.usedTiles = new List<Tile>();
		tempGame.tempBoardFields = new List<BoardField>();
		tempGame.abandonTiles = new List<Tile>();
		tempGame.combiTiles = new List<int>();
		tempGame.AIlevel = 1;
		tempGame.isAI = true;
		tempGame.isDemo = true;
		tempGame.runningPoints = 100;
		tempGame.oppId = "ai";
		tempGame.oppName = "Quency";
		tempGame.whosTurn = "ai";
		tempGame.status = "open";
		tempGame.newTilePlacement = 999;
		tempGame.usedInvPlacement = 0;
		tempGame.playerCombi = 0;
		tempGame.oppCombi = 0;
		tempGame.lockedPoints = 0;
		tempGame.switchPlacement = 0;
		tempGame.switchID = 0;
		tempGame.winner = string.Empty;
		tempGame.firstCombiOwner = string.Empty;
		tempGame.hasDouble = string.Empty;
		tempGame.cleanSheet = string.Empty;
		tempGame.comeBack = string.Empty;

		string[] bagEntries = bagData.Split('^');
		List<string> tiles = new List<string>(bagEntries);
		// Tile numbers are stored as the raw string, while ids go through int.Parse, which throws
		// FormatException on text that is not a number.
		for(int i=0; i<tiles.Count; i++){
			string[] parts = tiles[i].Split('-');
			Tile tile = new Tile();
			tile.color = parts[1];
			tile.number = parts[2];
			tile.id = int.Parse(parts[0]);
			tempGame.bagTiles.Add(tile);
		}
		
		string[] playerEntries = playerData.Split('^');

		tiles = new List<string>(playerEntries);
		for(int i=0; i<tiles.Count; i++){
			string[] parts = tiles[i].Split('-');
			Tile tile = new Tile();
			tile.color = parts[1];
			tile.number = parts[2];
			tile.id = int.Parse(parts[0]);
			tempGame.playerTiles.Add(tile);
		}
		
		tiles.Clear();
		string[] aiEntries = aiData.Split('^');

		tiles = new List<string>(aiEntries);
		for(int i=0; i<tiles.Count; i++){
			string[] parts = tiles[i].Split('-');
			Tile tile = new Tile();
			tile.color = parts[1];
			tile.number = parts[2];
			tile.id = int.Parse(parts[0]);
			tempGame.aiTiles.Add(tile);
		}

		string[] boardEntries = boardData.Split('^');
		tiles = new List<string>(boardEntries);
		// Board fields parse their number as an int and start with locked and combi both false.
		// Each field is added to both boardFields and tempBoardFields.
		for(int i=0; i<tiles.Count; i++){
			string[] parts = tiles[i].Split('-');
			BoardField boardField = new BoardField();
			boardField.id = int.Parse(parts[0]);
			boardField.color = parts[1];
			boardField.number = int.Parse(parts[2]);
			boardField.owner = parts[3];
			boardField.locked = false;
			boardField.combi = false;
			
			tempGame.boardFields.Add(boardField);
			tempGame.tempBoardFields.Add(boardField);
		}
		
		APICtrl.Get.TryGame(tempGame);
	}

	/// <summary>
	/// Before step 4, CreateDemoGame has not been started. In that case a signed-in player
	/// (non-empty userId) goes to the main screen and anyone else goes back to the welcome flow.
	/// From step 4 on, the demo game is closed instead. Ads are activated only for a signed-in
	/// player, and EndIntro runs in every case.
	/// </summary>
	public void Skip(){
		Dictionary<string, string> eventValues = new Dictionary<string, string>();
		eventValues.Add("IsTrue", "true");
		AFCtrl.MultiEvent("af_skip_tutorial", eventValues);
		
		isActive = false;
		if(whatSlide < 4){
			if(DBData.Get.player.userId != string.Empty){
				WelcomeCtrl.Get.fader.SetActive(false);
				WelcomeCtrl.Get.splashFader.SetActive(false);
				WelcomeCtrl.Get.splashCanvas.SetActive(false);
				APICtrl.Get.gameFader.SetActive(false);
				APICtrl.Get.menuFader.SetActive(true);
				StartCoroutine(ResetFader());
				APICtrl.Get.AnimateOpenMainScreen(1.7f,true);
				// If the list-menu intro has not been seen yet, it starts here; otherwise the
				// games panel opens after 2.3 seconds.
				if(!DBData.Get.player.listMenuIntro){
					ListMenuIntroCtrl.Get.StartListmenuIntro();
				}
				else{
					APICtrl.Get.AnimateOpenMainScreenGames(2.3f); 
				}
				
			}
			else{
				StartCoroutine(OpenWelcomeScreen());
				// StartWelcome is not started directly but queued on
				// DoOnMainThread.ExecuteOnMainThread, and it runs as a coroutine of this
				// component.
				DoOnMainThread.ExecuteOnMainThread.Enqueue(() => {
					StartCoroutine(APICtrl.Get.StartWelcome(2f));
				});
			}
		}
		else{
			APICtrl.Get.CloseGame(true);
		}
		
		if(DBData.Get.player.userId != string.Empty){
			AdsCtrl.Get.AvctivateAds();
		}
		EndIntro();
	}

	/// <summary>
	/// Sets the menu fader's CanvasGroup alpha back to 1 one second after Skip has activated it.
	/// </summary>
	IEnumerator ResetFader() {
		yield return new WaitForSeconds(1f);
		APICtrl.Get.menuFader.GetComponent<CanvasGroup>().alpha = 1;
		
	}

	/// <summary>
	/// After a 3-second wait, starts a TweenCtrl alpha tween on the menu fader.
	/// </summary>
	IEnumerator OpenWelcomeScreen() {
		yield return new WaitForSeconds(3f);
		TweenCtrl.Get.AlphaTween(APICtrl.Get.menuFader,1,0.5f,0);
	}

	/// <summary>
	/// Fades the button holder, then fades and disables the slide at whatSlide; this method handles
	/// no other slide.
	/// </summary>
	public void EndIntro(){
		LeanTween.alphaCanvas(buttonHolder.GetComponent<CanvasGroup>(),0f,1f);
		LeanTween.alphaCanvas(slides[whatSlide].GetComponent<CanvasGroup>(),0f,1f);
		StartCoroutine(DeActivateSlide(slides[whatSlide]));
	}

}
