/// <summary>
/// One chat message of a game.
/// </summary>
[System.Serializable]
public class ParamChatMessage
{
    public string playerId;
    public string message;
}
