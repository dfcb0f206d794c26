/*
 * Turns changes to a settings toggle into effects chosen by whatToggle: "audio", "auto" or "lead".
 * Every change plays a click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;



public class ToggleListener : MonoBehaviour {
	
	public string whatToggle;
	public Toggle thisToggle;

	void Start () {
		// The delegate reads isOn at the time of the change.
		thisToggle.onValueChanged.AddListener(delegate {
			ChangeToggle(thisToggle.isOn);
		});
	}

	void ChangeToggle (bool isOn) {
		AudioCtrl.Get.BtnClick();

		if (whatToggle == "audio") {
			if (isOn == true) {
				// Saved as 1 or 0 under "sfx", and the fx source follows it; the second click
				// after the switch is heard only when sound is on.
				PlayerPrefs.SetInt("sfx", 1);
				AudioCtrl.Get.fx.enabled = true;
			} else {
				PlayerPrefs.SetInt("sfx", 0);
				AudioCtrl.Get.fx.enabled = false;
			}
			AudioCtrl.Get.BtnClick();
		} else if (whatToggle == "auto") {
			// Only the action name goes to the server; the local player flag is then set to match
			// the toggle.
			profileUpdate pp = new profileUpdate();
			pp.action = "autoDelete";
			string newJsonData = JsonUtility.ToJson(pp);
			DBData.Get.DataRequest("updateProfile", newJsonData);
			if (isOn == true) {
				DBData.Get.player.autoDelete = true;
			} else {
				DBData.Get.player.autoDelete = false;
			}

		} else if (whatToggle == "lead") {
			profileUpdate pp = new profileUpdate();
			pp.action = "leadNotifications";
			string newJsonData = JsonUtility.ToJson(pp);
			DBData.Get.DataRequest("updateProfile", newJsonData);
			if (isOn == true) {
				DBData.Get.player.leadNotifications = true;
			} else {
				DBData.Get.player.leadNotifications = false;
			}
		}
	}

}
