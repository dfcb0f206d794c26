using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The delete button of a finished game's row: asks whether to delete this game or every finished
/// one; PopupCtrl.PopAction carries out the choice on PopupCtrl.deleteGame.
/// </summary>
public class BtnDelete : MonoBehaviour {

	public Game game;

	void Start () {
		GetComponent<Button>().onClick.AddListener(() => {
			PopupCtrl.Get.deleteGame = game;
			PopUp thisPop = new PopUp();
			thisPop.id = "deleteGame";
			thisPop.type = "action";
			thisPop.headline = LangCtrl.TEXT["delete"].ToUpper();
			thisPop.content = game.oppName;
			thisPop.buttons = new string[]{LangCtrl.TEXT["this_game"], LangCtrl.TEXT["all_finnished"]};
			PopupCtrl.Get.OpenPop(thisPop);
		});
	}
}
