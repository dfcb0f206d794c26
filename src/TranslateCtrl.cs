/*
 * Fills each Text with a translated snippet when enabled, pairing the two lists by index.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TranslateCtrl : MonoBehaviour {
	
	public List<Text> txtObjects = new List<Text>();
	public List<string> snippets = new List<string>();
	public AudioClip soundFX;

	void OnEnable () {
		for (int i = 0; i < txtObjects.Count; i++) {
			// Only the marker followed by a space becomes a line break, and the result is
			// uppercased.
			txtObjects[i].text = LangCtrl.TEXT[snippets[i]].Replace("§_BREAK_§ ", "\n").ToUpper();
		}

		if (soundFX != null) {
			AudioCtrl.Get.PopInfo(soundFX);
		}
	}

}
