/*
 * On start, registers a click listener with an empty body on this object's Button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class BtnCtrlTestAI : MonoBehaviour {

	public bool isAI;

	// Use this for initialization
	void Start () {
		
		transform.gameObject.GetComponent<Button>().onClick.AddListener(() => {
		});
	}
}
