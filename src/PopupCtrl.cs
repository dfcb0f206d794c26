/*
 * Queues and shows the game's modal popups and slide panels on one shared overlay. OpenPop adds a
 * PopUp to the popUps queue, skipping duplicate ids, and popBuild shows only the head of that
 * queue while isOpen is false. popBuild picks a prefab by the PopUp's type, fills its texts and
 * calls DoOpenPop, which fades in the dim and scales the panel up. Button handlers pass the
 * pressed button's text to PopAction, which matches it against localized strings, runs the action
 * and usually calls ClosePop. ClosePop or CloseInGamePop removes the head, clears isOpen and,
 * after a one-second wait, builds the next queued popup. The slide methods also assign whatPop, so
 * a slide change alters which panel ClosePop will hide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupCtrl : MonoBehaviour {

	/// <summary>
	/// Set in Awake, and other scripts reach the controller through it; if several instances exist,
	/// the last one to run Awake is the one kept.
	/// </summary>
	public static PopupCtrl Get;

	public GameObject popupDim;

	public GameObject basicMenu;

	public GameObject badgeInfo;

	public GameObject turntakenMessage;

	public GameObject wonPop;

	public GameObject lostPop;

	public GameObject whatPop;

	public GameObject badgeWonPop;

	public GameObject friendsOptionPop;

	public GameObject usernamePop;

	public GameObject usernamePop2;

	public GameObject reminderPop;

	public GameObject supportPop;

	public GameObject newTilePop;

	public GameObject bonusPop;

	public GameObject popupCDIntro;

	public GameObject popupCDIntroEnd;

	public GameObject InGamePops;

	public GameObject gameIntro;

	public GameObject req1;

	public GameObject req2;

	public GameObject loginObj;

	public GameObject fullReg;

	public GameObject pleaseReview;

	public GameObject fbVIP;

	public GameObject fbVIPDone;

	public GameObject picturePop;

	public GameObject userTakenPop;

	/// <summary>
	/// Head of the popUps queue while it is on screen. ClosePop and CloseInGamePop read its aType
	/// and then set it to null.
	/// </summary>
	public PopUp currPop;

	/// <summary>
	/// Pending popups in arrival order, where index 0 is the one shown. An entry stays in the list
	/// while it is displayed and is removed only when it is closed.
	/// </summary>
	public List<PopUp> popUps = new List<PopUp>();

	/// <summary>
	/// Stack of slide panels. The entry below the last one is where PopSlideReverseCtrl returns, so
	/// going back needs at least two entries.
	/// </summary>
	public List<GameObject> slides = new List<GameObject>();

	bool isDimmed;
	/// <summary>
	/// True from the moment popBuild shows a popup until it is closed; while it is true, OpenPop
	/// only queues.
	/// </summary>
	public bool isOpen;
	/// <summary>
	/// When true, the friend options popup hides its second option (obj2).
	/// </summary>
	public bool isSearch;

	public string inviteName;

	/// <summary>
	/// Game chosen for deletion before the delete popup is shown. An empty challengeId means every
	/// finished game is deleted.
	/// </summary>
	public Game deleteGame;

	/// <summary>
	/// Hand slot index of the tile to swap. It is copied from the PopUp's aType when the new-tile
	/// popup is built and used by the get_new_tile action.
	/// </summary>
	public int switchPlace;

	void Awake()
	{
		Get = this;
	}

	public void RemoveSlide(float delay,GameObject slide)
	{
		// Drops a slide from the stack after a delay without deactivating it. The coroutine runs
		// on this component, so it stops if this object is deactivated first.
		StartCoroutine(DoRemoveSlide(delay,slide));
	}

	public  IEnumerator DoRemoveSlide(float delay,GameObject slide)
	{
		yield return new WaitForSeconds(delay);
		slides.Remove(slide);
	}

	// TEXT POPUPS
	public void DelayedPop(PopUp textpop, float delay)
	{
		// Queues the popup only after the delay, so it lands behind anything opened in the
		// meantime.
		StartCoroutine(showDelaydPop(textpop, delay));
	}

	IEnumerator showDelaydPop(PopUp textpop, float delay)
	{
		yield return new WaitForSeconds(delay);
		OpenPop(textpop);
	}

	public void PopSlideCtrl(GameObject whatSlide)
	{
		AudioCtrl.Get.BtnClick();
		// The current panel moves out to the left (x -480) and the new one comes in from the right
		// (480 to 0), each over 0.5 s. The old panel is disabled at 0.6 s, just after its tween
		// ends.
		LeanTween.moveX(whatPop.GetComponent<RectTransform>(), -480.0f, 0.5f).setEase(LeanTweenType.easeInOutQuad);
		APICtrl.Get.DisableObject(0.6f,whatPop);
		// whatPop is replaced here, so from now on ClosePop would hide the new slide.
		whatPop = whatSlide;
		slides.Add(whatPop);

		whatPop.GetComponent<RectTransform>().localPosition = new Vector3(480.0f, 0.0f, 0.0f);
		whatPop.SetActive(true);
		LeanTween.moveX(whatPop.GetComponent<RectTransform>(), 0.0f, 0.5f).setEase(LeanTweenType.easeInOutQuad);
	}

	public void PopSlideReverseCtrl()
	{
		AudioCtrl.Get.BtnClick();
		// Reverse of PopSlideCtrl: the current panel leaves to the right and is popped from
		// slides. The panel now on top of the stack then comes back from the left. Needs at least
		// one slide left after the removal.
		LeanTween.moveX(whatPop.GetComponent<RectTransform>(), 480.0f, 0.5f).setEase(LeanTweenType.easeInOutQuad);
		APICtrl.Get.DisableObject(0.6f,whatPop);
		slides.Remove (whatPop);
		whatPop = slides[slides.Count -1];

		whatPop.GetComponent<RectTransform>().localPosition = new Vector3(-480.0f, 0.0f, 0.0f);
		whatPop.SetActive(true);
		LeanTween.moveX(whatPop.GetComponent<RectTransform>(), 0.0f, 0.5f).setEase(LeanTweenType.easeInOutQuad);
	}

		public void OpenPop(PopUp textpop)
		{
			// Adds a popup unless one with the same id is already queued or its type is null or
			// empty, then tries to show the head. Passing null only re-runs popBuild. Example:
			// with A on screen, OpenPop(B) queues B behind A, and popBuild returns at once because
			// isOpen is true.
			bool add = true;
			if (textpop != null) {
				foreach (PopUp pup in popUps) {
					if (pup.id == textpop.id) {
						add = false;
					}
				}
				if (add) {
					if (!string.IsNullOrEmpty(textpop.type)) {
						popUps.Add (textpop);
					}
				}
			}
			popBuild ();
		}

		//OPEN TEXT POPUPS
		void popBuild()
		{
			// Only the head is shown, and only when nothing is open. Every later entry waits for a
			// close method to advance the queue.
			if (popUps.Count > 0 && isOpen == false) {
				isOpen = true;
				currPop = popUps [0];
				switch (currPop.type) {
				// Each case points whatPop at a prefab, copies the PopUp's texts into its
				// controller and calls DoOpenPop. Cases index buttons directly, so the PopUp must
				// carry as many labels as the case reads, for example four for gameIntro.
				case "newtilereplace":
					whatPop = newTilePop;
					whatPop.GetComponent<PopBadgeWonCtrl> ().title.text = currPop.headline;
					whatPop.GetComponent<PopBadgeWonCtrl> ().content.text = currPop.content;
					whatPop.GetComponent<PopBadgeWonCtrl> ().share.text = currPop.buttons [0];
					// aType carries the hand slot to replace; the get_new_tile branch of PopAction
					// reads it back from switchPlace.
					switchPlace = currPop.aType;
					DoOpenPop ();
					break;
				case "doublereminder":
					whatPop = reminderPop;
					// Both reminder types share one prefab, and the tripple flag tells its
					// controller which variant to show.
					whatPop.GetComponent<PopBonusReminder> ().tripple = false;
					DoOpenPop ();
					break;
				case "fullReg":
					whatPop = fullReg;
					DoOpenPop ();
					break;
				case "picMenu":
					whatPop = picturePop;
					DoOpenPop ();
					break;
				case "support":
					whatPop = supportPop;
					DoOpenPop ();
					break;           
				case "reviewPop":
					whatPop = pleaseReview;
					DoOpenPop ();
					break;
				case "facebookVIP":
					whatPop = fbVIP;
					DoOpenPop ();
					break;
				case "fbAchievedVIP":
					whatPop = fbVIPDone;
					whatPop.GetComponent<UsernamePopCtrl> ().title.text = currPop.headline.ToUpper();
					whatPop.GetComponent<UsernamePopCtrl> ().description.text = currPop.content.ToUpper();
					// aType picks the layout. 0 shows a single button with the positive icon, and
					// 1 adds the second button with the negative icon. 2 or more adds the second
					// button labelled with the username, shows the error and spacer objects, and
					// uses the positive icon. With aType 1 the error and spacer objects keep
					// whatever state the last showing left.
					if (currPop.aType == 0) {
						whatPop.GetComponent<UsernamePopCtrl> ().btn2Obj.SetActive (false);
						whatPop.GetComponent<UsernamePopCtrl> ().errorObject.SetActive (false);
						whatPop.GetComponent<UsernamePopCtrl> ().xtraSpaceObj.SetActive (false);
						whatPop.GetComponent<UsernamePopCtrl> ().positive.SetActive (true);
						whatPop.GetComponent<UsernamePopCtrl> ().negative.SetActive (false);
					} else if (currPop.aType > 0){
						whatPop.GetComponent<UsernamePopCtrl> ().btn2Obj.SetActive (true);
						if (currPop.aType > 1) {
							whatPop.GetComponent<UsernamePopCtrl> ().btn.text = currPop.username.ToUpper();
							whatPop.GetComponent<UsernamePopCtrl> ().errorObject.SetActive (true);
							whatPop.GetComponent<UsernamePopCtrl> ().xtraSpaceObj.SetActive (true);
						}
						if (currPop.aType == 1) {
							whatPop.GetComponent<UsernamePopCtrl> ().positive.SetActive (false);
							whatPop.GetComponent<UsernamePopCtrl> ().negative.SetActive (true);
						} else {
							whatPop.GetComponent<UsernamePopCtrl> ().positive.SetActive (true);
							whatPop.GetComponent<UsernamePopCtrl> ().negative.SetActive (false);
						}
					}
					DoOpenPop ();
					break;
				case "tripplereminder":
					whatPop = reminderPop;
					whatPop.GetComponent<PopBonusReminder> ().tripple = true;
					DoOpenPop ();
					break;
				case "inGamePop":
					whatPop = InGamePops;
					whatPop.GetComponent<PopInGameCtrl> ().headline.text = currPop.headline.ToUpper ();
					whatPop.GetComponent<PopInGameCtrl> ().content.text = currPop.content.ToUpper ();
					whatPop.GetComponent<PopInGameCtrl> ().btnTxt.text = currPop.buttons [0];
					DoOpenPop ();
					break;
				case "usernameTakenPop":
					whatPop = userTakenPop;
					// The suggested username travels in the PopUp's badgeName field.
					print ("BADGENAME: " + currPop.badgeName);
					whatPop.GetComponent<UsernamePopCtrl> ().usernameSuggets = currPop.badgeName;
					whatPop.GetComponent<UsernamePopCtrl> ().btn.text = currPop.buttons [0].ToUpper ();
					DoOpenPop ();
					break;
				case "bonusPop":
					whatPop = bonusPop;
					whatPop.GetComponent<PopBasicCtrl> ().content.text = currPop.content.ToUpper ();
					whatPop.GetComponent<PopBasicCtrl> ().btnAText2.text = currPop.buttons [0];

					DoOpenPop ();
					break;
				case "action":
					whatPop = basicMenu;
					whatPop.GetComponent<PopBasicCtrl> ().btnAObj.SetActive (false);
					whatPop.GetComponent<PopBasicCtrl> ().btnBObj.SetActive (false);
					whatPop.GetComponent<PopBasicCtrl> ().btnAObj1.SetActive (false);
					whatPop.GetComponent<PopBasicCtrl> ().btnAObj2.SetActive (false);

					// Buttons are first reset, then the layout follows the label count. Two labels
					// use the A row with two buttons, three use the B row, and any other count
					// shows one A button labelled with the first entry. Example: buttons {"OK"}
					// activates btnAObj and btnAObj1 and writes OK into btnAText2.
					if (currPop.buttons.Length == 2) {
						whatPop.GetComponent<PopBasicCtrl> ().btnAObj.SetActive (true);
						whatPop.GetComponent<PopBasicCtrl> ().btnAObj1.SetActive (true);
						whatPop.GetComponent<PopBasicCtrl> ().btnAObj2.SetActive (true);
						whatPop.GetComponent<PopBasicCtrl> ().btnAText1.text = currPop.buttons [0];
						whatPop.GetComponent<PopBasicCtrl> ().btnAText2.text = currPop.buttons [1];
					} else if (currPop.buttons.Length == 3) {
						whatPop.GetComponent<PopBasicCtrl> ().btnBObj.SetActive (true);
						whatPop.GetComponent<PopBasicCtrl> ().btnBText1.text = currPop.buttons [0];
						whatPop.GetComponent<PopBasicCtrl> ().btnBText2.text = currPop.buttons [1];
						whatPop.GetComponent<PopBasicCtrl> ().btnBText3.text = currPop.buttons [2];
					} else {
						whatPop.GetComponent<PopBasicCtrl> ().btnAObj.SetActive (true);
						whatPop.GetComponent<PopBasicCtrl> ().btnAObj1.SetActive (true);
						whatPop.GetComponent<PopBasicCtrl> ().btnAText2.text = currPop.buttons [0];
					}
					whatPop.GetComponent<PopBasicCtrl> ().title.text = currPop.headline;
					whatPop.GetComponent<PopBasicCtrl> ().content.text = currPop.content;
					// aColor 1 paints the panel and first button red; any other value uses grey.
					if (currPop.aColor == 1) {
						whatPop.GetComponent<PopBasicCtrl> ().backImage.color = ColorCtrl.Get.red;
						whatPop.GetComponent<PopBasicCtrl> ().btnAObj1.GetComponent<Image> ().color = ColorCtrl.Get.darkRed;
					} else {
						whatPop.GetComponent<PopBasicCtrl> ().backImage.color = ColorCtrl.Get.darkGrey;
						whatPop.GetComponent<PopBasicCtrl> ().btnAObj1.GetComponent<Image> ().color = ColorCtrl.Get.grey;
					}
					DoOpenPop ();
					break;
				case "gameIntro":
					whatPop = gameIntro;
					whatPop.GetComponent<PopBasicCtrl> ().btnBText1.text = currPop.buttons [0];
					whatPop.GetComponent<PopBasicCtrl> ().btnBText2.text = currPop.buttons [1];
					whatPop.GetComponent<PopBasicCtrl> ().btnBText3.text = currPop.buttons [2];
					whatPop.GetComponent<PopBasicCtrl> ().btnBText4.text = currPop.buttons [3];
					whatPop.GetComponent<PopBasicCtrl> ().title.text = currPop.headline;
					whatPop.GetComponent<PopBasicCtrl> ().content.text = currPop.content;
					DoOpenPop ();
					break;
				case "friendoption":
					whatPop = friendsOptionPop;
					whatPop.GetComponent<PopFriendOptions> ().btn1.text = currPop.buttons [0];
					whatPop.GetComponent<PopFriendOptions> ().btn2.text = currPop.buttons [1];
					whatPop.GetComponent<PopFriendOptions> ().btn3.text = currPop.buttons [2];
					// isSearch is set by the caller beforehand; with it set, the option set is
					// shown without obj2.
					if (isSearch) {
						whatPop.GetComponent<PopFriendOptions> ().obj2.SetActive (false);
					} else {
						whatPop.GetComponent<PopFriendOptions> ().obj2.SetActive (true);
					}
					DoOpenPop ();
					break;
				case "createusername":
					whatPop = usernamePop;
					whatPop.GetComponent<UsernamePopCtrl> ().title.text = currPop.headline;
					whatPop.GetComponent<UsernamePopCtrl> ().description.text = currPop.content;
					whatPop.GetComponent<UsernamePopCtrl> ().newName.text = currPop.badgeName;
					whatPop.GetComponent<UsernamePopCtrl> ().btn.text = currPop.buttons [0];
					DoOpenPop ();
					break;
				
				//SPECIAL POPS
				case "badgeInfo":
					whatPop = badgeInfo;
					DoOpenPop ();
					break;
				case "badgeWon":
					whatPop = badgeWonPop;
					whatPop.GetComponent<PopBadgeWonCtrl> ().title.text = currPop.headline.ToUpper ();
					// The PopUp's badgeName goes to the controller's whatBadge, and its content
					// goes to the controller's badgeName.
					whatPop.GetComponent<PopBadgeWonCtrl> ().whatBadge = currPop.badgeName;
					whatPop.GetComponent<PopBadgeWonCtrl> ().share.text = currPop.buttons [0].ToUpper ();
					whatPop.GetComponent<PopBadgeWonCtrl> ().badgeName = currPop.content;
					DoOpenPop ();
					break;
				case "cdintro":
					whatPop = popupCDIntro;
					whatPop.GetComponent<PopBadgeWonCtrl> ().share.text = currPop.buttons [0].ToUpper ();
					whatPop.GetComponent<PopBadgeWonCtrl> ().content.text = currPop.content;
					DoOpenPop ();
					break;
				case "cdintroend":
					whatPop = popupCDIntroEnd;
					whatPop.GetComponent<PopBadgeWonCtrl> ().share.text = currPop.buttons [0].ToUpper ();
					whatPop.GetComponent<PopBadgeWonCtrl> ().content.text = currPop.content;
					whatPop.GetComponent<PopBadgeWonCtrl> ().title.text = currPop.headline;
					DoOpenPop ();
					break;
				case "turnMessage":
					AudioCtrl.Get.YourTurn ();
					whatPop = turntakenMessage;
					whatPop.GetComponent<PopBadgeInfoCtrl> ().title.text = currPop.headline;
					whatPop.GetComponent<PopBadgeInfoCtrl> ().content.text = currPop.content;
					// The opponent's picture is shown only if PictureCtrl already holds a texture
					// for the current game's oppId; otherwise the image holder is hidden.
					if (PictureCtrl.Get.playerImages.ContainsKey (GameCtrl2.Get.thisGame.oppId)) {
						whatPop.GetComponent<PopBadgeInfoCtrl> ().profileImage.texture = PictureCtrl.Get.playerImages [GameCtrl2.Get.thisGame.oppId];
						whatPop.GetComponent<PopBadgeInfoCtrl> ().profileImageHolder.SetActive (true);
					} else {
						whatPop.GetComponent<PopBadgeInfoCtrl> ().profileImageHolder.SetActive (false);
					}
					DoOpenPop ();
					break;
				case "wonPop":
					AudioCtrl.Get.PopGameWon ();
					whatPop = wonPop;
					whatPop.GetComponent<PopBadgeInfoCtrl> ().title.text = currPop.headline;
					// Bonus rows use fixed values. Rows whose condition fails are not written, so
					// they keep the text already in the prefab or left from an earlier win.
					// Example: an AI game where the player made the first combi and the opponent
					// none fills combi 20, clean sheet 25 and first combi 15, and leaves comeback
					// untouched.
					whatPop.GetComponent<PopBadgeInfoCtrl> ().combi.text = "20";
					if (GameCtrl2.Get.thisGame.oppCombi == 0) {
						whatPop.GetComponent<PopBadgeInfoCtrl> ().cleanSheet.text = "25";
					}
					// In AI games firstCombiOwner holds "pl" for the player. In online games it
					// holds a user id, so the comparison uses the logged-in player's userId.
					if (GameCtrl2.Get.thisGame.isAI == true) {
						if (GameCtrl2.Get.thisGame.firstCombiOwner != "pl") {
							whatPop.GetComponent<PopBadgeInfoCtrl> ().comeBack.text = "25";
						} else {
							whatPop.GetComponent<PopBadgeInfoCtrl> ().firstCombi.text = "15";
						}
					} else {
						if (GameCtrl2.Get.thisGame.firstCombiOwner != DBData.Get.player.userId) {
							whatPop.GetComponent<PopBadgeInfoCtrl> ().comeBack.text = "25";
						} else {
							whatPop.GetComponent<PopBadgeInfoCtrl> ().firstCombi.text = "15";
						}
					}
					// Any non-empty hasDouble adds the 50-point double row.
					if (GameCtrl2.Get.thisGame.hasDouble != string.Empty) {
						whatPop.GetComponent<PopBadgeInfoCtrl> ().doublePoints.text = "50";
					}
					whatPop.GetComponent<PopBadgeInfoCtrl> ().gamePoints.text = GameCtrl2.Get.thisGame.runningPoints.ToString ();
					whatPop.GetComponent<PopBadgeInfoCtrl> ().content.text = currPop.content;
					// Also rewrites the game screen's info title, replacing the §_USERNAME_§ token
					// with the opponent's name.
					GameCtrl2.Get.infoTitle.text = LangCtrl.TEXT ["you_won_game"].Replace ("§_USERNAME_§", GameCtrl2.Get.thisGame.oppName).ToUpper ();

					whatPop.GetComponent<PopBadgeInfoCtrl> ().combiTxt.text = LangCtrl.TEXT ["combi"].ToUpper ();
					whatPop.GetComponent<PopBadgeInfoCtrl> ().firstcombiTxt.text = LangCtrl.TEXT ["first_combi"].ToUpper ();
					whatPop.GetComponent<PopBadgeInfoCtrl> ().cleansheetTxt.text = LangCtrl.TEXT ["cleansheet"].ToUpper ();
					whatPop.GetComponent<PopBadgeInfoCtrl> ().comebackTxt.text = LangCtrl.TEXT ["comeback"].ToUpper ();
					whatPop.GetComponent<PopBadgeInfoCtrl> ().doubleTxt.text = LangCtrl.TEXT ["double"].ToUpper ();
					whatPop.GetComponent<PopBadgeInfoCtrl> ().gamepointsTxt.text = LangCtrl.TEXT ["gamepoints"].ToUpper ();

					whatPop.GetComponent<PopBadgeInfoCtrl> ().rematchBtn.text = LangCtrl.TEXT ["rematch"].ToUpper ();
					whatPop.GetComponent<PopBadgeInfoCtrl> ().shareBtn.text = LangCtrl.TEXT ["share_victory"].ToUpper ();
					DoOpenPop ();
					break;
				case "lostPop":
					AudioCtrl.Get.PopGameLost ();
					whatPop = lostPop;
					whatPop.GetComponent<PopBadgeInfoCtrl> ().title.text = currPop.headline;
					whatPop.GetComponent<PopBadgeInfoCtrl> ().content.text = currPop.content;
					// Either id form counts as the player owning the first combi, so this one test
					// serves AI and online games.
					if (GameCtrl2.Get.thisGame.firstCombiOwner == DBData.Get.player.userId || GameCtrl2.Get.thisGame.firstCombiOwner == "pl") {
						whatPop.GetComponent<PopBadgeInfoCtrl> ().firstCombi.text = "15";
					}
					if (GameCtrl2.Get.thisGame.playerCombi > 0) {
						whatPop.GetComponent<PopBadgeInfoCtrl> ().combi.text = "10";
					}
					GameCtrl2.Get.infoTitle.text  = LangCtrl.TEXT["you_lost_game"].Replace("§_USERNAME_§",GameCtrl2.Get.thisGame.oppName).ToUpper();

					whatPop.GetComponent<PopBadgeInfoCtrl> ().combiTxt.text = LangCtrl.TEXT ["combi"].ToUpper ();
					whatPop.GetComponent<PopBadgeInfoCtrl> ().firstcombiTxt.text = LangCtrl.TEXT ["first_combi"].ToUpper ();

					whatPop.GetComponent<PopBadgeInfoCtrl> ().rematchBtn.text = LangCtrl.TEXT ["rematch"].ToUpper ();

					DoOpenPop ();
					break;
				}
			}
		}

		public void DoOpenPop()
		{
			// Shows whatPop: the dim fades in from alpha 0 when not already dimmed, and the panel
			// scales from zero to full size with a bounce after a 0.3 s delay. whatPop must be set
			// before the call.
			if (!isDimmed) {
				// Alpha is zeroed before activation so the dim does not flash at full opacity
				// before its tween starts.
				popupDim.GetComponent<CanvasGroup> ().alpha = 0;
				TweenCtrl.Get.AlphaTween (popupDim, 0.75f, 0.3f, 0);
				popupDim.SetActive (true);
			}
			whatPop.GetComponent<RectTransform> ().localScale = new Vector3 (0, 0, 0);
			LeanTween.scale (whatPop, new Vector3 (1.0f, 1.0f, 1.0f), 0.3f).setDelay (0.3f).setEase (LeanTweenType.easeOutBounce);

			// Activated after its scale is set to zero, so the panel's first rendered frame is
			// already collapsed.
			whatPop.SetActive (true);
		}

		public void PopAction(string whatAction)
		{
			
			// Dispatches a button press by comparing its label with localized strings. Some keys
			// are compared upper-cased and others as stored, so a button's text must match that
			// exact form. A label that matches nothing falls to the last branch, which only closes
			// the popup.
			if (whatAction == LangCtrl.TEXT ["challenge_friend"]) {
				// A friend row's pop carries the friendship id (remove_friend needs it); the
				// challenge goes to that friend's player id. A search row's pop carries the player id.
				string oppId = currPop.friendObjectId;
				foreach (Friend fri in FriendsCtrl.Get.friendsList) {
					if (fri.friendsId == currPop.friendObjectId) {
						oppId = fri.friendId;
					}
				}
				DBData.Get.DataRequest ("challengeFriend", oppId);
				ClosePop ();
			} else if (whatAction == LangCtrl.TEXT ["remove_friend"]) {
				// Fresh placeholders: if no friend or row matches, List.Remove finds nothing and
				// both lists stay unchanged.
				Friend removeFriend = new Friend ();
				GameObject removeObject = new GameObject ();
				foreach (Friend fri in FriendsCtrl.Get.friendsList) {
					if (fri.friendsId == currPop.friendObjectId) {
						removeFriend = fri;
					}
				}
				foreach (GameObject go in MenuCtrl.Get.currMenu.GetComponent<CtrlMenuAnimation> ().menuObjects) {
					if (go.name == currPop.friendObjectId) {
						// On a match, the object held so far is destroyed before the row takes its
						// place; on the first match that object is the placeholder created above.
						Destroy (removeObject);
						removeObject = go;
					}
				}
				FriendsCtrl.Get.friendsList.Remove (removeFriend);
				MenuCtrl.Get.currMenu.GetComponent<CtrlMenuAnimation> ().menuObjects.Remove (removeObject);
				Destroy (removeObject);
				// The request carries the friendship id with activate set to 0, after the friend
				// and its row are already gone locally.
				string friendsOptions = JsonUtility.ToJson (new FriendOptions () {
					friendsId = currPop.friendObjectId,
					activate = 0
				});
				DBData.Get.DataRequest ("friendOptions", friendsOptions);
				ClosePop ();
			} else if (whatAction == LangCtrl.TEXT ["turn_vip"]) {
				MenuCtrl.Get.OpenMenu (MenuCtrl.Get.shopMenu);
				ClosePop ();
			} else if (whatAction == LangCtrl.TEXT ["get_new_tile"].ToUpper()) {
				// Random.Range with ints excludes the upper bound, so rand is a valid index into a
				// non-empty bag. Example: 12 tiles in the bag give an index from 0 to 11.
				int rand = Random.Range(0,GameCtrl2.Get.thisGame.bagTiles.Count);
				Tile newTile = GameCtrl2.Get.thisGame.bagTiles[rand];
				// The old tile goes to abandonTiles, and the drawn tile leaves the bag and takes
				// slot switchPlace, so the total number of tiles is unchanged.
				GameCtrl2.Get.thisGame.abandonTiles.Add(GameCtrl2.Get.thisGame.playerTiles[switchPlace]);
				GameCtrl2.Get.thisGame.bagTiles.Remove(newTile);
				GameCtrl2.Get.thisGame.playerTiles[switchPlace] = newTile;
				// The cached copy in the menu's game list is replaced with the current game, so
				// the menu shows the swapped hand without a reload.
				for(int i = 0; i < MenuScreenCtrl.Get.allGames.Count; i++){
					if(MenuScreenCtrl.Get.allGames[i].challengeId == GameCtrl2.Get.thisGame.challengeId){
						MenuScreenCtrl.Get.allGames[i] = GameCtrl2.Get.thisGame;
					}
				}
				GameCtrl2.Get.GenerateTile(switchPlace,newTile,false,0f,true);
				// Sends only the three tile lists and the challenge id, after the local state has
				// been changed.
				string jsonString = JsonUtility.ToJson (new GameUpdate(){abandonTiles = GameCtrl2.Get.thisGame.abandonTiles, playerTiles = GameCtrl2.Get.thisGame.playerTiles, bagTiles = GameCtrl2.Get.thisGame.bagTiles, challengeId = GameCtrl2.Get.thisGame.challengeId});				
				DBData.Get.DataRequest ("updateGame", jsonString);
				ClosePop ();
			} else if (whatAction == LangCtrl.TEXT ["continue"].ToUpper()) {
				GameIntroCtrl.Get.SlideCtrl (false);
				ClosePop ();
            } else if (whatAction == LangCtrl.TEXT["start_playing"].ToUpper())
            {
                APICtrl.Get.CloseGame(true);
                GameIntroCtrl.Get.EndIntro();
                ClosePop();
			} else if (whatAction == LangCtrl.TEXT ["this_game"]) {
				Init.Log("DELETE THIS GAME: " + deleteGame.challengeId, true);
				// An empty challengeId makes this branch delete all finished games instead of one.
				if (deleteGame.challengeId == string.Empty) {
					DeleteAllGames ();
				} else {
					ParamDeleteGame pdg = new ParamDeleteGame ();
					// A game whose deletedBy is already set is reported as COMPLETE; any other as
					// RUNNING.
					string status = "RUNNING";
					if (deleteGame.deletedBy != string.Empty) {
						status = "COMPLETE";
					}
					pdg.challengeId = deleteGame.challengeId;
					pdg.deletedBy = DBData.Get.player.userId;
					pdg.gameStatus = status;
					pdg.allGames = false;
					string jsonString = JsonUtility.ToJson(pdg);
					//Remove games from lists so the ui updates faster
					List<Game> removeGames = new List<Game>();
					foreach (Game game in MenuScreenCtrl.Get.allGames) {
						if (game.challengeId == deleteGame.challengeId) {
							// Only games in a finished status are dropped from the local list; a
							// running game stays listed.
							if (game.status == "closed" || game.status == "retiredWon" || game.status == "retiredLost") {
								removeGames.Add (game);
							}
						}
					}
					// Removal runs over a second list because changing allGames inside its own
					// foreach would throw.
					foreach (Game game in removeGames) {
						MenuScreenCtrl.Get.allGames.Remove (game);
					}
					DBData.Get.DataRequest ("deleteSingleGame", jsonString);
				}
				ClosePop ();
			} else if (whatAction == LangCtrl.TEXT ["all_finnished"]) {
				DeleteAllGames ();
				ClosePop ();
			} else if (whatAction == LangCtrl.TEXT ["review_game"]) {
				MenuCtrl.Get.OpenRateIt ();
				ClosePop ();
			} else if (whatAction == LangCtrl.TEXT ["upgrade"].ToUpper()) {
				// This branch opens the rating screen but leaves the popup open.
				MenuCtrl.Get.OpenRateIt ();
			} else if (whatAction == LangCtrl.TEXT ["restart_quency"].ToUpper()) {
				APICtrl.Get.RestartQuency ();
				ClosePop ();
			} else if (whatAction == LangCtrl.TEXT ["close"].ToUpper()) {
				// Fades the welcome splash back to full opacity after 0.5 s while the popup
				// closes.
				LeanTween.alphaCanvas (WelcomeCtrl.Get.splashFader.GetComponent<CanvasGroup>(), 1f, 0.5f).setDelay (0.5f);
				ClosePop ();
			} else {
				ClosePop ();
			}
		}

		void DeleteAllGames()
		{
			// Asks the server to delete every game through the same request name as a single
			// delete, with allGames true and the other fields empty. Finished games are removed
			// from the local list first.
			string jsonString = JsonUtility.ToJson(new ParamDeleteGame(){challengeId = string.Empty, deletedBy = string.Empty, gameStatus = string.Empty, allGames = true});
			//Remove games from lists so the ui updates faster
			List<Game> removeGames = new List<Game>();
			foreach(Game game in MenuScreenCtrl.Get.allGames){
				if(game.status == "closed" || game.status == "retiredWon" || game.status == "retiredLost"){
					removeGames.Add(game);
				}
			}
			foreach(Game game in removeGames){
				MenuScreenCtrl.Get.allGames.Remove(game);
			}
			DBData.Get.DataRequest ("deleteSingleGame",jsonString);
		}

		public void ClosePop()
		{
		AudioCtrl.Get.BtnClick();
			// Hides the current panel and advances the queue; when whatPop is null only the click
			// plays. The panel and dim are disabled after 0.6 s, giving both tweens time to run.
			if (whatPop != null)
			{
				LeanTween.scale (whatPop, new Vector3 (0, 0, 0), 0.3f).setEase (LeanTweenType.easeInBounce); 
				TweenCtrl.Get.AlphaTween (popupDim, 0, 0.3f, 0.3f);
				List<GameObject> objects = new List<GameObject>();
				objects.Add(popupDim);
				objects.Add(whatPop);
				APICtrl.Get.DisableObjects(0.6f,objects);

				// aType 2 marks a popup after which the AI streak badges are checked.
				if(currPop.aType == 2){
					ShowAIBadge();
				}


				// Removing the head and clearing isOpen lets popBuild show the next entry.
				popUps.Remove(currPop);
				currPop = null;
				isOpen = false;
				if (popUps.Count > 0) {
					// The one-second wait outlasts the 0.6 s disable, so a next popup that reuses
					// the same prefab is not switched off after it opens.
					StartCoroutine (NewPopDelay ());
				} else {
					// whatPop is kept while more popups wait, because popBuild reassigns it.
					whatPop = null;
				}
			}
		}

		IEnumerator NewPopDelay() {
			yield return new WaitForSeconds(1.0f);
			popBuild();
		}

		public void CloseInGamePop()
		{
		AudioCtrl.Get.BtnClick();
			// Closes an in-game popup the same way ClosePop does, then resumes play. aType 1
			// animates the running and player points, and in an AI game the AI's turn is started
			// with no delay.
			LeanTween.scale (whatPop, new Vector3 (0, 0, 0), 0.3f).setEase (LeanTweenType.easeInBounce); 
			TweenCtrl.Get.AlphaTween (popupDim, 0, 0.3f, 0.3f);
			List<GameObject> objects = new List<GameObject>();
			objects.Add(popupDim);
			objects.Add(whatPop);
			APICtrl.Get.DisableObjects(0.6f,objects);
			if (currPop.aType == 1) {
				StartCoroutine(GameCtrl2.Get.AnimateRunningPointsChange(0.5f));
				StartCoroutine(GameCtrl2.Get.AnimatePlayerPointsChange(0.5f));
			}
			if(GameCtrl2.Get.thisGame.isAI){
				StartCoroutine(AI.Get.MakeAITurn(GameCtrl2.Get.thisGame,0f));
			}
			popUps.Remove(currPop);
			currPop = null;
			isOpen = false;
			if (popUps.Count > 0) {
				StartCoroutine (NewPopDelay ());
			} else {
				whatPop = null;
			}
		}

		void ShowAIBadge()
		{
			// Requests at most one AI streak badge for the current game's AI level, from values
			// kept in PlayerPrefs, where GetInt returns 0 for a missing key. Branches are tried in
			// order and the first match wins. Example: easy count 5 with easyConsecutive 0 meets
			// the first test and awards EASY_3, since EASY_5 needs easyConsecutive to be 1
			// already. Levels other than 1, 2 or 3 award nothing.
			if(GameCtrl2.Get.thisGame.AIlevel == 1){
				if (PlayerPrefs.GetInt ("easyConsecutiveCount") > 2 && PlayerPrefs.GetInt("easyConsecutive") < 1) {
					DBData.Get.DataRequest ("awardBadge", "EASY_3");
				} else if (PlayerPrefs.GetInt ("easyConsecutiveCount") > 4 && PlayerPrefs.GetInt("easyConsecutive") < 2) {
					DBData.Get.DataRequest ("awardBadge", "EASY_5");
				} else if (PlayerPrefs.GetInt ("easyConsecutiveCount") > 9 && PlayerPrefs.GetInt("easyConsecutive") < 3) {
					DBData.Get.DataRequest ("awardBadge", "EASY_10");
				}
			}else if(GameCtrl2.Get.thisGame.AIlevel == 2){
				if (PlayerPrefs.GetInt ("mediumConsecutiveCount") > 2 && PlayerPrefs.GetInt("mediumConsecutive") < 1) {
					DBData.Get.DataRequest ("awardBadge", "MEDIUM_3");
				} else if (PlayerPrefs.GetInt ("mediumConsecutiveCount") > 4 && PlayerPrefs.GetInt("mediumConsecutive") < 2) {
					DBData.Get.DataRequest ("awardBadge", "MEDIUM_5");
				} else if (PlayerPrefs.GetInt ("mediumConsecutiveCount") > 9 && PlayerPrefs.GetInt("mediumConsecutive") < 3) {
					DBData.Get.DataRequest ("awardBadge", "MEDIUM_10");
				}
			}else if(GameCtrl2.Get.thisGame.AIlevel == 3){
				if (PlayerPrefs.GetInt ("hardConsecutiveCount") > 2 && PlayerPrefs.GetInt("hardConsecutive") < 1) {
					DBData.Get.DataRequest ("awardBadge", "HARD_3");
				} else if (PlayerPrefs.GetInt ("hardConsecutiveCount") > 4 && PlayerPrefs.GetInt("hardConsecutive") < 2) {
					DBData.Get.DataRequest ("awardBadge", "HARD_5");
				} else if (PlayerPrefs.GetInt ("hardConsecutiveCount") > 9 && PlayerPrefs.GetInt("hardConsecutive") < 3) {
					DBData.Get.DataRequest ("awardBadge", "HARD_10");
				}
			}
		}

		public void OpenBadgePop(string badge)
		{
			// Fills the shared badgeInfo panel for the given badge key, then queues it as a
			// badgeInfo popup, which popBuild opens without changing its texts. An unknown key
			// skips the fill and shows whatever the panel last held.
			switch (badge) {
			case "streak":
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().title.text = LangCtrl.TEXT["streak"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().content.text = LangCtrl.TEXT["streak_info"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().bronze.text = LangCtrl.TEXT["streak_bronze"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().silver.text = LangCtrl.TEXT["streak_silver"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().gold.text = LangCtrl.TEXT["streak_gold"].ToUpper ();
				// Multiplayer-only badges set and show this note; the other badges hide it.
				badgeInfo.GetComponent<PopBadgeInfoCtrl>().onlyMultiText.text = LangCtrl.TEXT["only_multi"].ToUpper();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().onlyMultiplayer.SetActive (true);
				break;
			case "cleansheets":
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().title.text = LangCtrl.TEXT["cleansheets"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().content.text = LangCtrl.TEXT["cleansheet_info"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().bronze.text = LangCtrl.TEXT["cleansheet_bronze"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().silver.text = LangCtrl.TEXT["cleansheet_silver"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().gold.text = LangCtrl.TEXT["cleansheet_gold"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl>().onlyMultiText.text = LangCtrl.TEXT["only_multi"].ToUpper();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().onlyMultiplayer.SetActive (true);
				break;
			case "comebacks":
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().title.text = LangCtrl.TEXT["comebacks"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().content.text = LangCtrl.TEXT["comeback_info"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().bronze.text = LangCtrl.TEXT["comeback_bronze"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().silver.text = LangCtrl.TEXT["comeback_silver"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().gold.text = LangCtrl.TEXT["comeback_gold"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl>().onlyMultiText.text = LangCtrl.TEXT["only_multi"].ToUpper();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().onlyMultiplayer.SetActive (true);
				break;
			case "qeasy":
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().title.text = LangCtrl.TEXT ["easy"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().content.text = LangCtrl.TEXT["qeasy_info"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().bronze.text = LangCtrl.TEXT["streak_bronze"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().silver.text = LangCtrl.TEXT["streak_silver"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().gold.text = LangCtrl.TEXT["streak_gold"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl>().onlyMultiplayer.SetActive(false);
				break;
			case "qmedium":
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().title.text = LangCtrl.TEXT ["medium"].ToUpper ();
				// All three AI levels use the easy description text and the streak tier texts;
				// only the title differs.
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().content.text = LangCtrl.TEXT["qeasy_info"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().bronze.text = LangCtrl.TEXT["streak_bronze"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().silver.text = LangCtrl.TEXT["streak_silver"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().gold.text = LangCtrl.TEXT["streak_gold"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl>().onlyMultiplayer.SetActive(false);
				break;
			case "qhard":
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().title.text = LangCtrl.TEXT ["hard"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().content.text = LangCtrl.TEXT["qeasy_info"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().bronze.text = LangCtrl.TEXT["streak_bronze"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().silver.text = LangCtrl.TEXT["streak_silver"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().gold.text = LangCtrl.TEXT["streak_gold"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl>().onlyMultiplayer.SetActive(false);
				break;
			case "social":
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().title.text = LangCtrl.TEXT ["social"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().content.text = LangCtrl.TEXT["social_info"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().bronze.text = LangCtrl.TEXT["social_bronze"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().silver.text = LangCtrl.TEXT["social_silver"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().gold.text = LangCtrl.TEXT["social_gold"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl>().onlyMultiplayer.SetActive(false);
				break;
			case "double":
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().title.text = LangCtrl.TEXT["double"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().content.text = LangCtrl.TEXT["double_info"].ToUpper();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().bronze.text = LangCtrl.TEXT["double_bronze"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().silver.text = LangCtrl.TEXT["double_silver"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().gold.text = LangCtrl.TEXT["double_gold"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl>().onlyMultiText.text = LangCtrl.TEXT["only_multi"].ToUpper();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().onlyMultiplayer.SetActive (true);
				break;
			case "friend":
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().title.text = LangCtrl.TEXT["friend"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().content.text = LangCtrl.TEXT["friend_info"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().bronze.text = LangCtrl.TEXT["friend_bronze"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().silver.text = LangCtrl.TEXT["friend_silver"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl> ().gold.text = LangCtrl.TEXT["friend_gold"].ToUpper ();
				badgeInfo.GetComponent<PopBadgeInfoCtrl>().onlyMultiplayer.SetActive(false);
				break;
			default:
				break;
			}

			// The panel is filled before queueing, so if another popup is open it waits with these
			// texts already set. A later OpenBadgePop call made before it shows would overwrite
			// them.
			PopUp p = new PopUp();
			p.type = "badgeInfo";
			this.OpenPop (p);
		}
	}
