/*
 * Closes the current menu and sends a random-game request, via a static instance set in Awake.
 */
using UnityEngine;

public class CreateGameCtrl : MonoBehaviour {
	public static CreateGameCtrl Get;
    
    void Awake()
    {
        Get = this;
    }
    
	public void FindRandomGames() {
		MenuCtrl.Get.currMenu.GetComponent<CtrlMenuAnimation>().AnimateCloseMenu();
		DBData.Get.DataRequest("findRandomGame", null);
	}
}
