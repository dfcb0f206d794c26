using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tour over the game list, shown in place of the list's opening; the games grow in when it ends.
/// The footer stays disabled until then.
/// </summary>
public class ListMenuIntroCtrl : MonoBehaviour {

	public static ListMenuIntroCtrl Get;
	public List<GameObject> slides = new List<GameObject>();
	public GameObject introHolder, nextText, doneText;
	public int whatSlide;

	void Awake () {
		Get = this;
	}

	/// <summary>
	/// As in the game menu tour, completion is recorded when the tour starts.
	/// </summary>
	public void StartListmenuIntro () {
		foreach (GameObject thisObj in MenuScreenCtrl.Get.footerBtns) {
			thisObj.GetComponent<Button>().enabled = false;
		}
		whatSlide = 0;
		nextText.SetActive(true);
		doneText.SetActive(false);
		introHolder.SetActive(true);
		ShowSlide(1f);
		DBData.Get.player.listMenuIntro = true;
		profileUpdate pro = new profileUpdate();
		pro.action = "listMenuIntro";
		string json = JsonUtility.ToJson(pro);
		DBData.Get.DataRequest("updateProfile", json);
	}

	public void NextSlide () {
		HideSlide();
		whatSlide++;
		if (whatSlide < slides.Count) {
			ShowSlide(0.5f);
			// On the last slide Next reads Done.
			if (whatSlide == slides.Count - 1) {
				nextText.SetActive(false);
				doneText.SetActive(true);
			}
		} else {
			EndIntro();
		}
	}

	public void SkipIntro () {
		HideSlide();
		EndIntro();
	}

	void ShowSlide (float delay) {
		slides[whatSlide].GetComponent<CanvasGroup>().alpha = 0;
		slides[whatSlide].SetActive(true);
		LeanTween.alphaCanvas(slides[whatSlide].GetComponent<CanvasGroup>(), 1f, 0.5f).setDelay(delay);
	}

	void HideSlide () {
		LeanTween.alphaCanvas(slides[whatSlide].GetComponent<CanvasGroup>(), 0f, 0.5f);
		APICtrl.Get.DisableObject(0.5f, slides[whatSlide]);
	}

	void EndIntro () {
		introHolder.SetActive(false);
		APICtrl.Get.AnimateOpenMainScreenGames(0.6f);
	}
}
