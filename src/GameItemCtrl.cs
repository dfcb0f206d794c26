using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the game list. A tap opens its game; the rows stay disabled until the game closes
/// (APICtrl.BasicClose enables them again).
/// </summary>
public class GameItemCtrl : MonoBehaviour {

	public Game thisGame;
	public Text playerName;
	public Text timerTXT;
	public Text endStatusTxt;
	public Text deleteTxt;
	public RawImage PlayerImage;
	public GameObject PlayerImageMask;
	public RawImage flag;
	public GameObject timeObj;
	public GameObject statsObj;
	public GameObject deleteBtn;
	public GameObject endStatus;
	public GameObject chatIcon;

	// The row's vertical position in the list grid, compared with APICtrl's visible band.
	public float objectPos;

	void Start () {
		GetComponent<Button>().onClick.AddListener(() => {
			foreach (GameObject gameObj in MenuScreenCtrl.Get.allGameObjects) {
				gameObj.GetComponent<Button>().enabled = false;
			}
			APICtrl.Get.TryGame(thisGame);
		});
	}

	public void GetItemPos () {
		objectPos = GetComponent<RectTransform>().localPosition.y;
	}
}
