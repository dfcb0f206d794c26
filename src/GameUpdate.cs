using System.Collections.Generic;

/// <summary>
/// The updateGame parameters: the tile lists after a tile was swapped.
/// </summary>
[System.Serializable]
public class GameUpdate
{
    public string challengeId;
    public List<Tile> abandonTiles;
    public List<Tile> playerTiles;
    public List<Tile> bagTiles;
}
