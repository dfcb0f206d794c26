/// <summary>
/// A challenge another player sent.
/// </summary>
[System.Serializable]
public class Invites
{
    public string challengeId;
    public string oppId;
    public string oppName;
}
