/*
 * Fades one spinner box's CanvasGroup from a start alpha to a target along a curve, then hides the
 * box if deactivateWhenDone is set.
 */
using UnityEngine;
using System.Collections;

public class SpinnerAlphaCtrl : MonoBehaviour {

	public AnimationCurve curve;
	public CanvasGroup menu;
	public float speed;
	public bool deactivateWhenDone;
	private float startVal;

	public void Animate (float start, float alpha) {
		menu.alpha = start;
		startVal = start;
		// Stopped by name, so a new call replaces a fade that is still running.
		StopCoroutine("Animating");
		if (SpinnerCtrl.Get.spinner.activeSelf) {
			StartCoroutine("Animating", alpha);
		}
	}

	IEnumerator Animating (float alpha) {
		float endVal = alpha;
		float startTime = Time.time;
		// Mathf.Lerp clamps t, so the loop ends once the curve reaches 1; with speed 2 a curve
		// over 0–1 takes half a second.
		while (endVal != menu.alpha) {
			menu.alpha = Mathf.Lerp(startVal, endVal, curve.Evaluate((Time.time-startTime)*speed));
			yield return null;
		}
		if (deactivateWhenDone == true) {
			gameObject.SetActive(false);
		}
	}

}
