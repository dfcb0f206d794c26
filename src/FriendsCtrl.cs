/*
 * Requests the friend list, then rebuilds the friends grid from friendsList: old rows are
 * destroyed, the list is sorted by name, and each friend gets a prefab row with stats, a picture
 * request and a flag. Each row is added to the menu's animation list before the submenu opens. It
 * can also add the current game's opponent as a friend and confirm with a popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class FriendsCtrl : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so the last instance to wake replaces any earlier one.
    /// </summary>
    public static FriendsCtrl Get;
    
    public GameObject friendsObject;
    
    public GameObject friendsPrefab;
    public GameObject friendsGrid;
    
    public List<Friend> friendsList = new List<Friend>();
    
    void Awake()
    {
        Get = this;
    }
    
    public void GetFriends() {
		PopupCtrl.Get.isSearch = false;
		DBData.Get.DataRequest("getFriends", null);
	}

	public void PublishFriends() {
		// Resets the animation list to just the close button, so rows from an earlier publish drop
		// out.
		friendsObject.GetComponent<CtrlMenuAnimation>().menuObjects.Clear();
		friendsObject.GetComponent<CtrlMenuAnimation>().menuObjects.Add(friendsObject.GetComponent<CtrlMenuAnimation>().closeBtn);
		List<GameObject> children = new List<GameObject>();
		// Children are collected into a list first and then destroyed.
		foreach (Transform child in friendsGrid.transform) children.Add(child.gameObject);
		children.ForEach(child => Destroy(child));

		// Sorts friendsList itself in place, not a copy.
		friendsList.Sort(delegate (Friend x, Friend y) {
			return string.Compare(x.friendName, y.friendName);
		});

		foreach(Friend playerFriend in friendsList) {
			GameObject tempFriend = Instantiate(friendsPrefab);
			tempFriend.name = playerFriend.friendsId;
			
			// Parenting this way can change the row's scale, so localScale is reset to 1 next.
			tempFriend.transform.parent = friendsGrid.transform;
			tempFriend.transform.localScale = new Vector3(1f,1f,1f);
			tempFriend.GetComponent<CtrlSearchFriend>().friendName.text = playerFriend.friendName;
			tempFriend.GetComponent<CtrlSearchFriend>().friendId = playerFriend.friendId;
			tempFriend.GetComponent<CtrlSearchFriend>().friendLang = playerFriend.friendLang;
			tempFriend.GetComponent<CtrlSearchFriend>().friendToken = playerFriend.friendToken;
			friendsObject.GetComponent<CtrlMenuAnimation>().menuObjects.Add(tempFriend);

			// For example, 3 wins in 4 games gives 75; with no games played it stays 0 and nothing
			// is divided.
			float winPercentCalc = 0;
			if (playerFriend.played > 0) {
				winPercentCalc = ((float)playerFriend.wins/(float)playerFriend.played) * 100;
			}
			int points = playerFriend.pointsWon - playerFriend.pointsLost;
			tempFriend.GetComponent<CtrlSearchFriend>().friendsId = playerFriend.friendsId;
			tempFriend.GetComponent<CtrlSearchFriend>().thisFriend = playerFriend;
			// Rounded to a whole number, so 2 of 3 shows "67%".
			tempFriend.GetComponent<CtrlSearchFriend>().winPercent.text = ""+Mathf.Round(winPercentCalc)+"%";
			tempFriend.GetComponent<CtrlSearchFriend>().points.text = ""+points;
			// Zero counts as green, and only a net loss is red.
			if (points < 0) {
				tempFriend.GetComponent<CtrlSearchFriend>().points.color = ColorCtrl.Get.red;
			} else {
				tempFriend.GetComponent<CtrlSearchFriend>().points.color = ColorCtrl.Get.green;
			}
			string dataGetImage = JsonUtility.ToJson(new ParamImageGet() {
				playerId = playerFriend.friendId,
				imgHolder = tempFriend.GetComponent<CtrlSearchFriend>().friendImage,
				imgMask = tempFriend.GetComponent<CtrlSearchFriend>().imageHolder,
				gamePic = false
			});
			DBData.Get.DataRequest("getPlayerImage", dataGetImage);
			// With no country the flag is left as the prefab has it; an unknown code falls back to
			// "Flags/0".
			if (playerFriend.friendCountry != null) {
				Texture countryFlag = Resources.Load("Flags/"+playerFriend.friendCountry.ToUpper()) as Texture;
				if (countryFlag != null) {
					tempFriend.GetComponent<CtrlSearchFriend>().friendFlag.texture = countryFlag;
				} else {
					tempFriend.GetComponent<CtrlSearchFriend>().friendFlag.texture = Resources.Load("Flags/0") as Texture;
				}
			}

			tempFriend.SetActive(false);
		}

		MenuCtrl.Get.OpenSubMenu(friendsObject);
	}
	public void AddFriend() {
		// Uses the friendsId of the current game with activate set to 1.
		string itemData = JsonUtility.ToJson(new FriendOptions() {
			friendsId = GameCtrl2.Get.thisGame.friendsId,
			activate = 1
		});
		DBData.Get.DataRequest("friendOptions", itemData);
		MenuCtrl.Get.currMenu.GetComponent<CtrlMenuAnimation>().AnimateCloseMenu();
		PopUp thisPop = new PopUp();
		thisPop.type = "action";
		thisPop.headline = LangCtrl.TEXT["friend_added"];
		// The username placeholder is replaced with the opponent's name.
		thisPop.content = LangCtrl.TEXT["friend_added_sub"].Replace("§_USERNAME_§", GameCtrl2.Get.thisGame.oppName);
		thisPop.buttons = new string[] {LangCtrl.TEXT["ok"]};
		PopupCtrl.Get.OpenPop(thisPop);
	}
}
