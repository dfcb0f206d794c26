using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the ids of the running invite pulse tweens, so a rebuild can cancel them.
/// </summary>
public class InvitesCtrl : MonoBehaviour {

	public static InvitesCtrl Get;

	public List<int> inviteLeans = new List<int>();

	void Awake () {
		Get = this;
	}
}
