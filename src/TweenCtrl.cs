/*
 * Shared helpers that fade a GameObject's CanvasGroup, either once after a delay or ping-ponging
 * for a set number of loops.
 */
using UnityEngine;
using UnityEngine.UI;

public class TweenCtrl : MonoBehaviour {

	public static TweenCtrl Get;

	void Awake () {
		Get = this;
	}

	public void AlphaTween (GameObject thisObject, float to, float speed, float delay) {
		// The object must carry a CanvasGroup.
		LeanTween.alphaCanvas(thisObject.GetComponent<CanvasGroup>(), to, speed).setDelay(delay);
	}

	public void AlphaTweenLoop (GameObject thisObject, float to, float speed, float delay, int loop) {
		LeanTween.alphaCanvas(thisObject.GetComponent<CanvasGroup>(), to, speed).setDelay(delay).setLoopCount(loop).setLoopPingPong();
	}
}
