using UnityEngine;

/// <summary>
/// Push notifications through the push service: this device's token, and the pushes sent to
/// opponents' tokens.
/// </summary>
public class PushCtrl : MonoBehaviour {

	public static PushCtrl Get;

	string deviceToken;

	void Awake () {
		Get = this;
	}

	public void InitPush () {
		deviceToken = PushService.Register();
	}

	/// <summary>
	/// The backend learns this device's token only when it differs from the one it holds.
	/// </summary>
	public void GetUserToken () {
		if (deviceToken != DBData.Get.player.pushToken) {
			DBData.Get.player.pushToken = deviceToken;
			DBData.Get.DataRequest("updatePushToken", deviceToken);
		}
	}

	/// <summary>
	/// A player without a token gets no push.
	/// </summary>
	public void PostPush (string token, string title, string text, string sound, int badge) {
		if (string.IsNullOrEmpty(token)) {
			return;
		}
		PushService.Send(token, title, text, sound, badge);
	}
}
