using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tile in the player's hand (the tile prefab, with its DragHandler). countDown is shown while a
/// placed tile waits for its turn to be sent.
/// </summary>
public class CtrlTile : MonoBehaviour
{
    public Image thisValue;
    public Image thisColor;
    public GameObject countDown;
    public GameObject arrow;
    public string number = string.Empty;
    public string color = string.Empty;
}
