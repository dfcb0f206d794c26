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
    public string badgeName = string.Empty;

    /// <summary>
    /// The badge pop shows the achievement's name that PopupCtrl hands it when it opens; the pops
    /// that set their content themselves get no badgeName.
    /// </summary>
    void OnEnable()
    {
        if (badgeName != string.Empty)
            content.text = badgeName;
    }
}
