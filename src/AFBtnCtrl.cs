/*
 * Sends a named analytics event with a single IsTrue flag set to "true" through AFCtrl.MultiEvent.
 */
using System.Collections.Generic;
using UnityEngine;


public class AFBtnCtrl : MonoBehaviour
{

	public void TrigEvent(string eventname)
	{
		Dictionary<string, string> eventValues = new Dictionary<string, string>();
		eventValues.Add("IsTrue", "true");
		AFCtrl.MultiEvent(eventname, eventValues);
	}
}
