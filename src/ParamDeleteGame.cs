/// <summary>
/// The deleteSingleGame parameters; allGames deletes every finished game.
/// </summary>
[System.Serializable]
public class ParamDeleteGame
{
    public string challengeId;
    public string deletedBy;
    public string gameStatus;
    public bool allGames;
}
