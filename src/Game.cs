using System.Collections.Generic;

/// <summary>
/// One game, online or against the computer: the board, the tile lists, the scores and the
/// opponent. AI.cs keeps it in its BinaryFormatter save file, so it holds no engine objects.
/// </summary>
[System.Serializable]
public class Game
{
    public string challengeId = string.Empty;
    public string whosTurn;
    public string status;
    public string nextTurn;
    public string winner = string.Empty;
    public string deletedBy = string.Empty;
    public string friendsId;

    // Stays null until an opponent has accepted the challenge.
    public string oppId;
    public string oppName;
    public string oppPicture;
    public string oppToken;
    public string oppCountry;
    public string oppLanguage;
    public int oppWarning;
    public int oppCombi;
    public int playerCombi;

    public int newTilePlacement;
    public int usedInvPlacement;
    public int runningPoints;
    public int lockedPoints;
    public bool firstCombi;
    public string firstCombiOwner = string.Empty;
    public string hasDouble = string.Empty;
    public string cleanSheet;
    public string comeBack;

    public bool isThief;
    public bool isRandom;
    public bool isShaken;
    public bool hasShaken;
    public bool hasMessage;

    public bool switchTile;
    public int switchPlacement;
    public int switchID;
    public string switchNumber;
    public string switchColor;

    public bool isAI;
    public bool isDemo;
    public int AIlevel;

    public List<Tile> bagTiles = new List<Tile>();
    public List<Tile> usedTiles = new List<Tile>();
    public List<Tile> playerTiles = new List<Tile>();
    public List<Tile> aiTiles = new List<Tile>();
    public List<Tile> abandonTiles = new List<Tile>();
    public List<BoardField> boardFields = new List<BoardField>();
    public List<BoardField> tempBoardFields = new List<BoardField>();
    public List<int> combiTiles = new List<int>();
}
