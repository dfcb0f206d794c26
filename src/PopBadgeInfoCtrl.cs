/*
 * Holds only public references to the pop's texts and objects, which Unity serializes so they can
 * be assigned in the editor; the class has no methods of its own.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The badge info, turn message and won/lost pops.
/// </summary>
public class PopBadgeInfoCtrl : MonoBehaviour
{
    public Text title;
    public Text content;
    public Text bronze;
    public Text silver;
    public Text gold;
    public Text onlyMultiText;
    public GameObject onlyMultiplayer;
    public RawImage profileImage;
    public GameObject profileImageHolder;
    public Text combi;
    public Text cleanSheet;
    public Text comeBack;
    public Text firstCombi;
    public Text doublePoints;
    public Text gamePoints;
    public Text combiTxt;
    public Text firstcombiTxt;
    public Text cleansheetTxt;
    public Text comebackTxt;
    public Text doubleTxt;
    public Text gamepointsTxt;
    public Text rematchBtn;
    public Text shareBtn;
}
