/// <summary>
/// A queued pop: type picks the pop object in PopupCtrl, id keeps the same pop from being queued twice.
/// </summary>
[System.Serializable]
public class PopUp
{
    public string id;
    public string type;
    public string headline;
    public string content;
    public string[] buttons;
    public string badgeName;
    public string username;
    public string friendObjectId;
    public int aType;
    public int aColor;
}
