using System.Collections.Generic;

/// <summary>
/// A turn as sent to the backend (takeTurn); newBoardFields only on a shaken turn.
/// </summary>
[System.Serializable]
public class GameSend
{
    public string challengeId;
    public int newTilePlacement;
    public int usedInvPlacement;
    public bool isThief;
    public bool isJoker;
    public bool shake;
    public List<BoardField> newBoardFields;
}
