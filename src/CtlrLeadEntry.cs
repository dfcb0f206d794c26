/*
 * Holds the UI references of one leaderboard row for other code to fill; it has no logic.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One leaderboard row.
/// </summary>
public class CtlrLeadEntry : MonoBehaviour
{
    public Text playerName;
    public Text placement;
    public Text subText;
    public RawImage profileImg;
    public GameObject playerImageMask;
}
