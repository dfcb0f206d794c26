using UnityEngine;

/// <summary>
/// Opens the menus over the main screen. currMenu is the one open, or null; the back key closes it.
/// </summary>
public class MenuCtrl : MonoBehaviour {

	public static MenuCtrl Get;

	public GameObject currMenu;

	public GameObject singlePlayerMenu;
	public GameObject searchMenu;
	public GameObject profileMenu;
	public GameObject shopMenu;

	// A saved game against the computer exists, so the single player menu can continue it.
	public bool hasAI;
	// The single player menu's Continue item, shown only while hasAI.
	public GameObject continueBtn;

	void Awake () {
		Get = this;
	}

	/// <summary>
	/// Any other open menu closes first; the menu's items then grow in.
	/// </summary>
	public void OpenMenu (GameObject menu) {
		OpenMenu(menu, 0f);
	}

	/// <summary>
	/// A menu opened from inside another takes its place: its items grow in once the other's have
	/// shrunk.
	/// </summary>
	public void OpenSubMenu (GameObject menu) {
		OpenMenu(menu, 0.3f);
	}

	void OpenMenu (GameObject menu, float delay) {
		if (currMenu != null && currMenu != menu) {
			currMenu.GetComponent<CtrlMenuAnimation>().AnimateCloseMenu(0f);
		} else {
			delay = 0f;
		}
		currMenu = menu;
		menu.GetComponent<CtrlMenuAnimation>().AnimateOpenMenu(delay);
		if (menu == singlePlayerMenu) {
			continueBtn.SetActive(hasAI);
		}
	}

	/// <summary>
	/// The game's own store page, where the player can rate it.
	/// </summary>
	public void OpenRateIt () {
		AdsCtrl.Get.GotoNumfeud();
	}
}
