using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pop shown over the board.
/// </summary>
public class PopInGameCtrl : MonoBehaviour
{
    public Text headline;
    public Text content;
    public Text btnTxt;
}
