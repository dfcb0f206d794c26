using UnityEngine;

/// <summary>
/// The double/tripple bonus reminder pop.
/// </summary>
public class PopBonusReminder : MonoBehaviour
{
    public bool tripple;
}
