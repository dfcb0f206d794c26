/// <summary>
/// The updateProfile parameters: action names the change.
/// </summary>
[System.Serializable]
public class profileUpdate
{
    public string action;
    public string email;
    public int bonus;
    public bool isAdding;
}
