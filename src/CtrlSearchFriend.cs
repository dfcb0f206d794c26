using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the friend list or of the search results. A tap offers to challenge the player, or to
/// remove a friend (PopupCtrl hides that option in search).
/// </summary>
public class CtrlSearchFriend : MonoBehaviour {

	public Friend thisFriend;
	public string friendId;
	public string friendsId;
	public string friendLang;
	public string friendToken;
	public Text friendName;
	public Text winPercent;
	public Text points;
	public RawImage friendImage;
	public GameObject imageHolder;
	public RawImage friendFlag;

	void Start () {
		GetComponent<Button>().onClick.AddListener(() => {
			PopupCtrl.Get.inviteName = friendName.text;
			PopUp thisPop = new PopUp();
			thisPop.id = "friendoption";
			thisPop.type = "friendoption";
			thisPop.headline = friendName.text;
			// A friend row names its friendship; a search result only its player.
			thisPop.friendObjectId = string.IsNullOrEmpty(friendsId) ? friendId : friendsId;
			thisPop.buttons = new string[]{LangCtrl.TEXT["challenge_friend"], LangCtrl.TEXT["remove_friend"], LangCtrl.TEXT["close"]};
			PopupCtrl.Get.OpenPop(thisPop);
		});
	}
}
