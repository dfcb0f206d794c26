using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grows a menu's items in one after another and shrinks them away again. grid holds the rows a
/// list menu builds.
/// </summary>
public class CtrlMenuAnimation : MonoBehaviour {

	public List<GameObject> menuObjects = new List<GameObject>();
	public GameObject closeBtn;
	public GameObject grid;

	public void AnimateOpenMenu (float delay) {
		gameObject.SetActive(true);
		foreach (GameObject thisObject in menuObjects) {
			thisObject.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);
			LeanTween.scale(thisObject, new Vector3(1, 1, 1), 0.3f).setDelay(delay).setEase(LeanTweenType.easeOutBack);
			thisObject.SetActive(true);
			delay = delay + 0.05f;
		}
	}

	public void AnimateCloseMenu () {
		AnimateCloseMenu(0f);
	}

	/// <summary>
	/// The menu stops being MenuCtrl.currMenu at once; its items shrink after delay and the menu is
	/// turned off once they are gone.
	/// </summary>
	public void AnimateCloseMenu (float delay) {
		if (MenuCtrl.Get.currMenu == gameObject) {
			MenuCtrl.Get.currMenu = null;
		}
		foreach (GameObject thisObject in menuObjects) {
			LeanTween.scale(thisObject, new Vector3(0, 0, 0), 0.3f).setDelay(delay).setEase(LeanTweenType.easeInBounce);
		}
		APICtrl.Get.DisableObject(delay + 0.4f, gameObject);
	}
}
