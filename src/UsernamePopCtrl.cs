using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The username, login and account pops.
/// </summary>
public class UsernamePopCtrl : MonoBehaviour
{
    public Text title;
    public Text description;
    public Text newName;
    public Text btn;
    public Text error;
    public GameObject errorObject;
    public GameObject btn2Obj;
    public GameObject xtraSpaceObj;
    public GameObject positive;
    public GameObject negative;
    public string usernameSuggets = string.Empty;

    /// <summary>
    /// The taken-name pop shows the suggestion PopupCtrl hands it when it opens.
    /// </summary>
    void OnEnable()
    {
        if (usernameSuggets != string.Empty)
            newName.text = usernameSuggets;
    }
}
