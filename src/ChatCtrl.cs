using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The chat of the open game. messages holds what getMessages fetched; each message is a row made
/// from myMessage (the player's own) or oppMessage (the opponent's), a prefab with a Text.
/// </summary>
public class ChatCtrl : MonoBehaviour {

	public static ChatCtrl Get;

	public GameObject chatObj;
	public GameObject chatGrid;
	public GameObject myMessage;
	public GameObject oppMessage;

	public bool chatOpen;
	public List<ParamChatMessage> messages = new List<ParamChatMessage>();

	void Awake () {
		Get = this;
	}

	public void doOpenChat () {
		List<GameObject> rows = new List<GameObject>();
		foreach (Transform child in chatGrid.transform) rows.Add(child.gameObject);
		rows.ForEach(row => Destroy(row));
		foreach (ParamChatMessage thisMessage in messages) {
			AddMessage(thisMessage.message, thisMessage.playerId == DBData.Get.player.userId);
		}
		chatObj.SetActive(true);
		chatOpen = true;
	}

	public void CloseChat () {
		chatObj.SetActive(false);
		chatOpen = false;
	}

	/// <summary>
	/// A message that arrives while the chat is open comes from the opponent.
	/// </summary>
	public void InstantiateMessage (string text) {
		AddMessage(text, false);
	}

	void AddMessage (string text, bool mine) {
		GameObject row = Instantiate(mine ? myMessage : oppMessage);
		row.name = mine ? "myMessage" : "oppMessage";
		row.transform.SetParent(chatGrid.transform);
		row.transform.localScale = new Vector3(1, 1, 1);
		row.GetComponent<Text>().text = text;
		row.SetActive(true);
	}
}
