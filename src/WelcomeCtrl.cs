using UnityEngine;

/// <summary>
/// The splash and the welcome screen in front of the main screen. fader covers the screen while the
/// backend answers; mainStart holds the welcome screen's items.
/// </summary>
public class WelcomeCtrl : MonoBehaviour {

	public static WelcomeCtrl Get;

	public GameObject fader;
	public GameObject splashFader;
	public GameObject splashCanvas;
	public GameObject mainStart;

	void Awake () {
		Get = this;
	}

	/// <summary>
	/// After delay the fader lifts and the welcome items grow in; the intro pop (create, login, ...)
	/// follows. withSplash is set at start-up, when the splash is still up and goes too.
	/// </summary>
	public void StartWelcome (float delay, bool withSplash) {
		if (withSplash) {
			LeanTween.alphaCanvas(splashFader.GetComponent<CanvasGroup>(), 0f, 0.5f).setDelay(delay);
			APICtrl.Get.DisableObject(delay + 0.6f, splashCanvas);
		}
		LeanTween.alphaCanvas(fader.GetComponent<CanvasGroup>(), 0f, 0.5f).setDelay(delay);
		APICtrl.Get.DisableObject(delay + 0.6f, fader);
		mainStart.GetComponent<CtrlMenuAnimation>().AnimateOpenMenu(delay);
		APICtrl.Get.StartCoroutine(APICtrl.Get.ShowIntroPop(delay));
	}

	/// <summary>
	/// Signed in: the splash and welcome give way to the main screen, whose games grow in, or the
	/// game list tour runs first if the player has not seen it.
	/// </summary>
	public void CloseWelcome () {
		fader.SetActive(false);
		splashFader.SetActive(false);
		splashCanvas.SetActive(false);
		mainStart.GetComponent<CtrlMenuAnimation>().AnimateCloseMenu(0f);
		TweenCtrl.Get.AlphaTween(APICtrl.Get.menuFader, 1, 0, 0);
		APICtrl.Get.menuFader.SetActive(true);
		APICtrl.Get.AnimateOpenMainScreen(0.0f, true);
		if (DBData.Get.player.listMenuIntro) {
			APICtrl.Get.AnimateOpenMainScreenGames(0.6f);
		} else {
			ListMenuIntroCtrl.Get.StartListmenuIntro();
		}
	}
}
