/// <summary>
/// One leaderboard row, every value as text.
/// </summary>
[System.Serializable]
public class LeadBoard
{
    public string rank;
    public string playerId;
    public string playerName;
    public string score;
    public string country;
}
