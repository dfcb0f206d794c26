using UnityEngine;

/// <summary>
/// A new player signed in from outside gets the display name offered as the username.
/// </summary>
public class FBC : MonoBehaviour {

	public static FBC Get;

	void Awake () {
		Get = this;
	}

	public void NewUsername (string name) {
		PopUp thisPop = new PopUp();
		thisPop.id = "createusername";
		thisPop.type = "createusername";
		thisPop.headline = LangCtrl.TEXT["welcome"].ToUpper();
		thisPop.content = LangCtrl.TEXT["welcome_sub"];
		thisPop.badgeName = name;
		thisPop.buttons = new string[]{LangCtrl.TEXT["create"].ToUpper()};
		PopupCtrl.Get.OpenPop(thisPop);
	}
}
