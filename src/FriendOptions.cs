/// <summary>
/// The friendOptions parameters: activate 1 adds the friend, 0 removes it.
/// </summary>
[System.Serializable]
public class FriendOptions
{
    public string friendsId;
    public int activate;
}
