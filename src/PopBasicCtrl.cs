using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The text pop with one, two or three buttons.
/// </summary>
public class PopBasicCtrl : MonoBehaviour
{
    public Text title;
    public Text content;
    public Image backImage;
    public GameObject btnAObj;
    public GameObject btnAObj1;
    public GameObject btnAObj2;
    public Text btnAText1;
    public Text btnAText2;
    public GameObject btnBObj;
    public Text btnBText1;
    public Text btnBText2;
    public Text btnBText3;
    public Text btnBText4;
}
