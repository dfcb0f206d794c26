/*
 * Runs a shared loading spinner. ShowSpinner picks one of three box sets: demo, in-game or main.
 * Only the main set, outside an intro load, dims the screen. HideSpinner only requests a stop;
 * Update carries it out once two seconds have passed since the show. The same component also keeps
 * a server-time offset and a one-second countdown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class SpinnerCtrl : MonoBehaviour {

	public static SpinnerCtrl Get;
	public GameObject spinner;
	public GameObject mainSpinner;
	public GameObject introSpinner;
	public GameObject gameSpinner;
	public List<GameObject> boxes = new List<GameObject>();
	public List<GameObject> mainboxes = new List<GameObject>();
	public List<GameObject> introboxes = new List<GameObject>();
	public List<GameObject> gameboxes = new List<GameObject>();
	public GameObject spinBox1;
	public GameObject spinBox2;
	public GameObject spinBox3;
	public GameObject spinBox4;
	public GameObject dimmer;
	public GameObject homeBtn;
	public bool spinnerActive;
	public bool spinnerIsRunning;
	private float spinnerStart;
	public bool startSpinner;
	public bool stopSpinner;
	public bool keepDim;
	public float spinnerCount;
	public bool networkError;
	public bool dim;
	public bool introLoad;
	public double ServerTime;
	private float startingTime;
	private float currentTime;
	private float timeLenght;

	void Awake () {
		Get = this;
	}

	void Update () {
		if (spinnerIsRunning && Time.time > spinnerStart && stopSpinner == true) {
			doHideSpinner();
		}
	}

	public void ShowSpinner (bool isLoading) {
		// This sets a minimum display time: shown at 10.0 and hidden at 10.5, the fade-out starts
		// only after 12.0.
		spinnerStart = Time.time + 2f;
		spinnerIsRunning = true;

		if (GameCtrl2.Get.thisGame.isDemo) {
			spinner = introSpinner;
			// The list is assigned, not built, so boxes and introboxes are then the same list.
			boxes = introboxes;
			dim = false;
		} else if (APICtrl.Get.insideGame) {
			spinner = gameSpinner;
			boxes = gameboxes;
			dim = false;
			// The home button is locked while an in-game spinner runs; HideSpinner unlocks it only
			// if insideGame is still true then.
			homeBtn.GetComponent<Button>().enabled = false;
			LeanTween.alpha(homeBtn.GetComponent<RectTransform>(), 0.5f, 0.5f);
		}
		else {
			spinner = mainSpinner;
			boxes = mainboxes;
			if (introLoad == true) {
				dim = false;
			} else {
				dim = true;
			}
		}

		// A zero duration sets all four boxes fully opaque at once; every set needs at least four
		// boxes.
		LeanTween.alpha(boxes[0].GetComponent<RectTransform>(), 1f, 0f);
		LeanTween.alpha(boxes[1].GetComponent<RectTransform>(), 1f, 0f);
		LeanTween.alpha(boxes[2].GetComponent<RectTransform>(), 1f, 0f);
		LeanTween.alpha(boxes[3].GetComponent<RectTransform>(), 1f, 0f);

		if (dim == true) {
			dimmer.GetComponent<CanvasGroup>().alpha = 0f;
			LeanTween.alphaCanvas(dimmer.GetComponent<CanvasGroup>(), 0.75f, 0.5f);
			dimmer.SetActive(true);
		}
		
		spinner.SetActive(true);


		// Started by name, so a new show stops the loop still running from the last one.
		StopCoroutine("SpinnerAnimation");
		StartCoroutine("SpinnerAnimation");
	}

	public void HideSpinner () {
		// The flag is read by Update, and the fade-out only happens there once spinnerStart has
		// passed.
		stopSpinner = true;

		if (APICtrl.Get.insideGame) {
			homeBtn.GetComponent<Button>().enabled = true;
			LeanTween.alpha(homeBtn.GetComponent<RectTransform>(), 1f, 0.5f);
		}	
	}

	void doHideSpinner () {
		stopSpinner = false;
		spinnerIsRunning = false;

		LeanTween.alpha(boxes[0].GetComponent<RectTransform>(), 0f, 0.5f);
		LeanTween.alpha(boxes[1].GetComponent<RectTransform>(), 0f, 0.5f);
		LeanTween.alpha(boxes[2].GetComponent<RectTransform>(), 0f, 0.5f);
		LeanTween.alpha(boxes[3].GetComponent<RectTransform>(), 0f, 0.5f);
		
		// The dimmer is faded even when this show did not dim.
		LeanTween.alphaCanvas(dimmer.GetComponent<CanvasGroup>(), 0f, 0.5f);


		List<GameObject> objects = new List<GameObject>();
		objects.Add(dimmer);
		objects.Add(spinner);
		// The 0.6 passed here is longer than the 0.5-second fades above.
		APICtrl.Get.DisableObjects(0.6f, objects);

	}

	/////////////////////
	///////////////////// SERVER TIME
	/////////////////////
	public float ServerRealTime () {
		// ServerTime acts as an offset to which the seconds since startup are added.
		return (float)(ServerTime + Time.realtimeSinceStartup);
	}

	/////////////////////
	///////////////////// COUNT DOWN
	/////////////////////
	public void CDSeconds (int countDown) {
		// One is added because the first pass of the loop subtracts at once: for 3 the count reads
		// 3 right away, then 2, 1 and 0 one second apart.
		spinnerCount = countDown+1;
		StartCoroutine("GoCDSeconds");
	}

	IEnumerator GoCDSeconds () {
		while (spinnerCount > 0) {
			spinnerCount--;
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Fades boxes in as 0, 1, 3, 2 with 0.3 s gaps, skipping inactive ones, then fades them out in
	/// the same order; a full pass takes 2.4 s.
	/// </summary>
	IEnumerator SpinnerAnimation () {
		while(spinnerIsRunning) {
			if (boxes[0].activeSelf == true) {
				// SpinnerAlphaCtrl starts this fade only while the chosen spinner object is
				// active.
				boxes[0].GetComponent<SpinnerAlphaCtrl>().Animate(0f, 1f);
				yield return new WaitForSeconds(0.3f);
			}
			if (boxes[1].activeSelf == true) {
				boxes[1].GetComponent<SpinnerAlphaCtrl>().Animate(0f, 1f);
				yield return new WaitForSeconds(0.3f);
			}
			if (boxes[3].activeSelf == true) {
				boxes[3].GetComponent<SpinnerAlphaCtrl>().Animate(0f, 1f);
				yield return new WaitForSeconds(0.3f);
			}
			if (boxes[2].activeSelf == true) {
				boxes[2].GetComponent<SpinnerAlphaCtrl>().Animate(0f, 1f);
				yield return new WaitForSeconds(0.3f);
			}
			LeanTween.alphaCanvas(boxes[0].GetComponent<CanvasGroup>(), 0f, 0.3f);
			yield return new WaitForSeconds(0.3f);
			LeanTween.alphaCanvas(boxes[1].GetComponent<CanvasGroup>(), 0f, 0.3f);
			yield return new WaitForSeconds(0.3f);
			LeanTween.alphaCanvas(boxes[3].GetComponent<CanvasGroup>(), 0f, 0.3f);
			yield return new WaitForSeconds(0.3f);
			LeanTween.alphaCanvas(boxes[2].GetComponent<CanvasGroup>(), 0f, 0.3f);
			yield return new WaitForSeconds(0.3f);
			// Checked only at the end of a pass, so the spinner object stays on until the current
			// pass finishes.
			if (!spinnerIsRunning) {
				spinner.SetActive(false);
			}
		}
	}
}
