using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The profile menu.
/// </summary>
public class ProfileCtrl : MonoBehaviour
{
    public RawImage langFlag;
}
