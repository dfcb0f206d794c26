/*
 * Grows or shrinks a tile's width and height together to a target size along a curve, starting
 * from the current width.
 */
using UnityEngine;
using System.Collections;

public class TileScale : MonoBehaviour {

	public AnimationCurve curve;
	public RectTransform tile;
	public float speed;

	public void Animate (float size) {
		// Stopped by name, so a new size replaces a resize already under way.
		StopCoroutine("Animating");
		StartCoroutine("Animating", size);
	}
	
	IEnumerator Animating (float size) {
		float startVal = tile.sizeDelta.x;

		float endVal = size;
		float startTime = Time.time;
		while (tile.sizeDelta.x != endVal) {
			// Both axes lerp from the start width, so the tile stays square throughout.
			tile.sizeDelta = new Vector2(Mathf.Lerp(startVal, endVal, curve.Evaluate((Time.time-startTime)*speed)), Mathf.Lerp(startVal, endVal, curve.Evaluate((Time.time-startTime)*speed)));
            yield return null;
		}
	}

}
