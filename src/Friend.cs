/// <summary>
/// A friend row, or a search result (which carries no stats). friendCountry stays null when unknown.
/// </summary>
[System.Serializable]
public class Friend
{
    public string friendsId;
    public string friendId;
    public string friendName;
    public string friendImage;
    public string friendToken;
    public string friendLang;
    public string friendCountry;
    public int played;
    public int wins;
    public int pointsWon;
    public int pointsLost;
}
