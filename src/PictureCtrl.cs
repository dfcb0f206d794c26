using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Players' pictures, kept by player id once loaded, and the player's own one on the profile.
/// </summary>
public class PictureCtrl : MonoBehaviour {

	public static PictureCtrl Get;

	// The picture the player chose, in the data folder.
	const string pictureFile = "profile.png";

	public RawImage profileImage;
	public GameObject profileImageObj;

	public Dictionary<string, Texture> playerImages = new Dictionary<string, Texture>();

	void Awake () {
		Get = this;
	}

	/// <summary>
	/// Loads the picture at urlId (with no url, the one already kept) onto the row's holder; the
	/// player's own picture also goes on the profile.
	/// </summary>
	public IEnumerator DoGetPlayerPic (ParamImageGet param) {
		if (!string.IsNullOrEmpty(param.urlId)) {
			WWW www = new WWW(param.urlId);
			yield return www;
			if (www.bytesDownloaded > 0) {
				playerImages[param.playerId] = www.texture;
			}
		}
		if (!playerImages.ContainsKey(param.playerId)) {
			yield break;
		}
		Texture tex = playerImages[param.playerId];
		if (param.imgHolder != null) {
			param.imgHolder.texture = tex;
			param.imgMask.SetActive(true);
		}
		if (param.playerId == DBData.Get.player.userId) {
			profileImage.texture = tex;
			profileImageObj.SetActive(true);
		}
	}

	/// <summary>
	/// An opponent's picture goes on every game row against that opponent.
	/// </summary>
	public IEnumerator DoGetGamePic (ParamImageGet param) {
		if (string.IsNullOrEmpty(param.urlId)) {
			yield break;
		}
		WWW www = new WWW(param.urlId);
		yield return www;
		if (www.bytesDownloaded == 0) {
			yield break;
		}
		Texture tex = www.texture;
		playerImages[param.playerId] = tex;
		foreach (GameObject gameObj in MenuScreenCtrl.Get.allGameObjects) {
			if (gameObj.GetComponent<GameItemCtrl>().thisGame.oppId == param.playerId) {
				gameObj.GetComponent<GameItemCtrl>().PlayerImage.texture = tex;
				gameObj.GetComponent<GameItemCtrl>().PlayerImageMask.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Sends the chosen picture to the backend's upload url and shows it as the profile picture. The
	/// backend then answers with UploadCompleteMessage.
	/// </summary>
	public IEnumerator UploadAFile (string url) {
		WWW localFile = new WWW("file://" + Application.persistentDataPath + "/" + pictureFile);
		yield return localFile;
		WWWForm form = new WWWForm();
		form.AddBinaryData("file", localFile.bytes, pictureFile, "image/png");
		WWW upload = new WWW(url, form);
		yield return upload;
		Texture tex = localFile.texture;
		playerImages[DBData.Get.player.userId] = tex;
		profileImage.texture = tex;
		profileImageObj.SetActive(true);
	}
}
