using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The badge won, new tile and intro pops.
/// </summary>
public class PopBadgeWonCtrl : MonoBehaviour
{
    public Text title;
    public Text content;
    public Text share;
    public GameObject badgeIcon;
    public Image thisValue;
    public string whatBadge;
    public string badgeName;
}
