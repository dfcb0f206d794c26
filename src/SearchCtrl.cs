/*
 * Shows a friend search panel. Enabling it clears the query field, focuses the field one second
 * later and sets PopupCtrl's isSearch flag. LetsSearch sends a non-empty query to DBData under
 * "search". PublishSearch rebuilds the grid of rows from whatever the result list holds when it is
 * called.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class SearchCtrl : MonoBehaviour {

	public static SearchCtrl Get;
	public InputField q;
	public GameObject searchPrefab;
	public List<Friend> result = new List<Friend>();
	public string searchedName;

	void Awake () {
		Get = this;
	}

	void OnEnable () {
		q.text = string.Empty;
		StartCoroutine(SetFieldActive());
		PopupCtrl.Get.isSearch = true;
	}



	/// <summary>
	/// The one-second wait lets the panel settle before the field takes focus, and it restarts on
	/// every enable.
	/// </summary>
	IEnumerator SetFieldActive () {
		yield return new WaitForSeconds(1.0f);
		q.Select();
		q.ActivateInputField();
	}

	public void LetsSearch () {
		// An empty query sends no request, so the grid keeps its earlier rows.
		if (q.text.Length > 0) {
			DBData.Get.DataRequest("search", q.text);
		}
	}

	public void PublishSearch () {
		// Destroy takes effect at the end of the frame, so the old rows are still under the grid
		// while the new rows are added in this same call.
		List<GameObject> targetsToRemove = new List<GameObject>();
			Transform trans = gameObject.GetComponent<CtrlMenuAnimation>().grid.transform;
			foreach(Transform child in trans) {
				targetsToRemove.Add(child.gameObject);
			}

			targetsToRemove.ForEach(child => Destroy(child));


		// string.Compare orders rows by name using the current culture.
		result.Sort(delegate(Friend x, Friend y) {
     		return string.Compare(x.friendName, y.friendName);
		});

			foreach (Friend friend in result) {
			
				GameObject thisItem = Instantiate(searchPrefab);
				thisItem.name = friend.friendId;
				// Setting parent directly keeps the world transform, so the next line resets the
				// local scale to 1.
				thisItem.transform.parent = gameObject.GetComponent<CtrlMenuAnimation>().grid.transform;
				thisItem.transform.localScale = new Vector3(1f, 1f, 1f);
				thisItem.GetComponent<CtrlSearchFriend>().friendName.text = friend.friendName;
				thisItem.GetComponent<CtrlSearchFriend>().friendId = friend.friendId;
                thisItem.GetComponent<CtrlSearchFriend>().friendLang = friend.friendLang;
				thisItem.GetComponent<CtrlSearchFriend>().friendToken = friend.friendToken;
				// Stays 0 when played is 0, which avoids a division by zero: for 3 wins in 4 games
				// it is 75, shown as "75%".
				float winp = 0.0f;

                if (friend.played > 0)
                {
                    winp = ((float)friend.wins / (float)friend.played) * 100;
                }

				// For example, 10 won and 14 lost gives -4, drawn in red; 0 and above is green.
				int points = friend.pointsWon - friend.pointsLost;
				thisItem.GetComponent<CtrlSearchFriend>().friendsId = friend.friendsId;
				thisItem.GetComponent<CtrlSearchFriend>().thisFriend = friend;
				thisItem.GetComponent<CtrlSearchFriend>().winPercent.text = string.Empty + Mathf.Round(winp) + "%";
				thisItem.GetComponent<CtrlSearchFriend>().points.text = string.Empty + points;
				if (points < 0) {
					thisItem.GetComponent<CtrlSearchFriend>().points.color = ColorCtrl.Get.red;
				} else {
					thisItem.GetComponent<CtrlSearchFriend>().points.color = ColorCtrl.Get.green;
				}

		       	// Each row sends its own image request, carrying the row's image and mask holders
		       	// so the reply can fill that row.
		       	ParamImageGet p = new ParamImageGet();
		       	p.playerId = friend.friendId;
		       	p.imgHolder = thisItem.GetComponent<CtrlSearchFriend>().friendImage;
		       	p.imgMask =  thisItem.GetComponent<CtrlSearchFriend>().imageHolder;
		       	p.gamePic = false;
		       	string newJsonData = JsonUtility.ToJson(p);
		       	DBData.Get.DataRequest("getPlayerImage", newJsonData);
				
				// When the country is null the flag keeps the prefab's texture; an unknown code,
				// uppercased to match the resource name, falls back to "Flags/0".
				if (friend.friendCountry != null) {
					Texture tex = Resources.Load("Flags/" + friend.friendCountry.ToUpper()) as Texture;
					if (tex != null) {
						thisItem.GetComponent<CtrlSearchFriend>().friendFlag.texture = tex;
					} else {
						thisItem.GetComponent<CtrlSearchFriend>().friendFlag.texture = Resources.Load("Flags/0") as Texture;
					}
				}
				thisItem.SetActive(true);
		}

	}

}
