/// <summary>
/// The updateGameWhosTurn parameters.
/// </summary>
[System.Serializable]
public class GameUpdateWTurn
{
    public string challengeId;
    public string opponent;
}
