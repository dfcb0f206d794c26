using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The friend row's options pop; obj2 holds the second option.
/// </summary>
public class PopFriendOptions : MonoBehaviour
{
    public Text btn1;
    public Text btn2;
    public Text btn3;
    public GameObject obj2;
}
