/*
 * Every five seconds it bounces two icons and, after 2.5 seconds, slides the next text panel in
 * while the current one slides out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrippleAdCtrl : MonoBehaviour {

	private float nextTime;
	public GameObject icon1;
	public GameObject icon2;
	public int whatText;
	public GameObject currTextObj;
	public List<GameObject> textAreaObjects = new List<GameObject>();


	void Start () {
		AnimateIcon();
	}

	void Update () {
		if (Time.time > nextTime) {
			AnimateIcon();
		}
	}

	void AnimateIcon () {
		// Update calls this again whenever Time.time passes this value.
		nextTime = Time.time + 5f;

		Vector2 large = new Vector2(1.2f, 1.2f);
		Vector2 normal = new Vector2(1f, 1f);

		// Each icon grows to 1.2 over 0.5 s, then shrinks back to 1 over 0.3 s, starting just as
		// the grow ends.
		LeanTween.scale(icon1.GetComponent<RectTransform>(), large, 0.5f).setEase(LeanTweenType.easeOutBounce).setDelay(0f);
		LeanTween.scale(icon1.GetComponent<RectTransform>(),normal, 0.3f).setEase(LeanTweenType.easeInQuad).setDelay(0.5f);

		LeanTween.scale(icon2.GetComponent<RectTransform>(), large, 0.5f).setEase(LeanTweenType.easeOutBounce).setDelay(0f);
		LeanTween.scale(icon2.GetComponent<RectTransform>(),normal, 0.3f).setEase(LeanTweenType.easeInQuad).setDelay(0.5f);

		StartCoroutine(ChangeAnimation(2.5f));
	}

	IEnumerator ChangeAnimation (float wait) {
		yield return new WaitForSeconds(wait);

		// This wraps after index 1, so only the first two panels alternate: 0, 1, 0, and so on.
		if (whatText > 1) {
			whatText = 0;
		}

		LeanTween.moveY(textAreaObjects[whatText].GetComponent<RectTransform>(), 0f, 1f).setEase(LeanTweenType.easeInOutQuad);
		textAreaObjects[whatText].SetActive(true);

		// On the first swap there is no current panel, so only the slide-in runs.
		if (currTextObj != null) {
			LeanTween.moveY(currTextObj.GetComponent<RectTransform>(), 90f, 1f).setEase(LeanTweenType.easeInOutQuad);
			StartCoroutine(ResetObject(currTextObj));
		}

		currTextObj = textAreaObjects[whatText];
		whatText += 1;
	}

	IEnumerator ResetObject(GameObject thisObject) {
		// The 1.1 s wait outlasts the 1 s slide. After it the panel is parked hidden at y -90 for
		// its next slide-in.
		yield return new WaitForSeconds(1.1f);
		thisObject.SetActive(false);
		thisObject.GetComponent<RectTransform>().localPosition = new Vector3(0f, -90f, 0f);
	}

}
